/*
 * Routes each frame's pointer input on the canvas or mandala creator page to the drawer of the
 * active mode, and sends two-finger gestures to the ZoomContainer singleton. The drawers push
 * finished steps onto the undo stack here, and Undo pops them. press, drag and release share
 * per-gesture flags: press sets them and the other two read them, so drag and release only act on
 * a gesture whose press was seen. setDrawingMode cancels the old drawer's action before it changes
 * activeDrawingMode, because activeDrawer reads that field. drawerList is built in Awake, before
 * Start, CurColor and ClearCanvas iterate it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The canvas: its state (clear, to be saved, drawing enabled, the current colour and tool), the
/// undo stack, and the finger's input of each frame. Two fingers zoom and pan the page; one finger
/// on the canvas, not on the UI, goes to the active tool.
/// </summary>
public class DrawerMain : Singleton<DrawerMain>
{
    [SerializeField]
    private FillDrawer fillDrawer;

    [SerializeField]
    private LineDrawer lineDrawer;

    [SerializeField]
    private StampDrawer stampDrawer;

    [SerializeField]
    private TextDrawer textDrawer;

    /// <summary>
    /// Told by setDrawingMode which selection bar to show for the chosen tool.
    /// </summary>
    [SerializeField]
    private ShowSelectBar showSelectBar;

    /// <summary>The saved drawing shown under a reopened page.</summary>
    [SerializeField]
    private GameObject loadedDrawingGameObject;

    /// <summary>The fill tool's button, which a page without lines disables.</summary>
    [SerializeField]
    private Toggle fillButton;

    /// <summary>A finger moving further than this is a drag, not a tap.</summary>
    private const float tapDistance = 30f;

    /// <summary>The text drawer is not in this list; the calls it needs are made beside it.</summary>
    private List<IDrawer> drawerList;
    /// <summary>
    /// Each drawer pushes onto it through addToUndoStack when a step ends, and Undo pops it.
    /// ClearCanvas empties it, and nothing here limits its size.
    /// </summary>
    private readonly Stack<UndoStackObject> undoStack = new Stack<UndoStackObject>();
    private DrawingModes activeDrawingMode = DrawingModes.line;
    private Color curColor = Color.black;
    /// <summary>
    /// Incremented just before each new line, fill, stamp or text is begun, so every new object
    /// gets an order above earlier ones. Reset to 0 by ClearCanvas, so the first object after a
    /// clear gets 1.
    /// </summary>
    private int sortingOrder;

    /// <summary>
    /// True from a press seen in Update until its release, a zoom start, or a frame where input is
    /// not taken; drag and release are skipped while false.
    /// </summary>
    private bool pressed;
    /// <summary>
    /// Decided once at the press: a stroke or fill begun over UI stays ignored even if the finger
    /// then moves onto the canvas.
    /// </summary>
    private bool pressOnUI;
    /// <summary>
    /// Set in fill mode once the finger has moved beyond tapDistance; a release after that fills
    /// nothing.
    /// </summary>
    private bool panning;
    /// <summary>
    /// True from the first frame with two touches until every finger is lifted.
    /// </summary>
    private bool zooming;
    private bool stampFromBar;
    private bool draggingObject;
    /// <summary>
    /// Set when the press created a new text, so that release opens the keyboard for it.
    /// </summary>
    private bool textCreated;
    /// <summary>
    /// Screen position of the press; the tapDistance tests in drag measure from it.
    /// </summary>
    private Vector3 pressPosition;

    /// <summary>
    /// Turns false only in addToUndoStack and true only in ClearCanvas; Undo does not set it back,
    /// even when the stack becomes empty.
    /// </summary>
    public bool BoolCanvasClear { get; set; } = true;
    /// <summary>
    /// Set by every push and by every Undo that pops a step; cleared only by ClearCanvas.
    /// </summary>
    public bool BoolSaveNecessary { get; set; }
    public bool DrawingEnabled { get; set; }
    /// <summary>
    /// Read at each press in stamp mode: when true, the gesture drags a new stamp out of the bar.
    /// </summary>
    public bool StampMotherTouched { get; set; }

    public DrawingModes ActiveDrawingMode
    {
        get { return activeDrawingMode; }
    }

    /// <summary>Every drawer takes the new colour; a text in edit mode is recoloured.</summary>
    public Color CurColor
    {
        get { return curColor; }
        set
        {
            // Stored before the drawers are told, because LineDrawer.ChangeColor reads CurColor
            // back from this instance.
            curColor = value;
            foreach (IDrawer drawer in drawerList)
            {
                drawer.ChangeColor();
            }
            textDrawer.ChangeColor();
        }
    }

    void Awake()
    {
        drawerList = new List<IDrawer> { fillDrawer, lineDrawer, stampDrawer };
    }

    void Start()
    {
        foreach (IDrawer drawer in drawerList)
        {
            // Each listed drawer gets InitObject and then AppStart; the text drawer gets only
            // AppStart.
            drawer.InitObject();
            drawer.AppStart();
        }
        textDrawer.AppStart();
    }

    /// <summary>
    /// Eraser and mandala fall to the default and use lineDrawer, which tells them apart by the
    /// IsEraser and IsMandalaPencil flags that setDrawingMode sets.
    /// </summary>
    private IDrawer activeDrawer
    {
        get
        {
            switch (activeDrawingMode)
            {
                case DrawingModes.fill: return fillDrawer;
                case DrawingModes.stamp: return stampDrawer;
                case DrawingModes.text: return textDrawer;
                default: return lineDrawer;
            }
        }
    }

    #region canvas
    /// <summary>Removes everything drawn, the loaded drawing and the undo steps, and resets the zoom.</summary>
    public void ClearCanvas()
    {
        // The edit modes are closed before the drawers destroy their objects.
        Singleton<StampManager>.Instance.DeactivateStampEditMode(false);
        Singleton<TextManager>.Instance.DeactivateTextEditMode(false);
        foreach (IDrawer drawer in drawerList)
        {
            drawer.CancelCurrentDrawingAction();
            drawer.ClearObjects();
        }
        textDrawer.ClearObjects();
        clearUndoStack();
        loadedDrawingGameObject.SetActive(false);
        Singleton<ZoomContainer>.Instance.ResetZoom();
        Singleton<StampManager>.Instance.ResetStampSpawnGrid();
        sortingOrder = 0;
        BoolCanvasClear = true;
        BoolSaveNecessary = false;
    }

    public void addToUndoStack(UndoStackObject undoStackObject)
    {
        undoStack.Push(undoStackObject);
        BoolCanvasClear = false;
        BoolSaveNecessary = true;
    }

    public void clearUndoStack()
    {
        undoStack.Clear();
    }

    /// <summary>
    /// Reverts the last step. A stamp or text in edit mode is let go first, so a change made to it
    /// becomes the step that is reverted.
    /// </summary>
    public void Undo()
    {
        Singleton<StampManager>.Instance.DeactivateStampEditMode(false);
        Singleton<TextManager>.Instance.DeactivateTextEditMode(false);
        // On an empty stack nothing is reverted and BoolSaveNecessary keeps its value, though the
        // edit modes above are still closed.
        if (undoStack.Count == 0)
        {
            return;
        }
        UndoStackObject step = undoStack.Pop();
        // Create and Fill steps destroy the object they made, Line removes a stroke by its name
        // prefix and line count, Remove steps show the hidden object again, and Change steps
        // restore the stored properties.
        switch (step.action)
        {
            case UndoAction.Fill:
                Destroy(step.undoObject);
                break;
            case UndoAction.Line:
                lineDrawer.RemoveLines(step.firstPartOfLineName, step.numberOfLines);
                break;
            case UndoAction.CreateStamp:
                // The handler is unsubscribed before the object is destroyed, so the zoom event
                // keeps no delegate to the destroyed stamp; the text case below does the same.
                Singleton<ZoomContainer>.Instance.OnZoomChanged -= step.undoObject.GetComponent<StampObject>().OnZoomContainerChanged;
                Destroy(step.undoObject);
                break;
            case UndoAction.CreateText:
                Singleton<ZoomContainer>.Instance.OnZoomChanged -= step.undoObject.GetComponent<TextObject>().OnZoomContainerChanged;
                Destroy(step.undoObject);
                break;
            case UndoAction.RemoveStamp:
            case UndoAction.RemoveText:
                step.undoObject.SetActive(true);
                break;
            case UndoAction.ChangeStamp:
                undoStampChange(step);
                break;
            case UndoAction.ChangeText:
                undoTextChange(step);
                break;
        }
        BoolSaveNecessary = true;
    }

    private void undoStampChange(UndoStackObject step)
    {
        StampObject stamp = step.undoObject.GetComponent<StampObject>();
        stamp.SetStampContainerLocalPositionOnUndo(step.prevPosition);
        stamp.StampContainerRect.localScale = step.containerScale;
        stamp.StampContainerRect.sizeDelta = step.containerSize;
        // Only the Z rotation is stored; X and Y are set to 0.
        stamp.StampContainerRect.eulerAngles = new Vector3(0, 0, step.prevRotationZ);
        // flipXY is a local scale, so a negative component mirrors the sprite on that axis.
        stamp.SpriteHolder.transform.localScale = step.flipXY;
        stamp.SortingOrder = step.sortingOrder;
    }

    private void undoTextChange(UndoStackObject step)
    {
        TextObject text = step.undoObject.GetComponent<TextObject>();
        text.SetTextContainerLocalPositionOnUndo(step.prevPosition);
        text.TextContainerRect.sizeDelta = step.containerSize;
        text.TextContainerRect.eulerAngles = new Vector3(0, 0, step.prevRotationZ);
        text.TextField.color = step.prevColor;
        // The flag is stored as an int: 1 means true, and any other value means false.
        text.IsNonLatin = step.isNonLatin == 1;
        // GetFont receives the flag restored just above, so that line must come first; the
        // material is then chosen from the font asset.
        text.FontAsset = Singleton<TextManager>.Instance.GetFont(step.font, text.IsNonLatin);
        text.TextField.fontMaterial = Singleton<TextManager>.Instance.GetFontMaterial(text.FontAsset, FontMaterial.Normal);
        text.Text = step.text;
        text.UndoFontStyle("None", step.fontStyle);
        // The background is restored only when the text has one and the step stored one; otherwise
        // the current background stays.
        if (text.FontMotherBackgroundImage != null && step.chosenFontMotherBackgroundImage != null)
        {
            text.UndoFontMotherBackground(step.chosenFontMotherBackgroundImage);
        }
        text.SortingOrder = step.sortingOrder;
        text.StartCoroutine(text.OnUndoTextAdjustment());
    }
    #endregion

    #region drawing modes
    /// <summary>A page with lines can be flood filled and starts with the fill tool; others with the pencil.</summary>
    public void SetFloodfillEnabled(bool enabled)
    {
        // Disabling the button only stops the user from choosing fill later; the mode is set on
        // the next line.
        fillButton.interactable = enabled;
        setDrawingMode(enabled ? DrawingModes.fill : DrawingModes.line);
    }

    public void ChangeDrawingModeToFill()
    {
        setDrawingMode(DrawingModes.fill);
    }

    public void ChangeDrawingModeToLine()
    {
        setDrawingMode(DrawingModes.line);
    }

    public void ChangeDrawingModeToEraser()
    {
        setDrawingMode(DrawingModes.eraser);
        Singleton<Tracking>.Instance.logRemovePencilAction("Eraser was chosen");
    }

    /// <summary>pActivateButton also turns the stamp tool's button on.</summary>
    public void ChangeDrawingModeToStamp(bool pActivateButton)
    {
        // Choosing the active tool again returns at once, so the scroll example is not replayed
        // and no edit mode is closed.
        if (activeDrawingMode == DrawingModes.stamp)
        {
            return;
        }
        setDrawingMode(DrawingModes.stamp);
        if (pActivateButton)
        {
            WindowManager.instance.ActivateDrawingToolButton("Stamp", false);
        }
        WindowManager.instance.StartCoroutine(WindowManager.instance.ShowStampScrollExample());
    }

    public void ChangeDrawingModeToText()
    {
        if (activeDrawingMode == DrawingModes.text)
        {
            return;
        }
        setDrawingMode(DrawingModes.text);
        WindowManager.instance.ActivateDrawingToolButton("Text", false);
        WindowManager.instance.StartCoroutine(WindowManager.instance.ShowTextScrollExample());
    }

    /// <summary>The creator's pencil, or the plain pencil again.</summary>
    public void ChangeDrawingModeToMandalaCreator(bool enabled)
    {
        setDrawingMode(enabled ? DrawingModes.mandala : DrawingModes.line);
    }

    private void setDrawingMode(DrawingModes mode)
    {
        // The edit modes are closed except for the mode being entered.
        if (mode != DrawingModes.stamp)
        {
            Singleton<StampManager>.Instance.DeactivateStampEditMode(false);
        }
        if (mode != DrawingModes.text)
        {
            Singleton<TextManager>.Instance.DeactivateTextEditMode(false);
        }
        // The old drawer is cancelled while activeDrawingMode still names it, and the new drawer
        // is activated only after the mode and flags change.
        activeDrawer.CancelCurrentDrawingAction();
        activeDrawingMode = mode;
        // Both flags are false for every mode other than eraser and mandala, so switching away
        // from those modes turns them off.
        lineDrawer.IsEraser = mode == DrawingModes.eraser;
        lineDrawer.IsMandalaPencil = mode == DrawingModes.mandala;
        activeDrawer.ActivateDrawer();
        switch (mode)
        {
            case DrawingModes.eraser:
                showSelectBar.DoShowBar("erasebar");
                break;
            case DrawingModes.stamp:
                showSelectBar.DoShowBar("stampbar");
                break;
            case DrawingModes.text:
                showSelectBar.DoShowBar("fontbar");
                break;
            case DrawingModes.mandala:
                // the creator's pencil draws in black: no bar to choose a colour
                showSelectBar.DoShowBar("none");
                break;
            default:
                showSelectBar.DoShowBar("colorbar");
                break;
        }
    }
    #endregion

    #region input
    void Update()
    {
        // Input is taken only on the canvas and mandala creator pages, with drawing enabled and no
        // popup open; otherwise pressed is cleared so a later release does nothing.
        string page = WindowManager.instance.ActivePage;
        if (!DrawingEnabled || PopupScreen.CurrentlyOpenPopup != PopupType.none || (page != "canvas" && page != "mandalacreator"))
        {
            pressed = false;
            return;
        }

        // Two or more touches always zoom, whatever the tool; only the first two touches are used.
        if (Input.touchCount >= 2)
        {
            handleZoom(Input.GetTouch(0).position, Input.GetTouch(1).position);
            return;
        }
        if (zooming)
        {
            // After a zoom the fingers are ignored until all of them are lifted.
            if (Input.touchCount == 0 || Input.GetMouseButtonUp(0))
            {
                zooming = false;
                Singleton<ZoomContainer>.Instance.Zooming = false;
            }
            return;
        }

        // A single finger is read through the mouse API, onto which Unity maps the first touch by
        // default.
        Vector3 position = Input.mousePosition;
        if (Input.GetMouseButtonDown(0))
        {
            press(position);
        }
        else if (pressed && Input.GetMouseButton(0))
        {
            drag(position);
        }
        // This is not part of the else chain, so a press and release in the same frame are both
        // handled, in that order.
        if (pressed && Input.GetMouseButtonUp(0))
        {
            release(position);
        }
    }

    private void handleZoom(Vector3 finger1, Vector3 finger2)
    {
        // On the first frame of a zoom, a stroke begun by the first finger is dropped and the
        // zoom's start values are taken; on later frames the page is zoomed.
        if (!zooming)
        {
            zooming = true;
            if (pressed)
            {
                activeDrawer.CancelCurrentDrawingAction();
                pressed = false;
            }
            Singleton<ZoomContainer>.Instance.SetStartMultitouchValues(finger1, finger2);
            Singleton<ZoomContainer>.Instance.Zooming = true;
        }
        else
        {
            Singleton<ZoomContainer>.Instance.Zoom(finger1, finger2);
        }
    }

    /// <summary>
    /// True when any raycaster of the current EventSystem hits anything at the position, not only
    /// interactive controls.
    /// </summary>
    private static bool isOverUI(Vector3 position)
    {
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = position }, results);
        return results.Count > 0;
    }

    private void press(Vector3 position)
    {
        pressed = true;
        pressPosition = position;
        panning = false;
        draggingObject = false;
        stampFromBar = false;
        textCreated = false;
        pressOnUI = isOverUI(position);

        switch (activeDrawingMode)
        {
            case DrawingModes.fill:
                // Records the start so that a one-finger drag can pan the page instead of filling.
                Singleton<ZoomContainer>.Instance.SetStartDraggingPosition(position);
                break;
            case DrawingModes.stamp:
                // Priority: a drag out of the bar, then an existing stamp under the finger, then a
                // tap off the UI, which closes the stamp edit mode.
                if (StampMotherTouched)
                {
                    stampFromBar = true;
                }
                else if (Singleton<StampManager>.Instance.IsStampUnderRaycast())
                {
                    draggingObject = true;
                }
                else if (!pressOnUI)
                {
                    Singleton<StampManager>.Instance.DeactivateEditModeIfClickedOnNonUIObject();
                }
                break;
            case DrawingModes.text:
                if (Singleton<TextManager>.Instance.IsTextUnderRaycast())
                {
                    draggingObject = true;
                }
                else if (!pressOnUI)
                {
                    if (Singleton<TextManager>.Instance.IsTextInEditMode)
                    {
                        Singleton<TextManager>.Instance.DeactivateEditModeIfClickedOnNonUIObject();
                    }
                    else
                    {
                        textDrawer.DrawBegin(position, ++sortingOrder);
                        // As the stamp bar does for a new stamp: the snapshot that later changes
                        // of this edit session are compared with.
                        TextObject newText = Singleton<TextManager>.Instance.TextInEditMode;
                        newText.StartCoroutine(newText.CreateUndoStackObject());
                        textCreated = true;
                    }
                }
                break;
            default:
                if (!pressOnUI)
                {
                    lineDrawer.DrawBegin(position, ++sortingOrder);
                }
                break;
        }
    }

    private void drag(Vector3 position)
    {
        switch (activeDrawingMode)
        {
            case DrawingModes.fill:
                // Example: a press at (100, 100) moved to (120, 120) is about 28.3 pixels away and
                // is still a tap; at (125, 125), about 35.4 pixels away, it becomes a pan and
                // stays one until release.
                if (!pressOnUI && !panning && (position - pressPosition).magnitude > tapDistance)
                {
                    panning = true;
                }
                if (panning)
                {
                    Singleton<ZoomContainer>.Instance.HandleSingleFingerDragging(position);
                }
                break;
            case DrawingModes.stamp:
                // A stamp dragged out of the bar is made under the finger and then follows it.
                if (stampFromBar && !Singleton<StampManager>.Instance.IsStampInEditMode && (position - pressPosition).magnitude > tapDistance)
                {
                    stampDrawer.DrawBegin(position, ++sortingOrder);
                }
                else if ((stampFromBar || draggingObject) && Singleton<StampManager>.Instance.IsStampDragable)
                {
                    Singleton<StampManager>.Instance.SetPosition(position);
                }
                break;
            case DrawingModes.text:
                if (draggingObject && Singleton<TextManager>.Instance.IsTextDragable)
                {
                    Singleton<TextManager>.Instance.SetPosition(position);
                }
                break;
            default:
                if (!pressOnUI)
                {
                    lineDrawer.DrawMove(position);
                }
                break;
        }
    }

    private void release(Vector3 position)
    {
        // Cleared first, so that a later mouse-up without a new press does nothing.
        pressed = false;
        switch (activeDrawingMode)
        {
            case DrawingModes.fill:
                // The fill happens on release, and only for a tap: a press over UI, or one that
                // became a pan, fills nothing.
                if (!pressOnUI && !panning)
                {
                    fillDrawer.DrawBegin(position, ++sortingOrder);
                }
                break;
            case DrawingModes.text:
                if (textCreated)
                {
                    // The keyboard opens only on the release of the press that created the text.
                    Singleton<TextManager>.Instance.OpenKeyBoardAfterInstantiated();
                }
                break;
            case DrawingModes.stamp:
                break;
            default:
                if (!pressOnUI)
                {
                    lineDrawer.DrawEnd();
                }
                break;
        }
    }
    #endregion
}
