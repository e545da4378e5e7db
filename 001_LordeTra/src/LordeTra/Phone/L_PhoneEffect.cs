/*
 * Drives the UI of the "L" phone effect. Entering hides the video player and backgrounds, sizes
 * the root to 1080x1080, restarts the animator's glow state and then reactivates the backgrounds
 * with the image disabled. ShowBackGroundTween later enables the image and plays its Animation
 * component. ShowVideo sets the animator's ball flag, triggers the dark-line sync at once and the
 * high-line sync after lineSynTime seconds.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace LordeTra.Phone
{
    public class L_PhoneEffect : MonoBehaviour, PhoneEffect
    {
        public Image background;
        public GameObject backgroundTopBot;
        public RectTransform avPlayerUI;

        bool synDarkLine = false;

        [SerializeField] PhoneEffectStyle style;

        public Animator animator;

        /// <summary>
        /// Delay in seconds between the dark-line sync and the high-line sync.
        /// </summary>
        public float lineSynTime = 4.125f;

        public void Effect_Enter()
        {
            avPlayerUI.gameObject.SetActive(false);
            backgroundTopBot.SetActive(false);
            background.gameObject.SetActive(false);
            // Assumes the root is a RectTransform. Otherwise the as-cast gives null and the next
            // line throws.
            var tempRect = transform as RectTransform;
            tempRect.sizeDelta = new Vector2(1080, 1080);
            Debug.Log("进入特效 L");
            animator.SetInteger("entry_switch", 2);
            animator.SetBool("playball", false);
            // Restarts the glow state from time 0 on layer 0 on every entry.
            animator.PlayInFixedTime("l_mobileglow", 0, 0f);
            ShowBackgroundTopBotTween();
        }

        public void ShowBackgroundTopBotTween()
        {
            if (RippleEffect.me != null) RippleEffect.me.StartAnimationEnd(true);
            // The background object is reactivated but its Image stays disabled until
            // ShowBackGroundTween.
            background.enabled = false;
            backgroundTopBot.gameObject.SetActive(true);
            background.gameObject.SetActive(true);
        }

        public void Effect_Exit()
        {
            Debug.Log("退出特效");
            avPlayerUI.gameObject.SetActive(false);
            backgroundTopBot.SetActive(false);
            background.gameObject.SetActive(false);
        }

        public void ShowBackGroundTween()
        {
            background.enabled = true;
            background.GetComponent<Animation>().Play();
        }

        public void Effect_Update()
        {

        }

        /// <summary>
        /// Each call starts its own delay coroutine, so repeated calls each produce one high-line
        /// sync.
        /// </summary>
        public void ShowVideo()
        {
            animator.SetBool("playball", true);
            Debug.Log("播放视频");
            synDarkLine = false;
            Debug.Log("可以同步暗线和亮线");
            FaPaiMgr.me.DODarkLineSyn();
            StartCoroutine(DelayHighLineSyn());
        }


        void VideoPlayer_prepareCompleted1(VideoPlayer source)
        {
            Debug.Log("可以同步暗线和亮线");
            FaPaiMgr.me.DODarkLineSyn();
            StartCoroutine(DelayHighLineSyn());
        }

        IEnumerator DelayHighLineSyn()
        {
            yield return new WaitForSeconds(lineSynTime);
            FaPaiMgr.me.DOHighLineSyn();
        }

        public PhoneEffectStyle GetPhoneEffectStyle()
        {
            return this.style;
        }
    }
}
