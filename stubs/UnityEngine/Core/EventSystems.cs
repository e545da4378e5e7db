// Stand-in for the Unity engine: UnityEngine.EventSystems (pointer events delivered by the host).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
    }

    public class BaseEventData
    {
        /// <summary>
        /// This stub ignores the event system argument, while Unity's BaseEventData stores it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        /// <summary>
        /// Only Left is defined here; Unity's InputButton also has Right and Middle.
        /// </summary>
        public enum InputButton { Left = 0 }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public InputButton button { get; set; }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        // The first object from target upward that has an active handler of T gets the event (all its handlers).
        static void Execute<T>(GameObject target, PointerEventData data, EventFunction<T> f) where T : IEventSystemHandler
        {
            for (var t = target.transform; t != null; t = t.parent)
            {
                var hs = new List<T>();
                foreach (var c in t.gameObject.GetComponents<T>())
                    if (!(c is Behaviour b) || b.isActiveAndEnabled) hs.Add(c);
                if (hs.Count == 0) continue;
                foreach (var h in hs)
                {
                    try { f(h, data); }
                    catch (System.Exception e) { Debug.LogException(e); }
                }
                return;
            }
        }

        internal static void HostClick(GameObject target)
        {
            if (target == null || !target.activeInHierarchy) { Debug.LogWarning("Click on a missing or inactive object"); return; }
            Vector2 pos = target.transform.position;
            var data = new PointerEventData(EventSystem.current) { position = pos };
            Execute<IPointerDownHandler>(target, data, (h, d) => h.OnPointerDown((PointerEventData)d));
            Execute<IPointerUpHandler>(target, data, (h, d) => h.OnPointerUp((PointerEventData)d));
            if (target.activeInHierarchy) Execute<IPointerClickHandler>(target, data, (h, d) => h.OnPointerClick((PointerEventData)d));
        }
    }
}
