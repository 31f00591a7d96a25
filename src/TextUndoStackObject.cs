/*
 * Copies a text's state into one value: place, container scale and size, angle, colour, font,
 * style, content, script flag, a font panel image and sorting order, all set by the constructor,
 * which turns the bool flag into an int.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Snapshot of one text's transform, colour, font and content, used to restore it on undo.
/// </summary>
public struct TextUndoStackObject {
    public Vector3 position;
    public Vector3 containerScale;
    public Vector2 containerSize;
    public float prevRotationZ;
    public Color prevColor;
    public string font;
    public int fontStyle;
    public string text;
    /// <summary>
    /// 1 for a non-Latin text, 0 otherwise.
    /// </summary>
    public int isNonLatin;
    /// <summary>
    /// Image is a class, so copying this struct copies only the reference; later changes to that
    /// Image show through every copy.
    /// </summary>
    public Image chosenFontMotherBackgroundImage;
    public int sortingOrder;

    public TextUndoStackObject(Vector3 pPosition, Vector3 pContainerScale, Vector2 pContainerSize, float pPrevRotationZ, Color pPrevColor, string pFont, int pFontStyle, string pText, bool pIsNonLatin, Image pChosenFontMotherBackgroundImage, int pSortingOrder) {
        this.position = pPosition;
        this.containerScale = pContainerScale;
        this.containerSize = pContainerSize;
        this.prevRotationZ = pPrevRotationZ;
        this.prevColor = pPrevColor;
        this.font = pFont;
        this.fontStyle = pFontStyle;
        this.text = pText;
        this.isNonLatin = pIsNonLatin ? 1 : 0;
        this.chosenFontMotherBackgroundImage = pChosenFontMotherBackgroundImage;
        this.sortingOrder = pSortingOrder;
    }
}
