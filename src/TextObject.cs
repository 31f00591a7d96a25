/*
 * Controls one movable text item on the canvas: its TextMeshPro field, the container RectTransform
 * that holds it, a toolset frame with rotate/resize handles, and a floating button bar. Start
 * launches InitializeTextObject. It converts the size bounds from screen fractions to pixels,
 * applies either values from SetLoadedValues or from SetDefaultValues, and shrink-wraps the
 * container to the rendered text. Each frame, Update drives rotation and resizing from the pointer
 * and may flip the button bar to the other side of the text when it leaves the screen area.
 * Typing, font, style and undo changes are handled by coroutines that wait a frame so
 * TextMeshPro's rendered size reflects the change. They then sync the container, raycast catcher
 * and toolset sizes and refresh temporarySize and the adaptive min/max bounds. Undo snapshots are
 * taken two frames after a gesture begins and are pushed only when a compared value has changed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;
using DG.Tweening;

public class TextObject : MonoBehaviour 
{
    #region Getters And Setters

    public Image FontMotherBackgroundImage { set { fontMotherBackgroundImage = value; } get { return fontMotherBackgroundImage; } }
    /// <summary>
    /// Position values are the container's world position, size values are its sizeDelta, and the
    /// rotation is the Z Euler angle in degrees.
    /// </summary>
    public float ContainerRectPositionX { get { return textContainerRect.position.x; } }
    public float ContainerRectPositionY { get { return textContainerRect.position.y; } }
    public float ContainerRectRotationZ { get { return textContainerRect.eulerAngles.z; } }
    public float ContainerRectSizeDeltaX { get { return textContainerRect.sizeDelta.x; } }
    public float ContainerRectSizeDeltaY { get { return textContainerRect.sizeDelta.y; } }
    public Color TextColor { get { return textField.color; } }
    public string Font { get { return textField.font.name; } }
    public string FontStyle { get { return textField.fontStyle.ToString(); } }
    public FontSelectionMode FontMode { set { fontMode = value; } get { return fontMode; } }
    /// <summary>
    /// The setter only picks one of the two modes and, unlike SetFontMode, does not record the mode
    /// in TextManager.LastTextFontMode.
    /// </summary>
    public bool IsNonLatin
    {
        set { if (value) fontMode = FontSelectionMode.NonLatin; else fontMode = FontSelectionMode.Latin; }
        get { return fontMode == FontSelectionMode.NonLatin; }
    }
    public Image BoldButtonImage { set { boldButtonImage = value; } get { return boldButtonImage; } }
    public Image ItalicButtonImage { set { italicButtonImage = value; } get { return italicButtonImage; } }
    public Image UnderlineButtonImage { set { underlineButtonImage = value; } get { return underlineButtonImage; } }
    /// <summary>
    /// Backed by the container's sibling index, so a higher value places the text later in its
    /// parent's child list.
    /// </summary>
    public int SortingOrder
    {
        set { textContainer.transform.SetSiblingIndex(value); }
        get { return textContainer.transform.GetSiblingIndex(); }
    }

    /// <summary>
    /// The setter stores the GameObject of the given RectTransform, and the getter calls
    /// GetComponent on every access, including the per-frame paths in Update.
    /// </summary>
    private RectTransform textContainerRect { set { textContainer = value.gameObject; } get { return textContainer.GetComponent<RectTransform>(); } }
    public RectTransform ToolsetRect { set { toolsetRect = value; } get { return toolsetRect; } }
    public RectTransform TextContainerRect { set { textContainerRect = value; } get { return textContainerRect; } }
    public TextMeshProUGUI TextField { get { return textField; } set { textField = value; } }
    public TMP_FontAsset FontAsset 
    { 
      get { return textField.font; }
      set { textField.font = value; }
    }
    public string Text { set { textField.text = value; } get { return textField.text; } }
    public string ParsedText { get { return textField.GetParsedText(); } }
    public bool IsDragable { get; set; }
    public bool UsingRotateResizeTool { get { return usingRotateResizeTool; } set { usingRotateResizeTool = value; } }
    /// <summary>
    /// Both values are read live from the ZoomContainer singleton; only the x component of its
    /// local scale is used as the zoom factor.
    /// </summary>
    private Vector2 zoomPosition { get { return ZoomContainer.Instance.transform.position; } }
    private float zoomScale { get { return ZoomContainer.Instance.transform.localScale.x; } }
    /// <summary>
    /// Exact vector comparison between the current pointer offset and the offset recorded at the
    /// last resize step.
    /// </summary>
    private bool mouseMovedWhileUsingRotateResizeTool { get { return resizeDifference != clickDifference; } }
    /// <summary>
    /// The pointer's distance from the container centre must lie between half the min-size diagonal
    /// and half of the max-size diagonal plus twice the scaled toolset offset, both times the zoom.
    /// Example: minSize (100, 50) at zoom 1 gives a lower bound of about 55.9.
    /// </summary>
    private bool mouseWithinResizeBoundaries
    {
      get { return resizeDifference.magnitude >= minSize.magnitude * zoomScale / 2f &&
      resizeDifference.magnitude <= (maxSize.magnitude + ToolSetOffset.magnitude * 2f * ToolsetScaleDownValue) * zoomScale / 2f; }
    }
    public bool DoneInitializing { get { return doneInitializing; } }
    private bool autoSizeText { get { return textField.enableAutoSizing; } set { textField.enableAutoSizing = value; } }
    public Vector2 RenderedValues { get { return textField.GetRenderedValues(); } }
    /// <summary>
    /// Ten percent of the screen in each axis, e.g. (108, 192) on a 1080x1920 screen; it pads the
    /// toolset frame around the text.
    /// </summary>
    public Vector2 ToolSetOffset
    {
      get { return new Vector2(0.10f * Screen.width, 0.10f * Screen.height); }
    }
    public bool LoadedFromSave { get; set; }

    #endregion

    /// <summary>
    /// Divides the toolset's size and multiplies its local scale; the default 1 leaves the toolset
    /// unscaled apart from the zoom correction.
    /// </summary>
    [HideInInspector] public float ToolsetScaleDownValue = 1f;
    private Image fontMotherBackgroundImage;                   

    /// <summary>
    /// Filled by SetLoadedValues and consumed once by InitializeTextObject; loadedFont is also set
    /// by SetDefaultValues for new text.
    /// </summary>
    private Vector2 loadedSizeDelta = Vector2.zero;
    private string loadedColor = string.Empty;
    private string loadedFont = string.Empty;
    private string loadedFontStyle = string.Empty;
    private string loadedText = string.Empty;

    /// <summary>
    /// Snapshot built by CreateUndoStackObject or CreateUndoStackObjectAndSetAsLastSibling and
    /// compared against the live state in KeepUndoStackObject.
    /// </summary>
    private TextUndoStackObject temporaryUndoStackObject;

    #region Border Variables

    public RectTransform[] ToolsetHandles;
    public RectTransform ButtonsParent;
    /// <summary>
    /// CheckIfButtonBarIsOverBorder treats indices 0 and 1 as the top pair and every later index as
    /// the bottom group.
    /// </summary>
    public Transform[] buttonBarBorderDetectors;

    private FontSelectionMode fontMode;
    /// <summary>
    /// Latin font to restore when typed text switches back from the non-Latin font.
    /// </summary>
    private string previousLatinFontName;

    /// <summary>
    /// Points on the container whose world positions are tested against coloringPageBorder before
    /// each move.
    /// </summary>
    [SerializeField] private Transform[] textBorderDetectors;
    /// <summary>
    /// Holds (minX, minY, maxX, maxY); this initial value is replaced by UpdateColoringPageBorder,
    /// which runs through OnZoomContainerChanged during initialization and on every zoom change.
    /// </summary>
    private Vector4 coloringPageBorder = new Vector4(1f, Screen.height * 0.33f, Screen.width, Screen.height);

    /// <summary>
    /// 180 divided by pi, used to turn Atan2 results into degrees.
    /// </summary>
    private float RadiansToDegrees = 57.295776f;
    /// <summary>
    /// clickDifference is the pointer offset from the container at the previous resize step, seeded
    /// from the grabbed handle. resizeDifference is the current offset, and the ratio of their
    /// lengths drives OnResize.
    /// </summary>
    private Vector2 clickDifference = Vector2.zero;
    private Vector2 resizeDifference = Vector2.zero;
    private Vector2 rotationVector = Vector2.zero;

    #endregion

    #region Font Variables

    [Header("Font-style button images")]
    [SerializeField] private Image boldButtonImage;
    [SerializeField] private Image italicButtonImage;
    [SerializeField] private Image underlineButtonImage;

    #endregion

    #region Object Variables

    [SerializeField] private GameObject toolset;
    [SerializeField] private RectTransform toolsetRect;
    [SerializeField] private GameObject textContainer;
    [SerializeField] private TextMeshProUGUI textField;
    [SerializeField] private RectTransform raycastCatcher;

    #endregion

    #region Resizing

    /// <summary>
    /// Angle of the grabbed handle around the container centre; it is subtracted from the pointer
    /// angle so the container does not snap when grabbed.
    /// </summary>
    private float rotateResizeToolAngle;
    private bool usingRotateResizeTool;
    /// <summary>
    /// Working container size in pixels; it is re-applied on zoom changes and checked by
    /// CheckAndSetResizeBoundaries.
    /// </summary>
    private Vector2 temporarySize = Vector2.zero;
    /// <summary>
    /// Serialized as screen fractions. InitializeTextObject multiplies x by Screen.width and y by
    /// Screen.height, after which both hold pixels and may be narrowed by
    /// CheckAndSetResizeBoundaries.
    /// </summary>
    [Header("Text's size = Percentage of Screen.Height")]
    [SerializeField] private Vector2 minSize;
    [SerializeField] private Vector2 maxSize;
    /// <summary>
    /// Pixel bounds captured once after conversion; they are used to restore an axis when the size
    /// moves off a bound.
    /// </summary>
    private Vector2 originalMinSize;
    private Vector2 originalMaxSize;

    #endregion

    #region KeyboardOpening

    /// <summary>
    /// State for detecting a second tap within doubleClickLimitToOpenKeyboard seconds.
    /// </summary>
    private bool clickedOnceToOpenKeyboard;
    private float firstClickTimeToOpenKeyboard;

    #endregion
    #region DeselectAnimationVars

    [Header("Deselect animation parameters")]
    [SerializeField] private Vector2 punchAmount = new Vector2(0.1f, 0.1f);
    [SerializeField] private float punchDuration = 0.5f;
    [SerializeField] private int punchVibrato = 8;
    [SerializeField] private float punchElasticity = 0.5f;

    #endregion

    /// <summary>
    /// Set only at the end of InitializeTextObject; ToggleToolset ignores calls until then.
    /// </summary>
    private bool doneInitializing;

    /// <summary>
    /// 40% of the screen width by the full screen height, divided by the zoom and clamped for new
    /// text.
    /// </summary>
    private Vector2 initialSize;
    private float doubleClickLimitToOpenKeyboard = 0.3f;
    /// <summary>
    /// Offset from the pointer to the container at touch-down, added back while dragging so the
    /// text keeps its grab point.
    /// </summary>
    private Vector2 fingerAndTextContainerDifference = Vector2.zero;
    /// <summary>
    /// Updated on every SetTextContainerPosition call and compared in ShouldButtonBarAnimationStart
    /// to detect movement.
    /// </summary>
    private Vector3 previousContainerPosition = Vector3.zero;
    /// <summary>
    /// Realtime before which another button bar flip is blocked; it is set to now plus the tween
    /// duration.
    /// </summary>
    private float timeWhenButtonBarAnimationBecomesExecutable;

    #region Unity Functions

    private void Start()
    {
        StartCoroutine(InitializeTextObject());
    }

    /// <summary>
    /// Rotation and resizing run first, so the button bar check sees this frame's container
    /// position; 0.25 is the flip tween duration and cooldown.
    /// </summary>
    private void Update()
    {
        HandleRotatingAndResizing();
        ShouldButtonBarAnimationStart(0.25f);
    }

    #endregion

    /// <summary>
    /// When the working size reaches a bound on one axis, the other axis's bound on that side is
    /// pinned to the current size, and it returns to the original once the axis leaves the bound.
    /// Example: maxSize (800, 600) and temporarySize (800, 450) set maxSize.y to 450. Shrinking x
    /// to 700 restores 600.
    /// </summary>
    private void CheckAndSetResizeBoundaries()
    {
        if (temporarySize.x == maxSize.x) maxSize.y = temporarySize.y;
        if (temporarySize.x < maxSize.x) maxSize.y = originalMaxSize.y;
        if (temporarySize.y == maxSize.y) maxSize.x = temporarySize.x;
        if (temporarySize.y < maxSize.y) maxSize.x = originalMaxSize.x;
        if (temporarySize.x == minSize.x) minSize.y = temporarySize.y;
        if (temporarySize.x > minSize.x) minSize.y = originalMinSize.y;
        if (temporarySize.y == minSize.y) minSize.x = temporarySize.x;
        if (temporarySize.y > minSize.y) minSize.x = originalMinSize.x;
    }

    /// <summary>
    /// Uses unscaled realtime. Example: a first tap at 10.0 is recorded, and a tap at 10.2 opens
    /// the keyboard and clears the state. A tap at 10.5 instead resets and is recorded as a new
    /// first tap.
    /// </summary>
    public void OnDoubleClickHandleKeyboard()
    {
        bool openedKeyboard = false;

        if (clickedOnceToOpenKeyboard)
        {
            if (Time.realtimeSinceStartup - firstClickTimeToOpenKeyboard <= doubleClickLimitToOpenKeyboard)
            {
                TextManager.Instance.OpenKeyBoard();
                openedKeyboard = true;
            }
            else
            {
                clickedOnceToOpenKeyboard = false;
            }
        }

        if (!clickedOnceToOpenKeyboard)
        {
            firstClickTimeToOpenKeyboard = Time.realtimeSinceStartup;
            clickedOnceToOpenKeyboard = true;
        }

        if (openedKeyboard)
        {
            clickedOnceToOpenKeyboard = false;
        }
    }

    /// <summary>
    /// A rectangle centred on the zoom container, the screen width wide and 60% of the screen
    /// height tall, scaled by zoom. Example: 1080x1920 at zoom 2 centred at (540, 960) gives x from
    /// -540 to 1620 and y from -192 to 2112.
    /// </summary>
    private void UpdateColoringPageBorder()
    {
      coloringPageBorder.Set(
              zoomPosition.x - (Screen.width * zoomScale / 2f),
              zoomPosition.y - (Screen.height * 0.3f * zoomScale),
              zoomPosition.x + (Screen.width * zoomScale / 2f),
              zoomPosition.y + (Screen.height * 0.3f * zoomScale));
    }

    /// <summary>
    /// Subscribed to ZoomChanged in InitializeTextObject. The toolset is counter-scaled so its
    /// handles keep their on-screen size; ToolsetScaleDownValue 1 at zoom 2 gives local scale 0.5.
    /// </summary>
    public void OnZoomContainerChanged()
    {
        UpdateColoringPageBorder();
        textContainerRect.sizeDelta = temporarySize;
        float scale = ToolsetScaleDownValue / zoomScale;
        toolsetRect.localScale = new Vector3(scale, scale, 1f);
        SetToolsetSizeDeltaToTextContainerRectSizeDelta();
    }

    /// <summary>
    /// Scales the current size by the ratio of the new pointer distance to the previous one.
    /// Example: (400, 200) with distances 100 then 120 becomes (480, 240) before clamping. The
    /// frame wait lets the rendered values catch up before the raycast catcher is sized.
    /// </summary>
    public IEnumerator OnResize()
    {
        temporarySize = resizeDifference.magnitude * textContainerRect.sizeDelta / clickDifference.magnitude;
        temporarySize = new Vector2(Mathf.Clamp(temporarySize.x, minSize.x, maxSize.x), Mathf.Clamp(temporarySize.y, minSize.y, maxSize.y));
        CheckAndSetResizeBoundaries();
        textContainerRect.sizeDelta = temporarySize;

        SetToolsetSizeDeltaToTextContainerRectSizeDelta();
        yield return null;
        SetRaycastCatcherSizeDeltaToRenderedValues();
    }

    /// <summary>
    /// SetFontMode receives TextManager.IsFontSelectionAllowed() as its Latin flag. Entering
    /// non-Latin mode saves the current Latin font, hides its button highlight and loads
    /// TextManager.NonLatinFont. Leaving it restores the saved font and its highlight.
    /// </summary>
    public IEnumerator OnTypeText()
    {
        if (Text.Length != 0)
        {
            bool wasNonLatin = IsNonLatin;
            SetFontMode(TextManager.Instance.IsFontSelectionAllowed());
            if (!wasNonLatin && IsNonLatin)
            {
                previousLatinFontName = FontAsset.name;
                ToggleFontButtonBackground(false);
                yield return OnFontChangeTextAdjustment(TextManager.Instance.NonLatinFont.name);
                TextManager.Instance.ToggleFontPanelContent();
            }
            else if (wasNonLatin && !IsNonLatin)
            {
                yield return OnFontChangeTextAdjustment(previousLatinFontName);
                TextManager.Instance.ToggleFontPanelContent();
                SetNewFontButtonBackground(TextManager.Instance.GetFontTemplateBackground(previousLatinFontName));
            }
        }

        // One frame lets TextMeshPro re-layout before its rendered size is read.
        yield return null;

        // Too wide: the width is fixed at max and auto sizing shrinks the text. In range: the
        // container wraps the text. Too narrow: min width with the rendered height, or min height
        // when the rendered height is 0. A width exactly equal to a bound matches no branch and
        // keeps the container size.
        if (RenderedValues.x > maxSize.x)
        {
            textContainerRect.sizeDelta = new Vector2(maxSize.x, textContainerRect.sizeDelta.y);
            autoSizeText = true;
            yield return null;
            SetTextContainerRectSizeDeltaToRenderedValues();
        }
        else if (RenderedValues.x < maxSize.x && RenderedValues.x > minSize.x)
        {
            autoSizeText = false;
            SetTextContainerRectSizeDeltaToRenderedValues();
        }
        else if (RenderedValues.x < minSize.x)
        {
            autoSizeText = false;
            textContainerRect.sizeDelta = new Vector2(minSize.x, RenderedValues.y > 0 ? RenderedValues.y : minSize.y);
        }

        SetRaycastCatcherSizeDeltaToRenderedValues();
        SetToolsetSizeDeltaToTextContainerRectSizeDelta();
        temporarySize = textContainerRect.sizeDelta;
        CheckAndSetResizeBoundaries();
    }

    /// <summary>
    /// The size is captured before the frame in which the undo values take effect, then re-applied
    /// with auto sizing on so the restored text fits that box. The previous auto-size flag is read
    /// after the first frame.
    /// </summary>
    public IEnumerator OnUndoTextAdjustment()
    {
        Vector2 previousTextContainerRectSizeDeltaValue = textContainerRect.sizeDelta;
        yield return null;
        bool previousAutoSizeValue = autoSizeText;
        autoSizeText = true;
        textContainerRect.sizeDelta = previousTextContainerRectSizeDeltaValue;
        yield return null;
        SetRaycastCatcherSizeDeltaToRenderedValues();
        SetToolsetSizeDeltaToTextContainerRectSizeDelta();
        temporarySize = textContainerRect.sizeDelta;
        autoSizeText = previousAutoSizeValue;
    }

    /// <summary>
    /// Auto sizing is switched off first so the new font's natural size can be measured after a
    /// frame.
    /// </summary>
    public IEnumerator OnFontChangeTextAdjustment(string pFontAssetName)
    {
        autoSizeText = false;

        textField.font = TextManager.Instance.GetFont(pFontAssetName, IsNonLatin);
        textField.fontMaterial = TextManager.Instance.GetFontMaterial(textField.font, FontMaterial.Outline);

        yield return null;

        SetTextContainerRectSizeDeltaToRenderedValues();
        SetRaycastCatcherSizeDeltaToRenderedValues();

        // Each axis is checked separately. An overflowing axis, or a too-short height, is set to
        // its bound and auto sizing fits the text into it, while a too-narrow width is widened to
        // min.
        if (RenderedValues.x > maxSize.x)
        {
            autoSizeText = true;
            textContainerRect.sizeDelta = new Vector2(maxSize.x, textContainerRect.sizeDelta.y);
            yield return null;
            SetTextContainerRectSizeDeltaToRenderedValues();
            SetRaycastCatcherSizeDeltaToRenderedValues();
        }
        else if (RenderedValues.x < minSize.x)
        {
            textContainerRect.sizeDelta = new Vector2(minSize.x, textContainerRect.sizeDelta.y);
        }
        if (RenderedValues.y > maxSize.y)
        {
            autoSizeText = true;
            textContainerRect.sizeDelta = new Vector2(textContainerRect.sizeDelta.x, maxSize.y);
            yield return null;
            SetTextContainerRectSizeDeltaToRenderedValues();
            SetRaycastCatcherSizeDeltaToRenderedValues();
        }
        else if (RenderedValues.y < minSize.y)
        {
            autoSizeText = true;
            textContainerRect.sizeDelta = new Vector2(textContainerRect.sizeDelta.x, minSize.y);
            yield return null;
            SetTextContainerRectSizeDeltaToRenderedValues();
            SetRaycastCatcherSizeDeltaToRenderedValues();
        }

        // Final floor so neither axis ends below its min, before the toolset and bounds are
        // synced; auto sizing is left off afterwards.
        textContainerRect.sizeDelta = new Vector2(textContainerRect.sizeDelta.x < minSize.x ? minSize.x : textContainerRect.sizeDelta.x,
                                                  textContainerRect.sizeDelta.y < minSize.y ? minSize.y : textContainerRect.sizeDelta.y);
        SetToolsetSizeDeltaToTextContainerRectSizeDelta();
        temporarySize = textContainerRect.sizeDelta;
        CheckAndSetResizeBoundaries();
        autoSizeText = false;
    }

    /// <summary>
    /// Runs only while a handle is held and fewer than two touches are down, so pinch zoom does not
    /// rotate. Example: a handle at local (100, 100) is at 45 degrees, so a pointer straight above
    /// the centre (90 degrees) sets the rotation to 45. After each resize step clickDifference
    /// takes the current offset, so scaling is incremental per frame.
    /// </summary>
    private void HandleRotatingAndResizing()
    {
        if (usingRotateResizeTool && Input.touchCount < 2)
        {
            rotationVector = GetVectorFromTextToMouse();
            float textObjectRotationZAxis = Mathf.Atan2(rotationVector.y, rotationVector.x) * RadiansToDegrees - rotateResizeToolAngle;
            textContainerRect.eulerAngles = new Vector3(0f, 0f, textObjectRotationZAxis);
            resizeDifference = GetVectorFromTextToMouse();
            if (mouseMovedWhileUsingRotateResizeTool && mouseWithinResizeBoundaries)
            {
                StartCoroutine(OnResize());
                clickDifference = resizeDifference;
            }
        }
    }

    /// <summary>
    /// In stamp mode, a tap is forwarded to a stamp under the raycast if there is one; otherwise
    /// the drawing mode switches to text. The text is only edited when text mode is active
    /// afterwards.
    /// </summary>
    public void ActivateEditMode()
    {
        if (Input.touchCount > 1)   // No edit mode possible when zooming
        {
            return;
        }

        if (DrawerMain.Instance.ActiveDrawingMode == DrawingModes.stamp)
        {
            if (StampManager.Instance.IsStampUnderRaycast())
            {
                StampManager.Instance.StampUnderRaycast.ActivateEditMode();
            }
            else
            {
                DrawerMain.Instance.ChangeDrawingModeToText();
            }
        }

        if (DrawerMain.Instance.ActiveDrawingMode != DrawingModes.text)
            return;

        TextManager.Instance.ActivateTextEditMode(this, false);
        OnDoubleClickHandleKeyboard();
    }

    
    /// <summary>
    /// Does nothing when no font button background has been assigned.
    /// </summary>
    public void ToggleFontButtonBackground(bool pEnabled)
    {
        if (fontMotherBackgroundImage != null)
            fontMotherBackgroundImage.enabled = pEnabled;
    }

    /// <summary>
    /// The old highlight is always turned off; a null replacement leaves the reference unchanged
    /// and nothing highlighted.
    /// </summary>
    public void SetNewFontButtonBackground(Image pNewFontMotherBackgroundImage)
    {
        if (fontMotherBackgroundImage != null)
            fontMotherBackgroundImage.enabled = false;

        if (pNewFontMotherBackgroundImage != null)
        {
            fontMotherBackgroundImage = pNewFontMotherBackgroundImage;
            fontMotherBackgroundImage.enabled = true;
        }
    }

    #region OnClick Functions

    /// <summary>
    /// With multiple touches the stored offset is cleared and IsDragable is not set.
    /// </summary>
    public void OnClickTextObject()
    {
        if (Input.touchCount > 1)   // No dragging while zooming
        {
            fingerAndTextContainerDifference = Vector2.zero;
            return;
        }

        IsDragable = true;
        // The Vector3 difference is stored in a Vector2, so z is dropped.
        fingerAndTextContainerDifference = textContainerRect.position - Input.mousePosition;
    }

    public void OnReleaseTextObject()
    {
        IsDragable = false;
    }

    public void DeactivateEditMode()
    {
        TextManager.Instance.DeactivateTextEditMode(true);
        ShowSelectBar("fontbar");

        Tracking.Instance.logTextAction("Text was Deactivated by tapping Green button");
    }

    /// <summary>
    /// The undo entry is pushed before the container is deactivated rather than destroyed, and the
    /// entry keeps a reference to that container.
    /// </summary>
    public void DeleteActiveText()
    {
        TextManager.Instance.DeactivateTextEditMode(false);
        ShowSelectBar("fontbar");

        DrawerMain.Instance.addToUndoStack(new UndoStackObject(textContainer, UndoAction.RemoveText));
        textContainer.SetActive(false);
        Tracking.Instance.logTextAction("Text was Deleted");
    }

    private Vector2 GetVectorFromTextToMouse()
    {
        return Input.mousePosition - textContainerRect.position;
    }

    /// <summary>
    /// The punch is a negative fraction of the current scale, so the text briefly shrinks and
    /// springs back. Scale 1 with punchAmount 0.1 gives -0.1.
    /// </summary>
    public void DoDeselectAnimation()
    {
        Vector3 punch = new Vector3(textField.rectTransform.localScale.x * -punchAmount.x, textField.rectTransform.localScale.y * -punchAmount.y);
        textField.rectTransform.DOPunchScale(punch, punchDuration, punchVibrato, punchElasticity);
    }

    #endregion

    #region Text Setup Functions

    /// <summary>
    /// Order matters: the bounds are converted before temporarySize is clamped, and the font,
    /// color, style and text are set before the first measurement. Auto sizing stays on across two
    /// frames while the container is shrink-wrapped and synced to the zoom, and is then turned off.
    /// </summary>
    private IEnumerator InitializeTextObject()
    {
        ZoomContainer.Instance.OnZoomChanged += OnZoomContainerChanged;
        if (!LoadedFromSave)
            SetFontMode(!TextManager.Instance.IsLastTextNonLatin);
        previousLatinFontName = TextManager.Instance.LatinFonts[0].name;

        // Example: on 1080x1920, minSize (0.1, 0.05) becomes (108, 96) pixels.
        minSize = new Vector2(Screen.width * minSize.x, Screen.height * minSize.y);
        maxSize = new Vector2(Screen.width * maxSize.x, Screen.height * maxSize.y);
        initialSize = new Vector2(Screen.width * 0.4f, Screen.height * 1f);

        originalMinSize = minSize;
        originalMaxSize = maxSize;
        // A loaded size is used unclamped. New text at zoom 2 on 1080x1920 starts at (216, 960)
        // before clamping.
        temporarySize = LoadedFromSave ? loadedSizeDelta : (initialSize / zoomScale);
        if (!LoadedFromSave)
            temporarySize = new Vector2(Mathf.Clamp(temporarySize.x, minSize.x, maxSize.x), Mathf.Clamp(temporarySize.y, minSize.y, maxSize.y));

        // loadedFont comes from SetLoadedValues or SetDefaultValues.
        textField.font = TextManager.Instance.GetFont(loadedFont, IsNonLatin);

        if (LoadedFromSave)
        {
            FontMotherBackgroundImage = TextManager.Instance.GetFontTemplateBackground(textField.font.name);
        }
        else
        {
            textField.fontMaterial = TextManager.Instance.GetFontMaterial(textField.font, FontMaterial.Outline);
        }

        if (!LoadedFromSave)
        {
            textField.color = DrawerMain.Instance.CurColor;
        }
        else
        {
            // Expects four '/'-separated float components in r, g, b, a order.
            string[] color = loadedColor.Split('/');
            textField.color = new Color(float.Parse(color[0]), float.Parse(color[1]),
                                        float.Parse(color[2]), float.Parse(color[3]));
        }

        // Named styles and the numeric strings each map to the combination set below; any other
        // value falls back to Normal.
        switch (loadedFontStyle)
        {
            case "Normal":
                textField.fontStyle = FontStyles.Normal;
                break;
            case "Bold":
                textField.fontStyle = FontStyles.Bold;
                break;
            case "Italic":
                textField.fontStyle = FontStyles.Italic;
                break;
            case "Underline":
                textField.fontStyle = FontStyles.Underline;
                break;
            case "7":
                textField.fontStyle = FontStyles.Underline | FontStyles.Italic | FontStyles.Bold;
                break;
            case "3":
                textField.fontStyle = FontStyles.Italic | FontStyles.Bold;
                break;
            case "5":
                textField.fontStyle = FontStyles.Underline | FontStyles.Bold;
                break;
            case "6":
                textField.fontStyle = FontStyles.Underline | FontStyles.Italic;
                break;
            default:
                textField.fontStyle = FontStyles.Normal;
                break;
        }

        // Loaded text passes its applied style to TextManager as an int under the button name
        // "None".
        if(LoadedFromSave)
            TextManager.Instance.SetFontStyle("None", this, (int)textField.fontStyle);

        textField.text = LoadedFromSave ? loadedText : textField.text;

        autoSizeText = true;

        textContainerRect.sizeDelta = temporarySize;
        yield return null;

        SetTextContainerRectSizeDeltaToRenderedValues();
        SetRaycastCatcherSizeDeltaToRenderedValues();
        temporarySize = textContainerRect.sizeDelta;
        OnZoomContainerChanged();
        yield return null;
        autoSizeText = false;
        doneInitializing = true;

        if (!LoadedFromSave)
        {
            ToggleToolset(true);
            ToggleFontButtonBackground(true);
        }
    }

    #endregion

    #region RotateResize

    /// <summary>
    /// The handle's local position gives both the starting angle and the initial clickDifference,
    /// scaled to match the toolset. Auto sizing is on so the text fills the box while it is
    /// resized.
    /// </summary>
    public void OnClickTextRotateResizeHandle(Transform pTransform)
    {
        usingRotateResizeTool = true;
        autoSizeText = true;
        rotateResizeToolAngle = Mathf.Atan2(pTransform.localPosition.y, pTransform.localPosition.x) * RadiansToDegrees;
        clickDifference = pTransform.localPosition * ToolsetScaleDownValue;
        ShowExtendBar(false);

        Tracking.Instance.logTextAction("Text was rotated/resized");
    }

    public void OnReleaseTextRotateResizeHandle()
    {
        usingRotateResizeTool = false;
        autoSizeText = false;
    }

    #endregion

    #region FontStyles And Fonts

    public void OpenKeyboard()
    {
        TextManager.Instance.OpenKeyBoard();
    }

    /// <summary>
    /// Passes the previous style as an int, whereas the button path uses the default -1.
    /// </summary>
    public void UndoFontStyle(string pButtonName, int pPrevFontStyle)
    {
        StartCoroutine(SetFontStyleRoutine(pButtonName, pPrevFontStyle));
    }

    /// <summary>
    /// Disables the current highlight and swaps the reference back without enabling the previous
    /// image.
    /// </summary>
    public void UndoFontMotherBackground(Image pPreviousFontMotherBackgroundImage)
    {
        fontMotherBackgroundImage.enabled = false;
        fontMotherBackgroundImage = pPreviousFontMotherBackgroundImage;
    }

    #endregion

    #region SetPosition

    /// <summary>
    /// Each axis is accepted only if every border detector, shifted by the move, stays inside
    /// coloringPageBorder. Example: a detector at x=10 with min x 0 and a move of -20 lands at -10,
    /// so x is kept while y may still change. The resulting z is 0.
    /// </summary>
    public void SetTextContainerPosition(Vector3 pPosition, bool pUsingFinger)
    {
        if (Input.touchCount > 1)   // No position change while zooming
            return;

        previousContainerPosition = textContainerRect.position;
        if (pUsingFinger)
          pPosition += new Vector3(fingerAndTextContainerDifference.x, fingerAndTextContainerDifference.y, 0f);

        Vector3 differenceBetweenPositions = pPosition - previousContainerPosition;
        bool changeContainerX = true;
        bool changeContainerY = true;

        foreach (Transform textBorderDetector in textBorderDetectors)
        {
            if (textBorderDetector.position.x + differenceBetweenPositions.x < coloringPageBorder.x || 
                textBorderDetector.position.x + differenceBetweenPositions.x > coloringPageBorder.z) 
                changeContainerX = false;

            if (textBorderDetector.position.y + differenceBetweenPositions.y < coloringPageBorder.y || 
                textBorderDetector.position.y + differenceBetweenPositions.y > coloringPageBorder.w) 
                changeContainerY = false;
        }
        textContainerRect.position = new Vector3(changeContainerX ? pPosition.x : previousContainerPosition.x,
                                                 changeContainerY ? pPosition.y : previousContainerPosition.y);
    }

    public void SetTextContainerLocalPositionOnUndo(Vector3 pPreviousPosition)
    {
        textContainerRect.localPosition = pPreviousPosition;
    }

    #endregion

    #region ButtonBar

    /// <summary>
    /// Acts only while dragging or resizing, after the container has moved and the cooldown has
    /// passed. A flip is attempted only when the bar crosses a border and its mirrored position is
    /// not out on both sides.
    /// </summary>
    private void ShouldButtonBarAnimationStart(float duration)
    {
        if (usingRotateResizeTool || this.IsDragable) 
        {
            if (textContainerRect.position != previousContainerPosition && timeWhenButtonBarAnimationBecomesExecutable <= Time.realtimeSinceStartup)   // Checking if position changed on resize and drag
            {
                bool topCrossedBorder = false;
                bool bottomCrossedBorder = false;

                CheckIfButtonBarIsOverBorder(out topCrossedBorder, out bottomCrossedBorder);
                if (!topCrossedBorder && !bottomCrossedBorder)   // No reason to execute below if buttonBar is still within borders
                    return;

                if (IsOppositeButtonBarPositionInView() && ButtonBarAnimationStarted(duration, topCrossedBorder, bottomCrossedBorder))
                {
                    timeWhenButtonBarAnimationBecomesExecutable = Time.realtimeSinceStartup + duration;
                }
            }
        }
    }

    /// <summary>
    /// The bar is mirrored to the opposite side, tested against the borders, then mirrored back. It
    /// only reports true if the opposite side is not fully outside at both the top and the bottom.
    /// The bar is switched off and on around the test.
    /// </summary>
    private bool IsOppositeButtonBarPositionInView()
    {
        // The bar is mirrored by negating its anchored position and moving its anchor to the
        // matching edge; it is then tested, and the same steps restore it.
        ButtonsParent.anchoredPosition *= -1f;
        int anchor = ButtonsParent.anchoredPosition.y < 0 ? 0 : 1;
        ButtonsParent.anchorMin = new Vector2(0.5f, anchor);
        ButtonsParent.anchorMax = new Vector2(0.5f, anchor);
        ButtonsParent.gameObject.SetActive(false);
        bool topCrossedBorder = false;
        bool bottomCrossedBorder = false;

        CheckIfButtonBarIsOverBorder(out topCrossedBorder, out bottomCrossedBorder);
        ButtonsParent.anchoredPosition *= -1f;
        anchor = ButtonsParent.anchoredPosition.y < 0 ? 0 : 1;
        ButtonsParent.anchorMin = new Vector2(0.5f, anchor);
        ButtonsParent.anchorMax = new Vector2(0.5f, anchor);
        ButtonsParent.gameObject.SetActive(true);
        if (topCrossedBorder && bottomCrossedBorder)
            return false;
        else
            return true;
    }

    /// <summary>
    /// A detector counts as out when it is below 30% of the screen height or off screen. A side
    /// counts as crossed only when exactly two of its detectors are out, e.g. both top detectors.
    /// </summary>
    private void CheckIfButtonBarIsOverBorder(out bool pTopCrossedBorder, out bool pBottomCrossedBorder)
    {
        int top = 0;
        int bottom = 0;

        for (int i = 0; i < buttonBarBorderDetectors.Length; i++)
        {
            if (buttonBarBorderDetectors[i].position.y < Screen.height * 0.3f || 
                buttonBarBorderDetectors[i].position.y > Screen.height ||
                buttonBarBorderDetectors[i].position.x < 0 ||
                buttonBarBorderDetectors[i].position.x > Screen.width)
            {
                if (i < 2)
                    top++;
                else
                    bottom++;
            }
        }
        pTopCrossedBorder = top == 2;
        pBottomCrossedBorder = bottom == 2;
    }

    /// <summary>
    /// Top crossed targets anchor 0 and bottom crossed targets anchor 1. When both are crossed the
    /// bar flips from its current edge. An anchor that is not exactly 0 or 1, such as mid-tween,
    /// yields no target and false.
    /// </summary>
    private bool ButtonBarAnimationStarted(float duration, bool pTopCrossedBorder, bool pBottomCrossedBorder)
    {
        int targetAnchor = -1;
        if(pTopCrossedBorder && !pBottomCrossedBorder)
        {
            targetAnchor = 0;
        }
        else if(pBottomCrossedBorder && !pTopCrossedBorder)
        {
            targetAnchor = 1;
        }
        else if(pTopCrossedBorder && pBottomCrossedBorder)
        {
            if (ButtonsParent.anchorMin.y == 1f && ButtonsParent.anchorMax.y == 1f)
            {
                targetAnchor = 0;
            }
            else if(ButtonsParent.anchorMin.y == 0f && ButtonsParent.anchorMax.y == 0f)
            {
                targetAnchor = 1;
            }
        }
        if (targetAnchor >= 0)
        {
            // The position is mirrored at once while the anchors tween over duration.
            ButtonsParent.anchoredPosition *= -1f;
            ButtonsParent.DOAnchorMin(new Vector2(0.5f, targetAnchor), duration);
            ButtonsParent.DOAnchorMax(new Vector2(0.5f, targetAnchor), duration);
            return true;
        }
        return false;
    }

    #endregion

    #region Size Functions

    private void SetTextContainerRectSizeDeltaToRenderedValues()
    {
        textContainerRect.sizeDelta = RenderedValues;
    }

    private void SetRaycastCatcherSizeDeltaToRenderedValues()
    {
        raycastCatcher.sizeDelta = RenderedValues;
    }

    /// <summary>
    /// Because the toolset's local scale is ToolsetScaleDownValue / zoom, it appears as text size
    /// plus ToolSetOffset. Example: (400, 200) plus (108, 192) at zoom 2 gives sizeDelta (1016,
    /// 784), shown as 508x392.
    /// </summary>
    private void SetToolsetSizeDeltaToTextContainerRectSizeDelta()
    {
        toolsetRect.sizeDelta = (textContainerRect.sizeDelta / ToolsetScaleDownValue + ToolSetOffset / ToolsetScaleDownValue) * zoomScale;
    }

    #endregion

    /// <summary>
    /// Also records the mode in TextManager so the next new text starts in it.
    /// </summary>
    public void SetFontMode(bool pLatin)
    {
        fontMode = pLatin ? FontSelectionMode.Latin : FontSelectionMode.NonLatin;
        TextManager.Instance.LastTextFontMode = fontMode;
    }

    public void SetFontStyleFromButton(string pButtonName)
    {
        StartCoroutine(SetFontStyleRoutine(pButtonName));
    }

    /// <summary>
    /// After TextManager applies the style and a frame passes, the text is refitted. Too wide fills
    /// the full max box with auto sizing, too narrow uses min width with the auto-sized rendered
    /// height, and in range takes the rendered width and keeps the height.
    /// </summary>
    private IEnumerator SetFontStyleRoutine(string pButtonName, int pPrevFontStyle = -1)
    {
        autoSizeText = false;
        TextManager.Instance.SetFontStyle(pButtonName, this, pPrevFontStyle);
        yield return null;
        if (RenderedValues.x > maxSize.x)
        {
            textContainerRect.sizeDelta = new Vector2(maxSize.x, maxSize.y);
            autoSizeText = true;
            yield return null;
            SetTextContainerRectSizeDeltaToRenderedValues();
        }
        else if (RenderedValues.x < minSize.x)
        {
            textContainerRect.sizeDelta = new Vector2(minSize.x, textContainerRect.sizeDelta.y);
            autoSizeText = true;
            yield return null;
            textContainerRect.sizeDelta = new Vector2(minSize.x, RenderedValues.y);
        }
        else if (RenderedValues.x < maxSize.x && RenderedValues.x > minSize.x)
        {
            autoSizeText = false;
            yield return null;
            textContainerRect.sizeDelta = new Vector2(RenderedValues.x, textContainerRect.sizeDelta.y);
        }

        SetRaycastCatcherSizeDeltaToRenderedValues();
        SetToolsetSizeDeltaToTextContainerRectSizeDelta();
        temporarySize = textContainerRect.sizeDelta;
        CheckAndSetResizeBoundaries();
    }

    /// <summary>
    /// The position is captured immediately, while the other values are read two frames later when
    /// the gesture's first changes have applied.
    /// </summary>
    public IEnumerator CreateUndoStackObject()
    {
        Vector3 originalPosition = textContainerRect.localPosition;
        yield return null;
        yield return null;
        temporaryUndoStackObject = new TextUndoStackObject(originalPosition, textContainerRect.localScale, textContainerRect.sizeDelta, textContainerRect.eulerAngles.z,
                                                            textField.color, textField.font.name, (int)textField.fontStyle, textField.GetParsedText(), 
                                                            IsNonLatin, FontMotherBackgroundImage, SortingOrder);
    }

    /// <summary>
    /// CreateUndoStackObject must have finished first. A ChangeText entry is pushed only when at
    /// least one compared value differs from the snapshot.
    /// </summary>
    public void KeepUndoStackObject()
    {
        if (temporaryUndoStackObject.position.x != textContainerRect.localPosition.x || temporaryUndoStackObject.position.y != textContainerRect.localPosition.y ||
            temporaryUndoStackObject.containerScale != textContainerRect.localScale || temporaryUndoStackObject.containerSize != textContainerRect.sizeDelta ||
            temporaryUndoStackObject.prevRotationZ != textContainerRect.eulerAngles.z || temporaryUndoStackObject.prevColor != textField.color ||
            temporaryUndoStackObject.font != textField.font.name || temporaryUndoStackObject.fontStyle != (int)textField.fontStyle ||
            temporaryUndoStackObject.text != textField.GetParsedText() || temporaryUndoStackObject.isNonLatin != (IsNonLatin ? 1 : 0) || 
            temporaryUndoStackObject.sortingOrder != SortingOrder)
        {
            DrawerMain.Instance.addToUndoStack(new UndoStackObject(textContainer, UndoAction.ChangeText, temporaryUndoStackObject));
        }

    }

    /// <summary>
    /// When instantiating no snapshot is taken; the container is moved to the last sibling after
    /// two frames either way.
    /// </summary>
    public IEnumerator CreateUndoStackObjectAndSetAsLastSibling(bool pInstantiating)
    {
        Vector3 originalPosition = textContainerRect.localPosition;
        yield return null;
        yield return null;
        if (!pInstantiating)
        {
            temporaryUndoStackObject = new TextUndoStackObject(originalPosition, textContainerRect.localScale, textContainerRect.sizeDelta, textContainerRect.eulerAngles.z,
                                                            textField.color, textField.font.name, (int)textField.fontStyle, textField.GetParsedText(), 
                                                            IsNonLatin, FontMotherBackgroundImage, SortingOrder);
        }
        textContainer.transform.SetAsLastSibling();
    }

    public IEnumerator SetAsLastSibling()
    {
        yield return null;
        yield return null;
        textContainer.transform.SetAsLastSibling();
    }

    public void OnClickColorButtonInButtonsBar()
    {
        TextManager.Instance.ShowSelectBar("colorbar");
        // The rainbow tool is switched off and the color bar rebuilt only outside the simple
        // theme.
        if (!SettingsTheme.IsSimpleTheme) {
            MainColorBarController.Instance.ActivateRainbowTool(false);
            MainColorBarController.Instance.RebuildColorBar();
        }
        Tracking.Instance.logTextAction("Text - color button in buttons-bar was touched");
    }

    public void OnClickFontButtonInButtonsBar()
    {
        TextManager.Instance.ShowSelectBar("fontbar");
        TextManager.Instance.ShowExtendBar(false);
        Tracking.Instance.logTextAction("Text - font button in buttons-bar was touched");
    }

    public void ShowSelectBar(string pBar)
    {
        TextManager.Instance.ShowSelectBar(pBar);
    }

    public void ShowExtendBar(bool pShown)
    {
        TextManager.Instance.ShowExtendBar(pShown);
    }

    #region TextOutlines

    public void SetFontOutlineWidth(float pWidth)
    {
        textField.outlineWidth = pWidth;
    }

    #endregion

    #region Toolset Toggle

    /// <summary>
    /// Ignored until initialization has finished, so early calls are dropped.
    /// </summary>
    public void ToggleToolset(bool pActive)
    {
        if (doneInitializing)
        {
            toolset.SetActive(pActive);
        }
    }

    #endregion

    #region Save And Load

    /// <summary>
    /// Must run before InitializeTextObject, which reads LoadedFromSave and the loaded fields; z is
    /// set to -2. this.IsNonLatin is needed because the parameter shadows the property.
    /// </summary>
    public void SetLoadedValues(float xPosition, float yPosition, float Width, float Height, float zAxisRotation, 
                                    string Color, string FontName, string FontStyle, string Text, bool IsNonLatin)
    {
        textContainerRect.localScale = Vector3.one;
        textContainerRect.position = new Vector3(xPosition, yPosition, -2f);
        textContainerRect.eulerAngles = new Vector3(0f, 0f, zAxisRotation);
        loadedSizeDelta = new Vector2(Width, Height);
        loadedColor = Color;
        loadedFont = FontName;
        loadedFontStyle = FontStyle;
        loadedText = Text;
        LoadedFromSave = true;
        this.IsNonLatin = IsNonLatin;
    }

    #endregion

    /// <summary>
    /// Prepares new text: the font name travels to InitializeTextObject through loadedFont, and a
    /// null background keeps the current one.
    /// </summary>
    public void SetDefaultValues(Vector3 pPosition, Color pColor, string pFontName, Image pFontMotherBackground, bool pIsDragable)
    {
        textField.color = pColor;
        loadedFont = pFontName;
        LoadedFromSave = false;
        IsDragable = pIsDragable;
        if (pFontMotherBackground != null)
            FontMotherBackgroundImage = pFontMotherBackground;

        textContainerRect.localScale = Vector3.one;
        textContainerRect.position = pPosition;
    }
}
