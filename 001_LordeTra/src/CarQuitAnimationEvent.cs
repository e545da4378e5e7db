/*
 * Shows a countdown animation and, after a fixed wait, runs the caller's action once and hides
 * itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CarQuitAnimationEvent : MonoBehaviour
{
    public Animator countDownAnimator;
    //播放动画完毕事件
    public Action animationCompleteEvent;
    public SpriteRenderer sr;
    private Coroutine wait;
    
    public void Play(Action callback)
    {
        if (countDownAnimator)
        {
            gameObject.SetActive(true);
            // The state restarts at normalized time 0 on layer 0 on each call.
            if (gameObject.activeInHierarchy)
                countDownAnimator.Play("CountDownAni", 0, 0f);
            animationCompleteEvent = callback;
            // The wait runs on the camera's coroutine host; Stop stops it there.
            wait = OceanMainCamera._instace.ExtCoroutine(PlayCompleteEvent);
        }
    }

    IEnumerator PlayCompleteEvent()
    {
        yield return new WaitForSeconds(2.56f);
        if (null != animationCompleteEvent)
            animationCompleteEvent();
        Stop();  
       }
     
    public void Stop()
    {
        if (gameObject.activeSelf)
        {
            // Clearing the action first means a wait stopped here never calls it. An inactive
            // object is left untouched.
            animationCompleteEvent = null;
            StopAllCoroutines();
            if (wait != null) OceanMainCamera._instace.StopCoroutine(wait);
            sr.sprite = null;
            gameObject.SetActive(false);
        }
       
    }
}
