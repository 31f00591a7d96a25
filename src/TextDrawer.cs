using UnityEngine;
using UnityEngine.UI;

/// <summary>Handles instantiating of new text objects and changing text color.</summary>
public class TextDrawer : MonoBehaviour, IDrawer {

    /// <summary>Contains the property of the font-template, that is selected in toolbar.</summary>
    public Image FontBackground { set; get; }

    /// <summary>Redundant in textMode. Needed because of IDrawer interface.</summary>
    public string SortingLayer { get; set; }

    /// <summary>Default color for white notebook is black. Gets updated in ChangeColor.</summary>
    private Color curColor = Color.black;

    /// <summary>Needed due to interface. Empty implementation</summary>
    public void InitObject() {

    }

    /// <summary>Is needed because of Activate/DeactiveateDrawer event. This method is fired in DrawerMain-class, but TextDrawer is not added to drawerList. </summary>
    public void AppStart() {

    }

    /// <summary>Needed due to interface. Empty implementation. Gets called when activating this drawer.</summary>
    public void ActivateDrawer() {

    }


    /// <summary>Needed due to interface. Empty implementation</summary>
    public void DrawMove(Vector3 touchPosition) {

    }



    // Needed due to interface. Empty implementation
    public void DrawEnd() {

    }


    /// <summary>Needed due to interface. Empty implementation</summary>
    public void CancelCurrentDrawingAction() {

    }


    /// <summary>Clear all text objects, if so was the request.</summary>
    public void ClearObjects() {
        Singleton<TextManager>.Instance.ClearObjects();
    }


    /// <summary>Set all hand-written text to currently selected color.</summary>
    public void ChangeColor() {
        // The color is cached so texts created later use the color chosen last.
        curColor = Singleton<DrawerMain>.Instance.CurColor;

        // if currently a text is in edit mode, change the color of this text only. Other texts will be updated with the new value, when they are selected.
        if (Singleton<TextManager>.Instance.IsTextInEditMode) {
            // Only the text in edit mode is recolored; other texts keep their own color.
            Singleton<TextManager>.Instance.TextInEditMode.TextField.color = curColor;
            Singleton<Tracking>.Instance.logTextAction("Text color was changed");
        }
    }


    /// <summary>Handles instantiating of a new text objects, when the color-canvas is touched.</summary>
    /// <param name="touchPosition">The position of the touch of the mouse </param>
    /// <param name="sortingOrder">Redundant in textMode. Needed because of IDrawer interface.</param>
    public void DrawBegin (Vector3 touchPosition, int sortingOrder) {
        // Create the new textObject
        Singleton<TextManager>.Instance.InstantiateText(touchPosition, curColor, FontBackground);
    }

    /// <summary>
    /// Rebuilds a saved text. It skips the undo stack and edit mode, unlike DrawBegin.
    /// </summary>
    public void DrawFromObject(TextSaveObject text) {
        Singleton<TextManager>.Instance.InstantiateText(text);
    }
}
