/*
 * Shows one card sent from the phone onto the table and moves it each time Update is called. A
 * card built with FaPaiData is flung at once; one built only with stream data follows the phone
 * position given to UpdateOriginPos and the finger offset until SetFaPaiData flings it or
 * PhoneMoved leaves it in place. A flung card slows exponentially, and when it stops it reports
 * its image and the current cards through FaPaiMgr.me. ShowImage loads the picture from the
 * phone's file URL; video cards share one static player, so opening a video stops the one playing
 * before. SynByPhone applies the size and position the phone reports, and OnDestory removes the
 * card.
 */
using System.Collections;
using DG.Tweening;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.UI;

namespace LordeTra.Phone
{
    // 一张从手机发出的牌（Prefabs/Pai 或 Prefabs/PaiWithVideo）。
    // 甩出的牌（FaPaiData）从手机下面沿甩的方向飞出，逐渐减速停在桌面上；
    // 拖出的牌（FaPai_Internal_L）跟着手机和手指，直到甩出（SetFaPaiData）或被 fapai_end 销毁。
    // 牌停下后把位置大小同步给手机，并把桌面上的图片报给服务器。
    public class FaPaiAnimation
    {
        // 甩出速度：方向向量每单位 flySpeed 英寸/秒，每秒按 friction 衰减，低于 stopSpeed 英寸/秒时停下
        const float flySpeed = 4f;
        /// <summary>
        /// Velocity is multiplied by exp(-2·dt) each frame, so about 13.5% of it is left after one
        /// second, however the second is split into frames.
        /// </summary>
        const float friction = 2f;
        /// <summary>
        /// With flySpeed 4 and a direction of length 1, the card starts at 4 inches/s, drops below
        /// 0.5 after ln(8)/2 ≈ 1.04 s, and covers 2·(1 − 1/8) = 1.75 inches.
        /// </summary>
        const float stopSpeed = 0.5f;

        // 同一时间只有一个视频在播放
        public static MediaPlayer s_GpuVideoPlayer { get; set; }

        public RectTransform rectTransform;
        public PhoneStateValue phoneStateValue { get; set; }
        public int imageId { get; set; }
        // 已经离开手机，放到桌面上
        public bool fired = false;
        public bool m_IsVideo = false;

        private FaPai_Internal_L streamData;
        // 手机的 anchoredPosition
        private Vector2 originPos;
        private Vector2 velocity;
        private bool flying = false;

        /// <summary>
        /// data wins over streamData for state and isVideo, so streamData must be non-null whenever
        /// data is null.
        /// </summary>
        public FaPaiAnimation(RectTransform card, FaPaiData data, FaPai_Internal_L streamData)
        {
            rectTransform = card;
            this.streamData = streamData;
            PhoneStateValue state = data != null ? data.phonestate : streamData.phonestate;
            m_IsVideo = data != null ? data.isVideo : streamData.isVideo;
            // 牌和手机上的图片一样大
            if (state != null && state.image_width_inch > 0 && state.image_height_inch > 0)
            {
                card.sizeDelta = new Vector2(state.image_width_inch, state.image_height_inch) * PhoneStateValue.TableDPI;
            }
            if (data != null)
            {
                Fire(data);
            }
        }

        private void Fire(FaPaiData data)
        {
            streamData = null;
            fired = true;
            flying = true;
            // Velocity is in table pixels per second: direction × speedFactor × 4 inches ×
            // TableDPI.
            velocity = data.speed_t * data.speedFactor * flySpeed * PhoneStateValue.TableDPI;
        }

        public void SetFaPaiData(FaPaiData data)
        {
            Fire(data);
        }

        public void SetFaPai_LData(FaPai_Internal_L data)
        {
            streamData = data;
        }

        public void UpdateOriginPos(Vector2 phoneAnchoredPos)
        {
            originPos = phoneAnchoredPos;
        }

        public void Update(float dt)
        {
            if (!rectTransform)
            {
                return;
            }
            if (flying)
            {
                // The card moves with this frame's velocity first, and the decay is applied after,
                // so the first frame uses the full speed.
                rectTransform.anchoredPosition += velocity * dt;
                velocity *= Mathf.Exp(-friction * dt);
                if (velocity.magnitude < stopSpeed * PhoneStateValue.TableDPI)
                {
                    flying = false;
                    // Runs once per flight, because flying is cleared first; each stop sends both
                    // the image sync and the full card list.
                    FaPaiMgr.me.SendImageSyn(rectTransform);
                    FaPaiMgr.me.SynCurPais2Server();
                }
            }
            else if (!fired && streamData != null)
            {
                // 和 FaPaiMgr 放牌时同一位置，再按手指拖动的比例横移
                PhoneStateValue state = streamData.phonestate;
                // Example: with horizontalMove 0, offset 0.5 and a 6-inch screen, x = originPos.x
                // − Screen.width/2 and y = originPos.y − Screen.height/2 − 1.5·TableDPI.
                rectTransform.anchoredPosition = originPos - new Vector2(Screen.width / 2 - streamData.horizontalMove * state.screen_width_inch * PhoneStateValue.TableDPI,
                    Screen.height / 2 + streamData.offset * state.screen_height_inch / 2f * PhoneStateValue.TableDPI);
            }
            // The texture is taken every frame, so the card keeps showing the current frame while
            // its video plays.
            if (m_IsVideo && s_GpuVideoPlayer != null && s_GpuVideoPlayer.transform == rectTransform.transform)
            {
                rectTransform.GetComponent<RawImage>().texture = s_GpuVideoPlayer.TextureProducer.GetTexture();
            }
        }

