/*
 * Sets the alpha of a gradient UI element from one channel of a color picker's current color. If
 * no picker is assigned, it finds one in its parents and listens to its OnChange_HSV. On each
 * change it writes the chosen channel, inverted when InverseValue is set, into the alpha of all
 * four corner colors, then refreshes them.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace uCP
{
	[AddComponentMenu("uCP/Alpha Rect")]
	public class AlphaRect : GradationUI
	{
		public ColorAxis Property;
		public bool InverseValue;

		[NonSerialized]
		public ColorPicker _colorPicker;

		public ColorPicker colorPicker
		{
			set
			{
				if (_colorPicker != null) {
					_colorPicker.OnChange_HSV.RemoveListener (UpdateUI);
				}
				_colorPicker = value;
				_colorPicker.OnChange_HSV.AddListener (UpdateUI);
			}
			get
			{
				if (_colorPicker == null) {
					_colorPicker = GetComponentInParent<ColorPicker> ();
				}
				return _colorPicker;
			}
		}

		protected override void Awake()
		{
			if (!Application.isPlaying) return;
			base.Awake ();
			colorPicker.OnChange_HSV.AddListener (UpdateUI);
		}

		public virtual void UpdateUI(HSV hsv)
		{
			var c = (Color)hsv;
			// If Property matches no case, v stays 1.
			var v = 1f; 
			switch (Property)
			{
			case ColorAxis.Red: v = c.r; break;
			case ColorAxis.Green: v = c.g; break;
			case ColorAxis.Blue: v = c.b; break;
			case ColorAxis.Hue: v = hsv.h; break;
			case ColorAxis.Saturation: v = hsv.s; break;
			case ColorAxis.Value: v = hsv.v; break;
			case ColorAxis.Alpha: v = hsv.a; break;
			}
			colors[0].a = colors[1].a = colors[2].a = colors[3].a = InverseValue ? (1f - v) : v;
			UpdateColors ();
		}
	}
}
