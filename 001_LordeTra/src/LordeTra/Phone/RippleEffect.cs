/*
 * Drives a full-screen ripple post-effect on the camera and tracks the physical touches that start
 * it. Touch callbacks (UpdateTouchByDev, onTouchMove, onTouchUp) update the shared static
 * PhoneStateValue.PhoneStateValues registry, pick one anchor touch through
 * PhoneStateValue.spawnPosTouchId, and store its position normalised to 3840x2160 in spawnPos. An
 * outside caller must then call UpdateRipple once per frame, since there is no Update(). That call
 * runs any deferred callbacks, forwards the position to PhoneManager, emits and ages droplets, and
 * uploads shader parameters. OnRenderImage then applies the material. Awake must run first,
 * because the droplets, texture and material are created there.
 */
using LitJson;
using PQ.Multitouch;
using System.Collections.Generic;
using UnityEngine;

namespace LordeTra.Phone
{
    public class RippleEffect : MonoBehaviour
    {
        /// <summary>
        /// Deferred calls: touch callbacks only store a delegate, and UpdateRipple invokes it once
        /// and then clears it.
        /// </summary>
        private delegate void TouchUp();
        private delegate void SynAllImage_DeleGate(ImageShowState imageShowState = ImageShowState.DontChange);
        /// <summary>
        /// Set to ExitPhoneEffect when the last tracked touch is removed; invoked at the start of
        /// the next UpdateRipple, before PhoneManager is updated.
        /// </summary>
        private event TouchUp touchUpEvent;
        /// <summary>
        /// Set to FaPaiMgr.me.ImagesSynAll whenever the anchor point moves; invoked in UpdateRipple
        /// only after PhoneManager has been updated.
        /// </summary>
        private event SynAllImage_DeleGate synAllImagesEvent;
        private Shader rippleShader;
        /// <summary>
        /// Last anchor position in pixel space, kept only to detect whether the next position
        /// differs.
        /// </summary>
        private Vector2 phonePoint;
        /// <summary>
        /// Sampled into gradTexture once in Awake, so later edits to the curve have no effect until
        /// the component is recreated; its values oscillate and settle at 0.5 over times 0 to 0.99.
        /// </summary>
        public AnimationCurve waveform = (new AnimationCurve(new Keyframe(0, 0.5f, 0, 0),
                                                             new Keyframe(0.05f, 1.0f, 0, 0),
                                                             new Keyframe(0.15f, 0.1f, 0, 0),
                                                             new Keyframe(0.25f, 0.8f, 0, 0),
                                                             new Keyframe(0.35f, 0.3f, 0, 0),
                                                             new Keyframe(0.45f, 0.6f, 0, 0),
                                                             new Keyframe(0.55f, 0.4f, 0, 0),
                                                             new Keyframe(0.65f, 0.55f, 0, 0),
                                                             new Keyframe(0.75f, 0.46f, 0, 0),
                                                             new Keyframe(0.85f, 0.52f, 0, 0),
                                                             new Keyframe(0.99f, 0.5f, 0, 0)));

        [Range(0.01f, 1.0f)]
        public float refractionStrength = 0.5f;

        public Color reflectionColor = Color.gray;
        [Range(0.01f, 1.0f)]
        public float reflectionStrength = 0.7f;

        /// <summary>
        /// The shader receives the reciprocal, e.g. 1.25 is sent as 0.8 in _Params1.z.
        /// </summary>
        [Range(1.0f, 3.0f)]
        public float waveSpeed = 1.25f;

        /// <summary>
        /// Seconds between timed droplets while a touch is active; 0 disables timed emission
        /// because UpdateRipple checks dropInterval &gt; 0.
        /// </summary>
        [Range(0.0f, 2.0f)]
        public float dropInterval = 0.5f;

