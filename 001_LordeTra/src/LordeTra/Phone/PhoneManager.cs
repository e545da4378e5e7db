/*
 * Drives a small on-screen phone panel that appears after a touch has been held for a delay and
 * hides again when playback stops. UpdatePhone is the per-frame tick: it advances the touch delay
 * timer. While the panel is showing and either the V key is held or the network flag is set, it
 * also bends each line effect into a curve from the panel to its target. UpdatePhoneWithRipple
 * moves the panel and switches it on or off, relying on UpdatePhone to have advanced
 * curTouchDelayed. Awake builds a grid of cell centres from the screen size.
 */
using LordeTra;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;
using LitJson;
namespace LordeTra.Phone
{
    public class PhoneManager : MonoBehaviour
    {
        /// <summary>
        /// 喷涌水花起始间距
        /// </summary>
        public float itemInternal = 120;
        /// <summary>
        /// 喷涌水花起始高度
        /// </summary>
        public float itemHight = 400;
        /// <summary>
        /// 贝塞尔曲线插值高度
        /// </summary>
        public float beizerHeight = 20;
        /// <summary>
        /// 线条颜色
        /// </summary>
        public Color lineColor;
        /// <summary>
        /// 线条宽度
        /// </summary>
        public float lineWidth;
        /// <summary>
        /// 划分区域宽高
        /// </summary>
        public int cellSize = 321;
        /// <summary>
        /// 当前手机界面是否正在动效（撒花 爆炸）
        /// </summary>
        private bool showing;
        /// <summary>
        /// 爆炸效果列表
        /// </summary>
        private List<LineRenderEffect> lineRenderEffects;
        /// <summary>
        /// 手机界面尺寸
        /// </summary>
        public Vector2Int phoneSize = new Vector2Int(220,180);
        /// <summary>
        /// 绑定手机界面
        /// </summary>
        public RectTransform rectTransform;
        /// <summary>
        /// 特殊图片
        /// </summary>
        public Texture2D[] specialTexs;
        /// <summary>
        /// 划分区域的中心点
        /// </summary>
        private Dictionary<int, Vector2> cellNet;
        /// <summary>
        /// cellNet 的键
        /// </summary>
        private List<int> keys;
        /// <summary>
        /// 屏幕碰撞体
        /// </summary>
        private BoxCollider2D boxCollider;
        /// <summary>
        /// 背景区域
        /// </summary>
        public RectTransform canvasRect;
        /// <summary>
        /// 当前触摸延迟时间
        /// </summary>
        public float curTouchDelayed;
        /// <summary>
        /// 触摸延迟时间
        /// </summary>
        public float touchDelayTime = 0.8f;
        /// <summary>
        /// 确认降低触摸延迟
        /// </summary>
        private bool delayChecked;
        /// <summary>
        /// 二维码的状态
        /// </summary>
        private bool qrcodeStatus = true;
        /// <summary>
        /// 强制起动动效
        /// </summary>
        private bool startShowing;
        /// <summary>
        /// 网络状态控制变量
        /// </summary>
        private bool netControllStatus;

        /// <summary>
        /// 当前手机界面是否播放视频
        /// </summary>
        public bool showeffect
        {
            get { return showing; }
        }

