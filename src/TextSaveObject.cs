/*
 * Keeps a text's position, size, rotation, colour, font, content and sorting order as public
 * fields. The full constructor fills them all when a text is saved; the parameterless one creates
 * an instance whose fields keep their defaults.
 */
using System;
using UnityEngine;

/// <summary>
/// One saved text, serialized like StampSaveObject. The colour is kept as "r/g/b/a", which
/// TextObject parses back.
/// </summary>
[Serializable]
public class TextSaveObject
{
    public float posX;
    public float posY;
    public float width;
    public float height;
    public float rotZ;
    public string color;
    public string font;
    public string fontStyle;
    public string text;
    public bool isNonLatin;
    public int sortingOrder;

    public TextSaveObject(float posX, float posY, float width, float height, float rotZ, Color color, string font, string fontStyle, string text, bool isNonLatin, int sortingOrder)
    {
        this.posX = posX;
        this.posY = posY;
        this.width = width;
        this.height = height;
        this.rotZ = rotZ;
        // Each channel is written with float.ToString of the current culture and joined by '/', so
        // white becomes "1/1/1/1".
        this.color = color.r + "/" + color.g + "/" + color.b + "/" + color.a;
        this.font = font;
        this.fontStyle = fontStyle;
        this.text = text;
        this.isNonLatin = isNonLatin;
        this.sortingOrder = sortingOrder;
    }

    public TextSaveObject()
    {

    }
}