        /// <summary>
        /// Assigned in Awake, so if several instances exist, the last one awakened is returned.
        /// </summary>
        private static RippleEffect m_Me;
        /// <summary>
        /// Ring of three droplets reused round-robin through dropCount; UpdateShaderParameters
        /// reads indices 0 to 2 directly.
        /// </summary>
        private Droplet[] droplets;
        private Texture2D gradTexture;
        private Material material;
        /// <summary>
        /// Accumulates frame time only while spawn is true; any remainder below dropInterval
        /// carries over to the next touch.
        /// </summary>
        private float timer;
        /// <summary>
        /// Next droplet slot; emit methods take it modulo droplets.Length, and UpdateRipple wraps
        /// it back to 0 once it reaches 3.
        /// </summary>
        private int dropCount;
        private bool spawn;
        /// <summary>
        /// Anchor position in the 0..1 range (pixel x / 3840, pixel y / 2160).
        /// </summary>
        private Vector2 spawnPos;
        #region 动画下手动更新波纹
        /// <summary>
        /// When true, UpdateRipple moves droplets to spawnPos every frame without restarting their
        /// age, instead of emitting on the timer.
        /// </summary>
        private bool updatedByScript;
        #endregion
        private PhoneEffect m_CurPhoneEffect;
        public static RippleEffect me
        {
            get { return m_Me; }
        }
        #region UnityMessage

        /// <summary>
        /// Requires a Camera on the same GameObject. Each droplet is packed as (x * aspect, y, age,
        /// 0), and _Params2 carries 1/aspect so the shader can undo that scaling.
        /// </summary>
        private void UpdateShaderParameters()
        {
            var cam = GetComponent<Camera>();
            material.SetVector("_Drop1", droplets[0].MakeShaderParameter(cam.aspect));
            material.SetVector("_Drop2", droplets[1].MakeShaderParameter(cam.aspect));
            material.SetVector("_Drop3", droplets[2].MakeShaderParameter(cam.aspect));
            material.SetColor("_Reflection", reflectionColor);
            material.SetVector("_Params1", new Vector4(cam.aspect, 1, 1.0f / waveSpeed, 0));
            material.SetVector("_Params2", new Vector4(1, 1.0f / cam.aspect, refractionStrength, reflectionStrength));
        }

        /// <summary>
        /// Turns script-driven droplet placement on or off; it is also cleared automatically when
        /// the last touch is removed.
        /// </summary>
        public void StartAnimationEnd(bool state)
        {
            updatedByScript = state;
        }


        void Awake()
        {
            m_Me = this;
            updatedByScript = false;
            droplets = new Droplet[3];
            droplets[0] = new Droplet();
            droplets[1] = new Droplet();
            droplets[2] = new Droplet();

            // A 2048x1 single-channel lookup of the waveform: pixel i samples the curve at i/2048,
            // so the last pixel reads t ≈ 0.9995. Clamp stops the shader wrapping past the end of
            // the curve.
            gradTexture = new Texture2D(2048, 1, TextureFormat.Alpha8, false);
            gradTexture.wrapMode = TextureWrapMode.Clamp;
            gradTexture.filterMode = FilterMode.Bilinear;
            for (int i = 0; i < gradTexture.width; i++)
            {
                var x = 1.0f / gradTexture.width * i;
                var a = waveform.Evaluate(x);
                gradTexture.SetPixel(i, 0, new Color(a, a, a, a));
            }
            gradTexture.Apply();

            rippleShader = Shader.Find("PQ/RippleShader");
            material = new Material(rippleShader);
            // DontSave keeps the runtime material out of the scene, which is why OnDestroy
            // destroys it explicitly.
            material.hideFlags = HideFlags.DontSave;
            material.SetTexture("_GradTex", gradTexture);

            spawn = false;
            m_CurPhoneEffect = null;
            // Uploads initial parameters so the first rendered frame already has valid droplet and
            // colour values.
            UpdateShaderParameters();
        }