        void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            boxCollider = GetComponent<BoxCollider2D>();
            //确定屏幕指定区域的点的位置
            cellNet = new Dictionary<int, Vector2>();
            // The grid skips the outer cells. With a 1920x1080 screen and cellSize 321, xCount is
            // 4 and yCount is 2, so i runs from 1 to 3 and j only takes 1, giving keys 3, 5 and 7.
            int xCount = Screen.width / cellSize - 1;
            int yCount = Screen.height / cellSize - 1;
            keys = new List<int>();
            for (int i = 1; i < xCount; i++)
            {
                for (int j = 1; j < yCount; j++)
                {
                    // i * yCount + j stays unique because j is always below yCount, so Add never
                    // meets a duplicate.
                    int key = i * yCount + j;
                    // Centres are offset by 20 and 10; for i = 1 and j = 1 the centre is (501.5,
                    // 491.5).
                    Vector2 cell = new Vector2((i + 0.5f) * cellSize + 20, (j + 0.5f) * cellSize + 10);
                    cellNet.Add(key, cell);
                    keys.Add(key);
                }
            }
            qrcodeStatus = true;
            curTouchDelayed = 0;
        }
        /// <summary>
        /// 设置当前的界面手动设置为开启播放效果
        /// </summary>
        public void SetShowEffectStatusByNet(bool status)
        {
            netControllStatus = status;
        }
        /// <summary>
        /// 打开二维码界面
        /// </summary>
        public void SetQrCodeStatusByNet(bool status)
        {
            qrcodeStatus = status;
        }
        /// <summary>
        /// 播放视频状态发生变化时需要外部驱动刷新
        /// </summary>
        public void StartAnimationEnd()
        {
            if (RippleEffect.me != null)
            {
                RippleEffect.me.StartAnimationEnd(true);
            }
    
        }
        private void ShowEffect()
        {
        }
        /// <summary>
        /// 播放画线效果
        /// </summary>
        public void UpdatePhone(float dt)
        {
            // The delay timer runs only after UpdatePhoneWithRipple has marked a first touch, and
            // it stops once it reaches touchDelayTime.
            if (delayChecked && curTouchDelayed < touchDelayTime)
            {
                curTouchDelayed += dt;
            }
            if (!showing)
                return;
            // Line curves are refreshed only while the V key is held or after
            // SetShowEffectStatusByNet(true) has been called.
            if (Input.GetKey(KeyCode.V) || netControllStatus)
            {
                //Icon  动效处理
                if (lineRenderEffects != null)
                {
                    foreach (var item in lineRenderEffects)
                    {
                        // Four control points: the panel position, a point beizerHeight above it,
                        // a point at that same height above the target, and the target itself.
                        item.controlPoints = new Vector3[]
                        {
                        transform.position,transform.position+new Vector3(0,beizerHeight,0),
                        new Vector3(item.rectTransform.position.x,transform.position.y+beizerHeight,transform.position.z),
                        item.rectTransform.position
                        };
                        item.UpdateLineRender();
                    }
                }
            }
        }
        /// <summary>
        /// 点击手机界面
        /// 1.强制退出桌面
        /// 2.播放下滑画线效果
        /// </summary>
        /// <param name="pos">手机界面位置</param>
        /// <param name="playing">手机界面播放状态</param>
        public void UpdatePhoneWithRipple(Vector2 pos, bool playing,PhoneEffect effect=null)
        {
            rectTransform.anchoredPosition = pos;
            // Showing needs playing to stay true across calls. The first call only starts the
            // delay, and the panel appears on the first call after curTouchDelayed reaches
            // touchDelayTime; 0.8 s is about 48 UpdatePhone ticks at 60 frames a second.
            if (playing && !gameObject.activeSelf)
            {
                //首次触摸
                if (!delayChecked)
                {
                    delayChecked = true;
                    curTouchDelayed = 0;
                }
                if (curTouchDelayed < touchDelayTime)
                {
                    return;
                }
                rectTransform.anchoredPosition = pos;
                showing = true;
                gameObject.SetActive(true);
                if (effect != null)
                {
                    effect.Effect_Enter();
                }
            }
            // Hiding resets delayChecked, so the next touch waits the full touchDelayTime again.
            // It also destroys every line effect, creating the list if it does not exist yet.
            if (!playing && gameObject.activeSelf)
            {
                showing = false;
                delayChecked = false;
                //清空所有爆炸效果
                if (lineRenderEffects != null)
                {
                    for (int i = lineRenderEffects.Count - 1; i >= 0; i--)
                    {
                        DestroyImmediate(lineRenderEffects[i].gameObject);
                    }
                    lineRenderEffects.Clear();
                }
                else
                {
                    lineRenderEffects = new List<LineRenderEffect>();
                }
                gameObject.SetActive(false);
               
                startShowing = false;
              
            }
        }
    }
}
