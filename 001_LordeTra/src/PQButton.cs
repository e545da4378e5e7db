/*
 * A Button that swallows clicks while its optional longPressContainer reports that another app is
 * open. With no container assigned it clicks as usual. Pointer down and up are passed straight to
 * Button.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PQButton : Button
{
    public AppContainerControl longPressContainer;

    public override void OnPointerClick(PointerEventData eventData)
    {
        if (longPressContainer == null)
        {
            base.OnPointerClick(eventData);
            return;
        }
        if (!longPressContainer.isOpendOtherApp)
        {
            base.OnPointerClick(eventData);
        }
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
    }

    public void PassEvent<T>(PointerEventData data, ExecuteEvents.EventFunction<T> function) where T : IEventSystemHandler
    {
    }


}