        /// <summary>
        /// Releases the two objects created in Awake; they are not owned by any asset.
        /// </summary>
        void OnDestroy()
        {
            Destroy(material);
            Destroy(gradTexture);
        }

        // No Update()

        #endregion
        /// <summary>
        /// 退出当前特效
        /// </summary>
        private void ExitPhoneEffect()
        {
            // Exits the current effect and nulls it; the next UpdateRipple looks the effect up
            // again.
            if (m_CurPhoneEffect != null)
            {
                m_CurPhoneEffect.Effect_Exit();
                m_CurPhoneEffect = null;
            }
        }
        /// <summary>
        /// Handles one touch-frame sample. A first sample for an unknown id only registers it and
        /// broadcasts "2+id"; the anchor moves only on later samples. A later sample moves the
        /// anchor, and the first active id claims that role. hasBox false removes the id, sends
        /// status 4 to its phone, and resets the ripple once the registry is empty.
        /// </summary>
        public void UpdateTouchByDev(bool hasBox,int touchId, float x, float y)
        {
            if (hasBox)
            {
                    if (PhoneStateValue.PhoneStateValues.ContainsKey(touchId))
                    {
                        if (PhoneStateValue.PhoneStateValues[touchId].showEffect != PhoneStateValue.Command.TTP_Phone_Up)
                        {
                            if (PhoneStateValue.PhoneStateValues[touchId].showEffect != PhoneStateValue.Command.TTP_Play_Video)
                            {
                                // Saves the state held before playback, and only on the first
                                // transition, so repeated samples do not overwrite it with
                                // TTP_Play_Video.
                                PhoneStateValue.PhoneStateValues[touchId].entry_show_effect = PhoneStateValue.PhoneStateValues[touchId].showEffect;
                            }
                            PhoneStateValue.PhoneStateValues[touchId].showEffect = PhoneStateValue.Command.TTP_Play_Video;
                            //第一个点抬起如果还能继续识别，会自动让第二个点数据成为第一个（应该是最先出现的成为第一个框，然后取数值，所以会发生这种情况）
                            //会导致生成特效位置与第一个点不一致
                            if (PhoneStateValue.spawnPosTouchId == PhoneStateValue.DEFUALTTOUCHID)
                            {
                                PhoneStateValue.spawnPosTouchId = touchId;
                            }
                            if (touchId == PhoneStateValue.spawnPosTouchId)
                            {
                                //正常的x，y（单点时）-----正确的，

                                Vector2 point = remaptouch(x, y);
                                Debug.Log("坐标点：" + point);
                                // Compared before phonePoint is overwritten; any exact float
                                // change queues an image sync for this frame.
                                if (phonePoint.x != point.x || phonePoint.y != point.y)
                                {
                                    synAllImagesEvent = FaPaiMgr.me.ImagesSynAll;
                                }
                                phonePoint = point;

                                spawnPos = new Vector2(phonePoint.x / 3840f, phonePoint.y / 2160f);
                                spawn = true;
                            }
                        }
                        else
                        {
                            JsonData jd = new JsonData();
                            jd["videostatus"] = "2" + "+" + touchId;
                            NetManager.me.BrocastVideoState(jd);
                        }
                    }
                    else
                    {
                        JsonData jd = new JsonData();
                        jd["videostatus"] = "2" + "+" + touchId;
                        PhoneStateValue temp = new PhoneStateValue();
                        PhoneStateValue.PhoneStateValues.Add(touchId, temp);
                        NetManager.me.BrocastVideoState(jd);
                    }
            }
            else
            {
                if (PhoneStateValue.PhoneStateValues.ContainsKey(touchId))
                {
                    PhoneStateValue.PhoneStateValues[touchId].showEffect = PhoneStateValue.Command.TTP_Phone_Up;
                    // Read before Remove, because the entry is needed for both the send and
                    // FaPaiMgr.OnPhoneUp.
                    int phoneId = PhoneStateValue.PhoneStateValues[touchId].phoneId;
                    JsonData jd = new JsonData();
                    jd["videostatus"] = 4;
                    NetManager.me.SendToClientByNet(jd, PhoneStateValue.PhoneStateValues[touchId].phoneId);
                    PhoneStateValue.PhoneStateValues.Remove(touchId);
                    FaPaiMgr.me.OnPhoneUp(phoneId);

                    if (PhoneStateValue.PhoneStateValues.Count <= 0)
                    {
                        spawn = false;
                        PhoneStateValue.spawnPosTouchId = PhoneStateValue.DEFUALTTOUCHID;
                        updatedByScript = false;
                        // Deferred instead of called directly, so the effect exits inside
                        // UpdateRipple rather than in the touch callback.
                        touchUpEvent = ExitPhoneEffect;
                    }

                }



            }
        }
        /// <summary>
        /// Per-frame driver. Steps run in order: fetch the effect, run the touch-up exit, update
        /// PhoneManager, sync images, place droplets, age droplets, and upload parameters. On the
        /// frame the exit runs, PhoneManager receives a null effect, because the exit nulls
        /// m_CurPhoneEffect after the lookup.
        /// </summary>
        public void UpdateRipple(PhoneManager phoneManager)
        {
            if(m_CurPhoneEffect == null)
            {
                m_CurPhoneEffect = Boot.me.phoneManager.GetComponent<L_PhoneEffect>();
            }
            #region 共享下屏幕内图片处理
            //因为没有做成组件，为了兼容原来的代码，使用事件的方式操作屏幕内图片
            if (touchUpEvent != null)
            {
                touchUpEvent();
                touchUpEvent = null;
            }
            #endregion


            // spawnPos is turned back into pixels, e.g. (0.5, 0.926) gives (1920, 2000).
            phoneManager.UpdatePhoneWithRipple(new Vector2(spawnPos.x * 3840f, spawnPos.y * 2160f),
                     spawn,
                     m_CurPhoneEffect);
            if (synAllImagesEvent != null)
            {
                synAllImagesEvent();
                synAllImagesEvent = null;
            }

            #region 动画下手动更新波纹
            if(updatedByScript)
            {
                // Moves the current slot to spawnPos and advances dropCount every frame, cycling
                // all three droplets without resetting their age.
                EmitPosWithoutTime(spawnPos);
            }
            else
            if (spawn && dropInterval > 0)
            {
                timer += Time.deltaTime;
                // Emits one droplet per full interval elapsed, e.g. a 1.2 s frame with an interval
                // of 0.5 emits two and leaves 0.2 s in the timer.
                while (timer > dropInterval)
                {
                    EmitWithPos(spawnPos);
                    timer -= dropInterval;
                }
            }
            #endregion

            // Droplets age every frame whether or not a touch is active.
            foreach (var d in droplets)
                d.Update();

            UpdateShaderParameters();
            // Keeps the counter small; within one frame it may pass 3 safely, because emits use
            // modulo.
            if (dropCount >= droplets.Length)
            {
                dropCount = 0;
            }
        }

