// Stand-in for UnityEngine.EventSystems: the UI raycast (the active graphics with raycastTarget whose
// rectangle holds the point, topmost first) and the pointer events that the host's taps send to the
// handlers and event triggers of the object hit or its parents.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public enum EventTriggerType { PointerDown, PointerUp, PointerClick }

    public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }
        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }
        public List<Entry> triggers { get; set; } = new List<Entry>();

        void Fire(EventTriggerType type, BaseEventData data)
        {
            foreach (Entry e in triggers.ToList())
                if (e.eventID == type) e.callback.Invoke(data);
        }

        public void OnPointerDown(PointerEventData eventData) => Fire(EventTriggerType.PointerDown, eventData);
        public void OnPointerUp(PointerEventData eventData) => Fire(EventTriggerType.PointerUp, eventData);
        public void OnPointerClick(PointerEventData eventData) => Fire(EventTriggerType.PointerClick, eventData);
    }

    public class EventSystem : MonoBehaviour
    {
        static EventSystem current_;
        GameObject pressed;

        public static EventSystem current
        {
            get
            {
                if (!current_) current_ = FindObjectOfType<EventSystem>();
                return current_;
            }
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            var hits = new List<GameObject>();
            foreach (GameObject root in Engine.roots.ToList()) Collect(root, eventData.position, hits);
            // After the reverse, later objects in the hierarchy come first, so a child beats its
            // parent; Unity's GraphicRaycaster sorts hits by canvas and graphic depth instead.
            hits.Reverse();
            raycastResults.AddRange(hits.Select(g => new RaycastResult { gameObject = g }));
        }

        static void Collect(GameObject g, Vector2 point, List<GameObject> hits)
        {
            if (!g.activeInHierarchy) return;
            var graphic = g.GetComponent<Graphic>();
            // Only the graphic's rectangle is tested; in Unity, Graphic.Raycast also honours
            // CanvasGroup blocksRaycasts and an Image's alpha threshold.
            if (graphic != null && graphic.enabled && graphic.raycastTarget && ((RectTransform)g.transform).ContainsScreenPoint(point)) hits.Add(g);
            foreach (Transform c in g.transform.children.ToList()) Collect(c.gameObject, point, hits);
        }

        static GameObject HandlerOf<T>(GameObject hit) where T : IEventSystemHandler
        {
            for (Transform t = hit == null ? null : hit.transform; t != null; t = t.parent)
                if (t.gameObject.Components.Any(c => c is T && (!(c is Behaviour b) || b.enabled))) return t.gameObject;
            return null;
        }

        static void Execute<T>(GameObject target, Action<T> call) where T : IEventSystemHandler
        {
            if (target == null) return;
            foreach (T handler in target.Components.OfType<T>().ToList())
            {
                try { call(handler); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        GameObject TopHit(Vector2 point)
        {
            var results = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = point }, results);
            return results.Count > 0 ? results[0].gameObject : null;
        }

        /// <summary>
        /// The host's finger going down: pointer down reaches the object hit (or the given target) or
        /// its parents.
        /// </summary>
        public bool PointerDown(Vector2 point, GameObject target = null)
        {
            GameObject hit = target ?? TopHit(point);
            var data = new PointerEventData(this) { position = point };
            // Unity's StandaloneInputModule makes the pressed object the pointer-down handler and
            // falls back to the click handler; here the click or up handler comes first, and the
            // down handler only when neither exists.
            pressed = HandlerOf<IPointerClickHandler>(hit) ?? HandlerOf<IPointerUpHandler>(hit);
            GameObject down = HandlerOf<IPointerDownHandler>(hit);
            Execute<IPointerDownHandler>(down, h => h.OnPointerDown(data));
            if (down != null && pressed == null) pressed = down;
            return hit != null;
        }

        /// <summary>The host's finger coming up: pointer up to the pressed object, then a click if still over it.</summary>
        public void PointerUp(Vector2 point, bool over = false)
        {
            var data = new PointerEventData(this) { position = point };
            GameObject target = pressed;
            pressed = null;
            if (target == null) return;
            Execute<IPointerUpHandler>(target, h => h.OnPointerUp(data));
            if (over || HandlerOf<IPointerClickHandler>(TopHit(point)) == target) Execute<IPointerClickHandler>(target, h => h.OnPointerClick(data));
        }
    }
}
