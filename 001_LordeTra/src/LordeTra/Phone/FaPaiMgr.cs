/*
 * Runs the card animations shown on the table for data that arrives from phones, and sends each
 * card's size and position back to its phone over the network. Outside code calls SetData to queue
 * static card data or to store the latest streamed card data, and that call raises the fapai flag.
 * The per-frame Update then handles at most one pending item, either creating a FaPaiAnimation or
 * feeding an existing one, and ticks every live animation. The lazily created singleton holds the
 * shared state: the animation list, the one card still fed by streamed data (curAnimation), and
 * two request fields that other code sets and Update clears. SetPaiRoot must run before Update or
 * any sync method, because it creates the list and the queue and finds the scan line image.
 */
using DG.Tweening;
using LitJson;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace LordeTra.Phone
{
    public class FaPaiMgr
    {
        private static FaPaiMgr m_me;

        /// <summary>
        /// Creates the instance on first access only. Its collections stay null until SetPaiRoot is
        /// called on it.
        /// </summary>
        public static FaPaiMgr me {
            get {
                if (m_me == null)
                {
                    m_me = new FaPaiMgr();
                }
                return m_me;
            }
        }
       
        /// <summary>
        /// 不等于-1000时，销毁当前正在移动的牌
        /// -1000表示没有待处理的操作
        /// </summary>
        public int pai_touch_move_end = -1000;
        //当前图片的phoneid移动或者销毁
        public string reset_image_event = string.Empty;

        /// <summary>
        /// Card prefabs are instantiated under this transform. Its parent must hold a child named
        /// "ScanLineImage".
        /// </summary>
        private Transform paiRoot;
        private PhoneManager phoneManager;

        //发牌动画
        public bool fapai = false;
        /// <summary>
        /// Static card data waiting to be shown. Update takes only one item from this queue each
        /// time fapai is set.
        /// </summary>
        public Queue<FaPaiData> paiDatas;
        /// <summary>
        /// Latest streamed card data. SetData overwrites it, so only the newest value is kept.
        /// </summary>
        public FaPai_Internal_L paiData_Ls;

        //当前的动画
        private FaPaiAnimation curAnimation;
        //当前正在同步图片的动画
        public FaPaiAnimation curSynImage;
        /// <summary>
        /// One object reused by every SendImageSyn call. Its keys are overwritten on each send
        /// instead of being rebuilt.
        /// </summary>
        private JsonData curSynImageData;


        //检查多个 PhoneStateValue是 否一致
        bool checkEffectShowState = false;
        //扫描线图片
        SelectLineType scanLineImage;
        /// <summary>
        /// 效果管理类只做一件事情，就是截取手机端获取到的数据，在pc端展示出来
        /// </summary>
        List<FaPaiAnimation> faPaiAnimations;

        /// <summary>
        /// Leaves every field at its default. SetPaiRoot does the real initialisation.
        /// </summary>
        public FaPaiMgr() { }
        /// <summary>
        /// 传入发牌动画的根节点
        /// </summary>
        /// <param name="t">根节点</param>
        public void SetPaiRoot(Transform t,PhoneManager _phoneManager)
        {
            // Resets all tracking and request state. The queue and list start empty, and there is
            // no streamed card or pending request.
            faPaiAnimations = new List<FaPaiAnimation>();
            this.paiRoot = t;
            this.phoneManager = _phoneManager;
            paiDatas = new Queue<FaPaiData>();
            paiData_Ls = null;
            pai_touch_move_end = -1000;
            reset_image_event = string.Empty;
            checkEffectShowState = false;
            curSynImageData = new JsonData();
            // If the parent has no "ScanLineImage" child, Find returns null and GetComponent
            // throws here. The line starts hidden until a scan line tween shows it.
            scanLineImage = paiRoot.transform.parent.Find("ScanLineImage").GetComponent<SelectLineType>();
            scanLineImage.gameObject.SetActive(false);
        }

        /// <summary>
        /// Drops the streamed card at once with DestroyImmediate, skipping its OnDestory. It then
        /// notifies every remaining card of this phone through PhoneMoved.
        /// </summary>
        public void OnPhoneUp(int phoneId)
        {
            if(curAnimation != null)
            {
                Object.DestroyImmediate(curAnimation.rectTransform.gameObject);
                faPaiAnimations.Remove(curAnimation);
                curAnimation = null;
            }
            if(faPaiAnimations != null && faPaiAnimations.Count > 0)
            {
                // Walks the list from the end, so changes to the list during PhoneMoved do not
                // shift the cards still to visit.
                for(int i = faPaiAnimations.Count - 1; i >= 0; i--)
                {
                    if(faPaiAnimations[i].phoneStateValue.phoneId == phoneId)
                    {
                        faPaiAnimations[i].PhoneMoved();
                    }
                }
            }
            
            //需要重置视频播放器，100%确保不会出问题
            if(FaPaiAnimation.s_GpuVideoPlayer != null)
            {
                // Pauses the shared video player whenever any phone is lifted, not only the phone
                // that owns the video.
                FaPaiAnimation.s_GpuVideoPlayer.Pause();
                //播放器隐藏
                FaPaiAnimation.s_GpuVideoPlayer.transform.GetChild(0).gameObject.SetActive(true);
            }

        }
        public void SynCurPais2Server()
        {
            SynCurPais2ServerInternal();
        }
        /// <summary>
        /// Joins the picture names of every card whose imageId is a key in its phone's picDics. For
        /// names "a" and "b" the string becomes "a,b,", and Substring trims the trailing comma.
        /// </summary>
        private void SynCurPais2ServerInternal()
        {
            string str = string.Empty;
            foreach (var animtion in faPaiAnimations)
            {
                if (animtion != null && animtion.phoneStateValue.picDics != null && animtion.phoneStateValue.picDics.ContainsKey(animtion.imageId))
                {
                    str += animtion.phoneStateValue.picDics[animtion.imageId].name + ",";
                }
            }
            // If no card matched, nothing is sent. The "empty" message comes only from
            // Send2ServerEmptyImages.
            if (!string.IsNullOrEmpty(str))
            {
                str = str.Substring(0, str.Length - 1);
                JsonData jsonData = new JsonData();
                jsonData["table_showImages"] = str;
                NetManager.me.Send2RemoteServer(jsonData);
            }
        }
        /// <summary>
        /// Sends the literal "empty" under the same key that SynCurPais2ServerInternal uses for the
        /// list of names.
        /// </summary>
        private void Send2ServerEmptyImages()
        {
            JsonData jsonData = new JsonData();
            jsonData["table_showImages"] = "empty";
            NetManager.me.Send2RemoteServer(jsonData);
        }
        /// <summary>
        /// Each card's IMEI is compared with the IMEI of the first entry in PhoneStateValues. On
        /// any mismatch, that card's phone gets a "reset" message, the server is told "empty", and
        /// all cards are removed. Otherwise every phone state is scanned for a known entry command.
        /// If no state carries one, checkEffectShowState stays false and Update calls this method
        /// again on the next frame.
        /// </summary>
        private void CheckEffectShowState()
        {
            List<KeyValuePair<int, PhoneStateValue>> values = PhoneStateValue.PhoneStateValues.ToList();
            bool effectState = false;
            foreach(var animtion in faPaiAnimations)
            {
                if (values.Count > 0 && animtion.phoneStateValue.IMEI != values[0].Value.IMEI)
                {
                    effectState = true;
                    JsonData jsonData = new JsonData();
                    jsonData["reset"] = string.Empty;
                    NetManager.me.SendToClientByNet(jsonData, animtion.phoneStateValue.phoneId);
                }
            }
            if(effectState)
            {
                Send2ServerEmptyImages();
                RemoveAllImages("all");
                checkEffectShowState = true;
                return;
            }
            foreach (var item in values)
            {
                // PTT_Stay_Standard clears the cards keyed by the first phone's id and IMEI.
                // PTT_Entry_No_Video only marks the check as done.
                if (item.Value.entry_show_effect == PhoneStateValue.Command.PTT_Stay_Standard)
                {
                    checkEffectShowState = true;
                    RemoveAllImages(values[0].Value.phoneId + "|" + values[0].Value.IMEI);
                }
                else if (item.Value.entry_show_effect == PhoneStateValue.Command.PTT_Entry_No_Video)
                {
                    checkEffectShowState = true;
                }
            }
        }
        /// <summary>
        /// Passes true to OnDestory, like the touch-move-end path in Update. RemoveAllImages passes
        /// false.
        /// </summary>
        public void DestoryImmediately()
        {
            if(faPaiAnimations != null && faPaiAnimations.Count > 0)
            {
                for(int i = faPaiAnimations.Count - 1; i >= 0; i--)
                {
                    faPaiAnimations[i].OnDestory(true);
                    faPaiAnimations.RemoveAt(i);
                }
            }
            curAnimation = null;
            faPaiAnimations.Clear();
        }
        /// <summary>
        /// all或phoneId|imei
        /// </summary>
        /// <param name="phoneInfo"></param>
        private void RemoveAllImages(string phoneInfo)
        {
            // "all" destroys every card from the end of the list backwards and forgets the
            // streamed card.
            if (phoneInfo.Equals("all"))
            {
                if (faPaiAnimations != null && faPaiAnimations.Count > 0)
                {
                    for (int i = faPaiAnimations.Count - 1; i >= 0; i--)
                    {
                        faPaiAnimations[i].OnDestory(false);
                        faPaiAnimations.RemoveAt(i);
                    }
                }
                curAnimation = null;
            }
            else
            {
                if (faPaiAnimations != null && faPaiAnimations.Count > 0)
                {
                    bool phoneHasCard = false;
                    // A first part that does not parse leaves phoneId at 0, because TryParse sets
                    // it to 0, and leaves IMEI at " ". For example, "x|abc" then matches only
                    // cards whose IMEI is " " or whose phoneId is 0.
                    string[] phoneInfos = phoneInfo.Split('|');
                    int phoneId = -1;
                    string IMEI = " ";
                    if(int.TryParse(phoneInfos[0],out phoneId))
                    {
                        IMEI = phoneInfos[1];
                    }
                    for (int i = faPaiAnimations.Count - 1; i >= 0; i--)
                    {
                        PhoneStateValue animationValue = faPaiAnimations[i].phoneStateValue;
                        // A card matches by IMEI. It also matches by phone id when the IMEI part
                        // is the literal "force", so "3|force" removes every card of phone 3.
                        if (animationValue.IMEI == IMEI || (animationValue.phoneId == phoneId && string.Compare(IMEI, "force") == 0))
                        {
                            faPaiAnimations[i].OnDestory(false);
                            faPaiAnimations.RemoveAt(i);
                        }
                        // Any card seen from this phone id, whether removed or not, makes every
                        // card on the table be removed. The server is then told "empty" and the
                        // shared video player is stopped and released.
                        if (animationValue.phoneId == phoneId)
                        {
                            phoneHasCard = true;
                        }
                    }
                    if (phoneHasCard)
                    {
                        curAnimation = null;
                        // The recursive "all" call runs before the server message and the player
                        // stop, so the list is already empty when the server is told "empty".
                        RemoveAllImages("all");
                        Send2ServerEmptyImages();
                        if(FaPaiAnimation.s_GpuVideoPlayer != null)
                        {
                            FaPaiAnimation.s_GpuVideoPlayer.Stop();
                        }
                        FaPaiAnimation.s_GpuVideoPlayer = null;
                    }
                }
            }
        }
        /// <summary>
        /// Runs its steps in order: pending reset request, pending touch-move end, effect gate,
        /// one-time state check, ticking the cards, then at most one new card.
        /// </summary>
        public void Update(float dt)
        {
            if(!string.IsNullOrEmpty(reset_image_event))
            {
                RemoveAllImages(reset_image_event);
                reset_image_event = string.Empty;
            }
            // Clears the request before acting on it, so one request destroys at most one streamed
            // card. The rectTransform test skips a card whose Unity object is already gone.
            if (pai_touch_move_end != -1000)
            {
                pai_touch_move_end = -1000;
                if (curAnimation != null&&curAnimation.rectTransform)
                {
                    curAnimation.OnDestory(true);
                    faPaiAnimations.Remove(curAnimation);
                    curAnimation = null;
                }
            }
            // While the effect is off, the streamed card is dropped and pending data is discarded.
            // Resetting checkEffectShowState makes CheckEffectShowState run again once the effect
            // is back on.
            if(!phoneManager.showeffect)
            {
                if(curAnimation != null)
                {
                    curAnimation.OnDestory(false);
                    faPaiAnimations.Remove(curAnimation);
                    curAnimation = null;
                }

                pai_touch_move_end = -1000;
                checkEffectShowState = false;
               
                fapai = false;
                paiDatas.Clear();
                paiData_Ls = null;
                return;
            }
            //从磁场切回来的时候，需要重置效果
            if (!checkEffectShowState)
            {
                CheckEffectShowState();
            }
            foreach (var item in faPaiAnimations)
            {
                // Each card gets the phone's current anchored position before it is ticked, so a
                // card's update sees where the phone is in this frame.
                item.UpdateOriginPos(phoneManager.rectTransform.anchoredPosition);
                item.Update(dt);
            }
            // The queue is served before streamed data. Because fapai is cleared after one item,
            // any other queued items wait until SetData raises the flag again.
            if (fapai)
            {
                if (paiDatas.Count > 0)
                {
                    GetPaiData(paiDatas.Dequeue());
                }
                else
                {
                    GetPaiDateMove(paiData_Ls);
                }

                fapai = false;
            }
           
        }
        /// <summary>
        /// 卡片的图片同步到手机端
        /// </summary>
        /// <param name="rect">图片的RectTransform</param>
        /// <param name="imageShowState">图片的状态类型</param>
        public void SendImageSyn(RectTransform rect, ImageShowState imageShowState = ImageShowState.DontChange)
        {
            // Does nothing only in the main ocean scene with the effect off. In other scenes it
            // still sends while the effect is off.
            if (SingletonClass<FrameStateMgr>._Instance.IsMainOceanScene && !phoneManager.showeffect)
            {
                return;
            }
            // The card lookup by rect runs only when the cached card differs from the requested
            // one. Video cards are never sent.
            if (curSynImage == null || curSynImage.rectTransform != rect)
            {
                foreach (var item in faPaiAnimations)
                {
                    if (item.rectTransform == rect)
                    {
                        curSynImage = item;
                        break;
                    }
                }
            }
            if (curSynImage != null && !curSynImage.m_IsVideo)
            {
                // Converts table pixels to phone inches. With localScale.x 1.5, sizeDelta.x 200
                // and TableDPI 100, width becomes "3.000".
                float value = (curSynImage.rectTransform.transform.localScale.x * curSynImage.rectTransform.sizeDelta.x) / PhoneStateValue.TableDPI;
                curSynImageData["width"] = value.ToString("f3");
                value = (curSynImage.rectTransform.transform.localScale.y * curSynImage.rectTransform.sizeDelta.y) / PhoneStateValue.TableDPI;
                curSynImageData["height"] = value.ToString("f3");
                // Screen.width / 2 is integer division. With anchoredPosition.x 100, Screen.width
                // 1920 and phone x 500, the offset is (100+960-500)/100, sent as "5.600". The y
                // offset is negated, so a card below the phone gives a positive value.
                value = (curSynImage.rectTransform.anchoredPosition.x + Screen.width / 2 - phoneManager.rectTransform.anchoredPosition.x) / PhoneStateValue.TableDPI;
                curSynImageData["offset_x"] = value.ToString("f3");
                value = -(curSynImage.rectTransform.anchoredPosition.y + Screen.height / 2 - phoneManager.rectTransform.anchoredPosition.y) / PhoneStateValue.TableDPI;
                curSynImageData["offset_y"] = value.ToString("f3");
                curSynImageData["imageid"] = curSynImage.imageId;
                curSynImageData["image_state"] =(int)imageShowState;
                NetManager.me.SynSendToClientByNet(curSynImageData,curSynImage.phoneStateValue.phoneId);
            }
        }
        /// <summary>
        /// 强制同步
        /// </summary>
        /// <param name="imageShowState"></param>
        public void ImagesSynAll(ImageShowState imageShowState = ImageShowState.DontChange)
        {
            // This gate is stricter than SendImageSyn's: it is off in every scene while the effect
            // is off. Only fired, non-video cards are sent, each in its own JsonData object.
            if (!phoneManager.showeffect)
            {
                return;
            }
            foreach (var item in faPaiAnimations)
            {
                if (item.fired && !item.m_IsVideo)
                {
                    JsonData jsonData = new JsonData();
                    float value = (item.rectTransform.transform.localScale.x * item.rectTransform.sizeDelta.x) / PhoneStateValue.TableDPI;
                    jsonData["width"] = value.ToString("f3");
                    value = (item.rectTransform.transform.localScale.y * item.rectTransform.sizeDelta.y) / PhoneStateValue.TableDPI;
                    jsonData["height"] = value.ToString("f3");
                    value = (item.rectTransform.anchoredPosition.x + Screen.width / 2 - phoneManager.rectTransform.anchoredPosition.x) / PhoneStateValue.TableDPI;
                    jsonData["offset_x"] = value.ToString("f3");
                    value = -(item.rectTransform.anchoredPosition.y + Screen.height / 2 - phoneManager.rectTransform.anchoredPosition.y) / PhoneStateValue.TableDPI;
                    jsonData["offset_y"] = value.ToString("f3");
                    jsonData["imageid"] = item.imageId;
                    jsonData["image_state"] = (int)imageShowState;
                    NetManager.me.SynSendToClientByNet(jsonData, item.phoneStateValue.phoneId);
                }
            }
        }
        /// <summary>
        /// 镜像图片更新到手机端
        /// </summary>
        /// <param name="rect">图片的RectTransform</param>
        /// <param name="id">中间卡片的类型</param>
        /// <param name="imageShowState">图片的状态类型</param>
        private void SendImageSynSpecial(RectTransform rect, int id, ImageShowState imageShowState = ImageShowState.DontChange)
        {
            // With the effect off, the running tween is killed without completing and the rect is
            // hidden, so the scan line stops mid-sweep and its OnComplete never runs.
            if (!phoneManager.showeffect)
            {
                rect.DOKill(false);
                rect.gameObject.SetActive(false);
                return;
            }
            JsonData jsonData = new JsonData();
            if (rect != null)
            {
                // Height is taken from the X scale and width, so the line is always sent as
                // square. This send names no phone id, unlike the card syncs.
                float value = (rect.transform.localScale.x * rect.sizeDelta.x) / PhoneStateValue.TableDPI;
                jsonData["width"] = value.ToString("f3");
                jsonData["height"] = value.ToString("f3");
                value = (rect.anchoredPosition.x + Screen.width / 2 - phoneManager.rectTransform.anchoredPosition.x) / PhoneStateValue.TableDPI;
                jsonData["offset_x"] = value.ToString("f3");
                value = -(rect.anchoredPosition.y + Screen.height / 2 - phoneManager.rectTransform.anchoredPosition.y) / PhoneStateValue.TableDPI;
                jsonData["offset_y"] = value.ToString("f3");
                jsonData["imageid"] = id;
                jsonData["image_state"] = (int)imageShowState;
                NetManager.me.SynSendToClientByNet(jsonData);
            }    
        }
        /// <summary>
        /// Takes values already in inches and formats them directly. It sends no height key.
        /// </summary>
        private void SendImageSynSpecial(int id,float width,float offset_x,float offset_y,ImageShowState imageShowState = ImageShowState.DontChange)
        {
            JsonData jsonData = new JsonData();
            float value = width;
            jsonData["width"] = value.ToString("f3");
            value = offset_x;
            jsonData["offset_x"] = value.ToString("f3");
            value = offset_y;
            jsonData["offset_y"] = value.ToString("f3");
            jsonData["imageid"] = id;
            jsonData["image_state"] = (int)imageShowState;
            NetManager.me.SynSendToClientByNet(jsonData);
        }
        /// <summary>
        /// Ignored while the effect is off. Streamed data replaces the stored value, and static
        /// data is added to the queue.
        /// </summary>
        public void SetData(object data)
        {
            if (!phoneManager.showeffect) return;
            if (data is FaPai_Internal_L)
            {
                FaPaiMgr.me.paiData_Ls = data as FaPai_Internal_L;
                FaPaiMgr.me.fapai = true;
            }
            else if (data is FaPaiData)
            {
                FaPaiMgr.me.paiDatas.Enqueue(data as FaPaiData);
                FaPaiMgr.me.fapai = true;
            }
        }
        
        /// <summary>
        /// 静态数据类
        /// </summary>
        /// <param name="faPaiData"></param>
        public void GetPaiData(FaPaiData faPaiData)
        {
            // FaPaiData is a reference type, because the as operator is used on it, so speed_t and
            // speedFactor are written onto the caller's object.
            FaPaiData data = faPaiData;
            // The y direction is flipped and scaled by a random factor between 1.2 and 1.8. For
            // example, dir (1, 2) with factor 1.5 gives (1.5, -3).
            Vector2 dir = new Vector2(faPaiData.x_dir, -faPaiData.y_dir);
            data.speed_t = dir * UnityEngine.Random.Range(1.2f, 1.8f);
            data.speedFactor = 1.5f;
            // If a streamed card is still current, the static data completes that card instead of
            // creating a new one. After that the card is no longer current.
            if (curAnimation != null)
            {
                curAnimation.SetFaPaiData(data);
                curAnimation = null;
                return;
            }
            GameObject faPaiResoucre = null;
            if (!data.isVideo)
            {
                faPaiResoucre = Resources.Load<GameObject>("Prefabs/Pai");
            }
            else
            {
                faPaiResoucre = Resources.Load<GameObject>("Prefabs/PaiWithVideo");
            }
            var go = GameObject.Instantiate(faPaiResoucre, paiRoot);
            var rect = go.GetComponent<RectTransform>();
            // Places the card at the phone's position, shifted by half the screen, and then
            // lowered by offset times the phone height. For example, offset 0.5 with phoneSize.y
            // 800 lowers it by 400 pixels.
            rect.anchoredPosition = phoneManager.rectTransform.anchoredPosition -
                                            new Vector2(Screen.width / 2, Screen.height / 2 + data.offset * phoneManager.phoneSize.y);//显示手机背后多一半卡牌
            FaPaiAnimation animation = new FaPaiAnimation(go.GetComponent<RectTransform>(), faPaiData, null);
            animation.imageId = data.id;
            animation.phoneStateValue = data.phonestate;

            // The card is added to the list before ShowImage and TweenScale, so it is ticked from
            // the next Update on.
            faPaiAnimations.Add(animation);
            animation.ShowImage();
            animation.TweenScale();
        }
        /// <summary>
        /// 流数据类
        /// </summary>
        /// <param name="faPai_Internal_L"></param>
        public void GetPaiDateMove(FaPai_Internal_L faPai_Internal_L)
        {
            // A streamed card that is already current is shown again and given the new stream
            // data. No other card is created.
            if (curAnimation != null)
            {
                curAnimation.rectTransform.gameObject.SetActive(true);
                curAnimation.SetFaPai_LData(faPai_Internal_L);
                return;
            }
            // Streamed data whose id matches any existing card is dropped, so one image id gets at
            // most one streamed card.
            foreach (var item in faPaiAnimations)
            {
                if (item.imageId == faPai_Internal_L.id)
                {
                    return;
                }
            }
            GameObject faPaiResoucre;
            if (!faPai_Internal_L.isVideo)
            {
                faPaiResoucre = Resources.Load<GameObject>("Prefabs/Pai");
            }
            else
            {
                faPaiResoucre = Resources.Load<GameObject>("Prefabs/PaiWithVideo");
            }
            var data = faPai_Internal_L;
            var go = GameObject.Instantiate(faPaiResoucre, paiRoot);
            var rect = go.GetComponent<RectTransform>();
            // The offset is scaled by half the phone's screen height converted to table pixels.
            // With screen_height_inch 6 and TableDPI 100, each unit of offset moves the card 300
            // pixels down.
            rect.anchoredPosition = phoneManager.rectTransform.anchoredPosition -
                                   new Vector2(Screen.width / 2, Screen.height / 2 + data.offset * data.phonestate.screen_height_inch /2f* PhoneStateValue.TableDPI);//显示手机背后多一半卡牌
            FaPaiAnimation animation = new FaPaiAnimation(go.GetComponent<RectTransform>(), null, data);
            // The card stays current until GetPaiData hands it static data, Update destroys it on
            // a touch-move end, or the effect is turned off.
            curAnimation = animation;
            animation.imageId = data.id;
            animation.phoneStateValue = data.phonestate;
            faPaiAnimations.Add(animation);
            curAnimation.ShowImage();
        }
        /// <summary>
        /// 向下移动高亮线
        /// </summary>
        public void  DOHighLineSyn()
        {
            // Runs only when the first phone state is PTT_Stay_Standard. The line sweeps linearly
            // up the table in 2 seconds, sending its geometry to the phones on every tween update,
            // and hides when the sweep ends.
            List<KeyValuePair<int, PhoneStateValue>> values = PhoneStateValue.PhoneStateValues.ToList();
            if(values.Count > 0 && values[0].Value.entry_show_effect == PhoneStateValue.Command.PTT_Stay_Standard)
            {
                this.scanLineImage.rectTransform.anchoredPosition = new Vector2(0, -1060);
                this.scanLineImage.ChangeShowSprite(1);
                this.scanLineImage.image.enabled = true;
                this.scanLineImage.gameObject.SetActive(true);
                this.scanLineImage.rectTransform.DOAnchorPosY(1040, 2, false).SetEase(Ease.Linear).OnUpdate(() =>
                {
                    SendImageSynSpecial(this.scanLineImage.rectTransform, -9999, ImageShowState.DontChange);
                }).OnComplete(() =>
                {
                    this.scanLineImage.image.enabled = false;
                    this.scanLineImage.gameObject.SetActive(false);
                });
            }
        }
        /// <summary>
        /// Works like DOHighLineSyn with the other sprite, a 2.2-second sweep and its own image id.
        /// On completion it only deactivates the object and leaves the image enabled.
        /// </summary>
        public void DODarkLineSyn()
        {
            List<KeyValuePair<int, PhoneStateValue>> values = PhoneStateValue.PhoneStateValues.ToList();
            if(values.Count > 0)
            {
                if (values[0].Value.entry_show_effect == PhoneStateValue.Command.PTT_Stay_Standard)
                {
                    this.scanLineImage.rectTransform.anchoredPosition = new Vector2(0, -1060);
                    this.scanLineImage.ChangeShowSprite(0);
                    this.scanLineImage.gameObject.SetActive(true);
                    this.scanLineImage.image.enabled = true;
                    this.scanLineImage.rectTransform.DOAnchorPosY(1040, 2.2f, false).SetEase(Ease.Linear).OnUpdate(() =>
                    {
                        SendImageSynSpecial(this.scanLineImage.rectTransform, -10000, ImageShowState.DontChange);
                    }).OnComplete(() =>
                    {
                        this.scanLineImage.gameObject.SetActive(false);
                    });
                }
            }
        }
        /// <summary>
        /// Applies the phone's update to the first fired card whose imageId matches. Cards not yet
        /// fired and any later matches are ignored.
        /// </summary>
        public void P2T_SynImages(P2T_SynImage p2T_SynImage)
        {
            foreach(var item in faPaiAnimations)
            {
                if(item.fired && item.imageId == p2T_SynImage.imageid)
                {
                    item.SynByPhone(p2T_SynImage);
                    return;
                }
            }
        }
    }
}