        /// <summary>
        /// Called by Unity after this camera renders; the whole image passes through the ripple
        /// material.
        /// </summary>
        void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            Graphics.Blit(source, destination, material);
        }

        public void Emit()
        {
            // Restarts the oldest slot in the ring at a random position in the 0..1 range.
            droplets[dropCount++ % droplets.Length].Reset();
        }

        public void EmitWithPos(Vector2 pos)
        {
            // Restarts a slot at pos with age 0, so a new ripple begins there.
            droplets[dropCount++ % droplets.Length].ResetWithPos(pos);
        }

        public void EmitPosWithoutTime(Vector2 pos)
        {
            // Moves a slot without resetting its age, so an existing ripple shifts position.
            droplets[dropCount++ % droplets.Length].EmitPosWithoutTime(pos);
        }

        private float m_ResolutionX;
        public float ResolutionX
        {
            get { return m_ResolutionX; }
            set { m_ResolutionX = value; }
        }
        private float m_ResolutionY;
        public float ResolutionY
        {
            get { return m_ResolutionY; }
            set { m_ResolutionY = value; }
        }
        private float m_PhysicalScreenWidth;
        public float PhysicalScreenWidth
        {
            get { return m_PhysicalScreenWidth; }
            set { m_PhysicalScreenWidth = value; }

        }
        private float m_PhysicalScreenHeight;
        public float PhysicalScreenHeight
        {
            get { return m_PhysicalScreenHeight; }
            set { m_PhysicalScreenHeight = value; }
        }

