// Stand-in for TextMesh Pro: font assets that know their character set, and a text component whose
// layout is estimated from the parsed text's length, line count and font size (nothing is drawn).
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }

    public sealed class TMP_FontAsset : UnityEngine.Object
    {
        readonly string characters;

        public TMP_FontAsset(string name, string characters)
        {
            this.name = name;
            this.characters = characters;
        }

        public bool HasCharacter(char character) => characters.IndexOf(character) >= 0;
    }

    public class TextMeshProUGUI : Graphic
    {
        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public FontStyles fontStyle { get; set; }
        public Material fontMaterial { get; set; }
        public float outlineWidth { get; set; }
        public bool enableAutoSizing { get; set; }
        public float fontSize { get; set; } = 36f;

        public string GetParsedText() => Regex.Replace(text ?? "", "<[^>]*>", "");

        /// <summary>
        /// Width and height of the text as laid out: half an em per character of the longest line,
        /// 1.2 em per line; with auto sizing the font shrinks until the text fits its box.
        /// </summary>
        public Vector2 GetRenderedValues()
        {
            string[] lines = GetParsedText().Split('\n');
            int longest = lines.Max(l => l.Length);
            if (longest == 0) return Vector2.zero;
            float size = fontSize;
            Vector2 box = rectTransform.rect.size;
            if (enableAutoSizing && box.x > 0 && box.y > 0)
                size = Math.Min(fontSize, Math.Min(box.x / (longest * 0.5f), box.y / (lines.Length * 1.2f)));
            return new Vector2(longest * 0.5f * size, lines.Length * 1.2f * size);
        }
    }
}
