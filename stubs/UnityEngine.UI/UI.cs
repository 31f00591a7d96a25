// Stand-in for UnityEngine.UI: graphics, buttons, toggles, scroll views and layout components as
// plain state and events; no layout engine and nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        /// <summary>
        /// Not read by this stub's raycast; in Unity an Image with a threshold above zero lets rays
        /// through pixels whose alpha is below it.
        /// </summary>
        public float alphaHitTestMinimumThreshold { get; set; }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
        internal bool Usable => interactable && enabled && gameObject.activeInHierarchy;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (Usable) onClick.Invoke();
        }
    }

    public class ToggleGroup : MonoBehaviour
    {
        public bool allowSwitchOff { get; set; }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public ToggleGroup group { get; set; }
        bool on;

        public bool isOn
        {
            get { return on; }
            set
            {
                // Setting false always switches off here; Unity keeps a grouped toggle on when its
                // group disallows switch-off and no other is on.
                if (on == value) return;
                on = value;
                if (value && group != null)
                    foreach (Toggle other in FindObjectsOfType(typeof(Toggle)))
                        if (other != this && other.group == group) other.isOn = false;
                onValueChanged.Invoke(value);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!Usable) return;
            if (on && group != null && !group.allowSwitchOff) return;
            isOn = !isOn;
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public Vector2 normalizedPosition { get; set; }
        public Vector2 velocity { get; set; }

        public float verticalNormalizedPosition
        {
            get { return normalizedPosition.y; }
            set { normalizedPosition = new Vector2(normalizedPosition.x, value); }
        }
    }

    public class LayoutElement : MonoBehaviour
    {
        public float minWidth { get; set; }
        public float minHeight { get; set; }
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public int horizontal => left + right;
    }

    public class HorizontalLayoutGroup : MonoBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public float spacing { get; set; }
    }
}