        private string m_DeviceSerialNumber;
        public string DeviceSerialNumber
        {
            get { return m_DeviceSerialNumber; }
            // Parses everything after the first four characters as an int table id, e.g.
            // "ABCD0012" gives 12. A null value, a value of four or fewer characters, or a tail
            // that is not numeric throws before tableId is set.
            set {
                m_DeviceSerialNumber = value;
                Debug.Log("设置触摸框序列号");
                NetManager.me.tableId = int.Parse(value.Substring(4));
                Debug.Log("触摸框id: " + NetManager.me.tableId);
            }
        }

        /// <summary>
        /// Flips y from the top-left device origin to the bottom-left origin on a 2160-pixel-high
        /// screen.
        /// </summary>
        private static Vector2 remaptouch(TouchEventArgs e)
        {
            float x = (float)e.X;
            float y = (float)e.Y;
            Vector2 spawnPos = new Vector2(x, y);
            spawnPos.y = 2160f - spawnPos.y;
            return spawnPos;
        }

        /// <summary>
        /// Overload taking raw doubles; UpdateTouchByDev uses it.
        /// </summary>
        private static Vector2 remaptouch(double x, double y)
        {
            float xx = (float)x;
            float yy = (float)y;
            Vector2 spawnPos = new Vector2(xx, yy);
            spawnPos.y = 2160f - spawnPos.y;
            return spawnPos;
        }

        //遮罩生成照片
        /// <summary>
        /// 滑动生成照片(触摸框模拟的点击事件)
        /// 正确的，
        /// </summary>
        public void onTouchMove(int id, float w, float h, Vector2 p)
        {
            // Ignores touches outside the main ocean scene. Unlike UpdateTouchByDev, p is used
            // without a y flip. An unknown id is registered only if its box is larger than 90x200,
            // and the anchor is claimed at registration.
            if (!SingletonClass<FrameStateMgr>._Instance.IsMainOceanScene)
            {
                return;
            }

            if (PhoneStateValue.PhoneStateValues.ContainsKey(id))
            {
                if (PhoneStateValue.PhoneStateValues[id].showEffect != PhoneStateValue.Command.TTP_Phone_Up)
                {
                    if (PhoneStateValue.PhoneStateValues[id].showEffect != PhoneStateValue.Command.TTP_Play_Video)
                    {
                        PhoneStateValue.PhoneStateValues[id].entry_show_effect = PhoneStateValue.PhoneStateValues[id].showEffect;
                    }
                    PhoneStateValue.PhoneStateValues[id].showEffect = PhoneStateValue.Command.TTP_Play_Video;
                    //第一个点抬起如果还能继续识别，会自动让第二个点数据成为第一个（应该是最先出现的成为第一个框，然后取数值，所以会发生这种情况）
                    //会导致生成特效位置与第一个点不一致

                    if (id == PhoneStateValue.spawnPosTouchId)
                    {
                        //正常的x，y（单点时）-----正确的，
                        Vector2 point = p;
                        if (phonePoint.x != point.x || phonePoint.y != point.y)
                        {
                            synAllImagesEvent = FaPaiMgr.me.ImagesSynAll;
                        }
                        phonePoint = point;

                        spawnPos = new Vector2(phonePoint.x / 3840f, phonePoint.y / 2160f);
                        spawn = true;
                    }  
                }
                else
                {
                    JsonData jd = new JsonData();
                    jd["videostatus"] = "2" + "+" + id;
                    NetManager.me.BrocastVideoState(jd);

                }
            }
            else
            {
                //二维码尺寸大概是100*220，所以要考虑到箭头的移动，尺寸要稍微大一点,这样不识别二维码但能进小区，目前为90*200，根绝自己识别情况调节
                if (w > 90 && h > 200)
                {
                    // Registration also clears grass for this id, hides the first canvas until all
                    // touches are gone, and records the time the check started.
                    JsonData jd = new JsonData();
                    jd["videostatus"] = "2" + "+" + id;
                    ResourceMgr._Instance.UpdateGrassRemove(id);
                    OceanMainCamera._instace.allCanvas[0].gameObject.SetActive(false);
                    PhoneStateValue temp = new PhoneStateValue();
                    temp.checkingTime = Time.realtimeSinceStartup;
                    if (PhoneStateValue.spawnPosTouchId == PhoneStateValue.DEFUALTTOUCHID)
                    {
                        PhoneStateValue.spawnPosTouchId = id;
                    }
                    PhoneStateValue.PhoneStateValues.Add(id, temp);
                    NetManager.me.BrocastVideoState(jd);
                }
            }

        }