        // 手机拿起：还在手机上的牌留在原地
        public void PhoneMoved()
        {
            // Velocity zero with flying true makes the next Update stop the card at once and send
            // the sync to the server.
            if (!fired)
            {
                streamData = null;
                fired = true;
                flying = true;
                velocity = Vector2.zero;
            }
        }

        public void TweenScale()
        {
            // The current scale is the target, so the card grows from zero back to its own size in
            // 0.3 s.
            Vector3 scale = rectTransform.localScale;
            rectTransform.localScale = Vector3.zero;
            rectTransform.DOScale(scale, 0.3f);
        }

        public void ShowImage()
        {
            // With no known entry for imageId, nothing loads and the card keeps its current
            // texture.
            if (phoneStateValue == null || phoneStateValue.picDics == null || !phoneStateValue.picDics.ContainsKey(imageId))
            {
                return;
            }
            VideoPicture picture = phoneStateValue.picDics[imageId];
            // Example: the base URL for the phone, then tableId, then "/", then the picture or
            // video name.
            string url = HttpManager.me.GetUrlById(phoneStateValue.phoneId) + NetManager.me.tableId + "/";
            // 视频牌：缩略图放在第一个子物体（遮挡）上，牌本身显示视频帧
            RawImage image = m_IsVideo ? rectTransform.GetChild(0).GetComponent<RawImage>() : rectTransform.GetComponent<RawImage>();
            // The coroutine runs on Boot.me because this class is not a MonoBehaviour.
            Boot.me.StartCoroutine(LoadPicture(url + picture.name, image));
            if (m_IsVideo && !string.IsNullOrEmpty(picture.videoName))
            {
                MediaPlayer player = rectTransform.GetComponent<MediaPlayer>();
                if (s_GpuVideoPlayer != null && s_GpuVideoPlayer != player)
                {
                    // The old card's first child is shown again as a cover while its video is
                    // stopped; the new card hides its own cover below.
                    s_GpuVideoPlayer.Stop();
                    s_GpuVideoPlayer.transform.GetChild(0).gameObject.SetActive(true);
                }
                s_GpuVideoPlayer = player;
                player.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, url + picture.videoName, true);
                player.transform.GetChild(0).gameObject.SetActive(false);
            }
        }

        IEnumerator LoadPicture(string url, RawImage image)
        {
            WWW www = new WWW(url);
            yield return www;
            // The image may be destroyed during the download; the Unity null check skips it then.
            if (string.IsNullOrEmpty(www.error) && image)
            {
                image.texture = www.texture;
            }
        }

        public void SynByPhone(P2T_SynImage synImage)
        {
            // Stops any flight so that a later Update does not move the card away from where the
            // phone placed it.
            flying = false;
            Vector3 scale = rectTransform.localScale;
            // Dividing by scale makes the shown size match: a width of 2 inches at scale 0.5 gives
            // sizeDelta 4·TableDPI, which appears as 2·TableDPI.
            rectTransform.sizeDelta = new Vector2(synImage.width / scale.x, synImage.height / scale.y) * PhoneStateValue.TableDPI;
            // offset_y is negated because the phone's y points down while anchoredPosition's y
            // points up.
            rectTransform.anchoredPosition = new Vector2(synImage.offset_x * PhoneStateValue.TableDPI - Screen.width / 2 + originPos.x,
                -synImage.offset_y * PhoneStateValue.TableDPI - Screen.height / 2 + originPos.y);
        }

        public void OnDestory(bool immediately)
        {
            if (!rectTransform)
            {
                return;
            }
            GameObject go = rectTransform.gameObject;
            if (immediately)
            {
                Object.DestroyImmediate(go);
            }
            else
            {
                // go is captured, so the destroy still finds the object once the 0.3 s shrink
                // ends.
                rectTransform.DOScale(Vector3.zero, 0.3f).OnComplete(() => Object.Destroy(go));
            }
        }
    }
}
