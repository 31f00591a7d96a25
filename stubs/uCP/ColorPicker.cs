// Stand-in for the uCP colour picker package that src/uCP/AlphaRect.cs belongs to: the picker's HSV
// event, the HSV colour with its conversion to RGB, and the gradient graphic's corner colours
// (nothing is drawn).
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace uCP
{
    public enum ColorAxis { Red, Green, Blue, Hue, Saturation, Value, Alpha }

    [Serializable]
    public struct HSV
    {
        public float h, s, v, a;
        public HSV(float h, float s, float v, float a) { this.h = h; this.s = s; this.v = v; this.a = a; }

        /// <summary>HSV to RGB: h, s, v and a from 0 to 1.</summary>
        public static implicit operator Color(HSV c)
        {
            float h6 = (c.h - (float)Math.Floor(c.h)) * 6f;
            int sector = (int)h6 % 6;
            float f = h6 - (int)h6, p = c.v * (1 - c.s), q = c.v * (1 - c.s * f), t = c.v * (1 - c.s * (1 - f));
            switch (sector)
            {
                case 0: return new Color(c.v, t, p, c.a);
                case 1: return new Color(q, c.v, p, c.a);
                case 2: return new Color(p, c.v, t, c.a);
                case 3: return new Color(p, q, c.v, c.a);
                case 4: return new Color(t, p, c.v, c.a);
                default: return new Color(c.v, p, q, c.a);
            }
        }
    }

    public class HSVEvent : UnityEvent<HSV> { }

    public class ColorPicker : MonoBehaviour
    {
        public HSVEvent OnChange_HSV = new HSVEvent();
    }

    public class GradationUI : Graphic
    {
        /// <summary>The corner colours: bottom left, top left, top right, bottom right.</summary>
        public Color[] colors = { Color.white, Color.white, Color.white, Color.white };

        protected virtual void Awake() { }

        /// <summary>Would rebuild the gradient mesh from colors; the stand-in draws no UI.</summary>
        public void UpdateColors() { }
    }
}