        /// <summary>
        /// 让视频抬起时消失
        /// </summary>
        public void onTouchUp(int id)
        {
            // Matches the hasBox=false path of UpdateTouchByDev, except that status 4 goes to
            // target -999 instead of the touch's phone, and the first canvas is shown again when
            // the registry empties.
            if (PhoneStateValue.PhoneStateValues.ContainsKey(id))
            {

                PhoneStateValue.PhoneStateValues[id].showEffect = PhoneStateValue.Command.TTP_Phone_Up;
                int phoneId = PhoneStateValue.PhoneStateValues[id].phoneId;

                JsonData jd = new JsonData();
                jd["videostatus"] = 4;
                NetManager.me.SendToClientByNet(jd, -999);
                PhoneStateValue.PhoneStateValues.Remove(id);
                FaPaiMgr.me.OnPhoneUp(phoneId);
                if (PhoneStateValue.PhoneStateValues.Count <= 0)
                {
                    OceanMainCamera._instace.allCanvas[0].gameObject.SetActive(true);
                    spawn = false;
                    PhoneStateValue.spawnPosTouchId = PhoneStateValue.DEFUALTTOUCHID;
                    updatedByScript = false;
                    touchUpEvent = ExitPhoneEffect;
                }

            }
        }

        public void onTouchDown(TouchEventArgs e)
        {
            // Only logs; registration happens in onTouchMove.
            Debug.Log("down： " + e.TouchID);
        }

        public void onTouchFrameEnd()
        {
        }

        #region 内部类
        /// <summary>
        /// One ripple source: a normalised position and an age in seconds, which grows every frame.
        /// </summary>
        class Droplet
        {
            private Vector2 position;
            private float time;

            public Droplet()
            {
                // Age starts at 1000 rather than 0, so only Reset or ResetWithPos give a droplet a
                // fresh age of zero.
                time = 1000;
            }

            public void Reset()
            {
                // Random.value lies in 0..1, matching the normalised spawnPos range.
                position = new Vector2(Random.value, Random.value);
                time = 0;
            }

            public void ResetWithPos(Vector2 pos)
            {
                 position = pos;
                time = 0;
            }

            public void EmitPosWithoutTime(Vector2 pos)
            {
                position = pos;
            }

            public void Update()
            {
                time += Time.deltaTime;
            }

            public Vector4 MakeShaderParameter(float aspect)
            {
                // x is scaled by aspect, e.g. 0.5 at 16:9 becomes 0.889, so distances in the
                // shader are not stretched horizontally.
                return new Vector4(position.x * aspect, position.y, time, 0);
            }
        }

        #endregion
    }
}
