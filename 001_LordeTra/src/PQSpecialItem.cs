/*
 * One picture in the PQSpecialEffect stack, driven by TouchScript gestures. While the item is
 * interactive, a flick hands it to its effect to be sent to the back. A tap re-centres its pivot,
 * enables free transforming and enlarges it to at least scale 2. Any new touch outside its
 * rectangle tweens it back to the position and scale recorded by SetInteract(true). CancelDestroy
 * unsubscribes every handler the item registered.
 */
using DG.Tweening;
using System;
using System.Collections;
using TouchScript;
using TouchScript.Core;
using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;
using TouchScript.Pointers;
using UnityEngine;

public class PQSpecialItem : MonoBehaviour
{
    public FlickGesture flickGesture;
    public TransformGesture transformer;
    public TapGesture tap;

    /// <summary>
    /// Set through SetEffect and cleared after a flick, so a flicked item cannot be flicked again
    /// until the effect links it again.
    /// </summary>
    private PQSpecialEffect effect;
    /// <summary>
    /// isStayOrigin turns false when a transform gesture starts, and isOldScale turns false when a
    /// tap enlarges the item; both true means the item sits at its recorded origin.
    /// </summary>
    private bool isStayOrigin;
    private bool isOldScale;
    private Vector2 originPos;
    private Vector2 originScale;
    private Canvas _canvas;

    public void Start()
    {
        isStayOrigin = true;
        SetInteract(false);
        flickGesture.Flicked += HandleFlickedEvent;
        tap.Tapped += HandleTapdEvent;
        transformer.TransformStarted += HandleTransformedEvent;
    }

    private void HandleTransformedEvent(object o, EventArgs e)
    {
        if (isStayOrigin)
        {
            isStayOrigin = false;
        }
    }

    private void HandlePointPressed(object o, PointerEventArgs e)
    {
        // There is nothing to restore while the item is neither moved nor scaled.
        if (isOldScale && isStayOrigin)
        {
            return;
        }

        if (_canvas == null)
        {
            _canvas = PQNormalBaseEffect.EffectCanvans.GetComponent<Canvas>();
        }

        foreach (Pointer pointer in e.Pointers)
        {
            // Only touch pointers count, and only those landing outside the item's rectangle as
            // seen by the effect canvas camera.
            if (pointer.Type == Pointer.PointerType.Touch && !RectTransformUtility.RectangleContainsScreenPoint((RectTransform)transform, pointer.Position, this._canvas.worldCamera))
            {
                isOldScale = isStayOrigin = true;
                transformer.enabled = false;
                RectTransform rect = transform as RectTransform;
                Debug.Log("anchor Pos 1: " + rect.anchoredPosition);
                Vector2 oldPivot = rect.pivot;
                // The pivot moves to a fixed point, and anchoredPosition shifts by the pivot
                // change times size times scale, so the item does not jump before tweening. E.g.
                // width 400, scale 2 and pivot x going from 0.5 to -0.0908 shift x by -472.64.
                rect.pivot = new Vector2(-0.0908f, 1.01f);
                Vector2 pivotOffset = new Vector2((-0.0908f - oldPivot.x) * rect.sizeDelta.x * rect.localScale.x, (1.01f - oldPivot.y) * rect.sizeDelta.y * rect.localScale.y);
                rect.anchoredPosition += pivotOffset;
                rect.ForceUpdateRectTransforms();
                transform.DOScale(originScale, 0.5f);
                rect.DOAnchorPos(originPos, 0.5f);
                break;
            }
        }
    }

    private void HandleFlickedEvent(object o, EventArgs e)
    {
        // Flicks count only while the item sits at its origin and still holds the effect.
        if (effect != null && isStayOrigin)
        {
            SetInteract(false);
            // The item goes behind the others 0.2 s later, partway through its spin to the back
            // slot.
            StartCoroutine(DelayShowFirst());
            effect.HandleFlickedEvent(this);
            effect = null;
        }
    }

    IEnumerator DelayShowFirst()
    {
        yield return new WaitForSeconds(0.2f);
        transform.SetAsFirstSibling();
    }

    private void HandleTapdEvent(object o, EventArgs e)
    {
        if (effect != null)
        {
            RectTransform rect = transform as RectTransform;
            Vector2 oldPivot = rect.pivot;
            rect.pivot = new Vector2(0.5f, 0.5f);
            float scale = rect.localScale.x;
            // Moves the pivot to the centre with the same position compensation, using the X scale
            // for both axes, so later scaling centres on the item.
            Vector2 pivotOffset = new Vector2((0.5f - oldPivot.x) * rect.sizeDelta.x * scale, (0.5f - oldPivot.y) * rect.sizeDelta.y * scale);
            rect.anchoredPosition += pivotOffset;
            transformer.enabled = true;
            // The item only grows here; one already at scale 2 or more keeps its size.
            if (scale < 2f)
            {
                scale = 2f;
                isOldScale = false;
                transformer.enabled = true;
                transform.DOScale(new Vector3(scale, scale, scale), 0.2f);
            }
        }
        
    }

    public void SetEffect(PQSpecialEffect _effect)
    {
        if (_effect != null && effect == null)
        {
            effect = _effect;
        }
    }

    public void SetInteract(bool state)
    {
        // The transform gesture always starts disabled; only a tap enables it.
        transformer.enabled = false;
        flickGesture.enabled = state;
        tap.enabled = state;
        if (state)
        {
            isOldScale = true;
            isStayOrigin = true;
            RectTransform rect = transform as RectTransform;
            // The origin that HandlePointPressed restores is captured here, at the moment the item
            // becomes interactive.
            originPos = rect.anchoredPosition;
            originScale = rect.localScale;
            TouchManager.Instance.PointersAdded += HandlePointPressed;
        }
        else
        {
            TouchManager.Instance.PointersAdded -= HandlePointPressed;
        }
    }

    public void CancelDestroy()
    {
        if (flickGesture)
        {
            flickGesture.Flicked -= HandleFlickedEvent;
        }

        if (tap)
        {
            tap.Tapped -= HandleTapdEvent;
        }

        if (transformer)
        {
            transformer.TransformStarted -= HandleTransformedEvent;
        }
        TouchManager.Instance.PointersAdded -= HandlePointPressed;
    }
}
