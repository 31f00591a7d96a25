using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using System.Linq;

/// <summary>
/// Selects which font panel is shown: the Latin fonts or the single non-Latin font.
/// </summary>
public enum FontSelectionMode {
    Latin,
    NonLatin
}

/// <summary>
/// Handles creating new text objects, initializing the panel to define the specific text font, setting the textObject which is currently in edit-mode, deactivating edit-mode and handling input of NativeKeyboard.
/// </summary>
public class TextManager : Singleton<TextManager> {

    [SerializeField]
    private Toggle stampButton;

    [SerializeField]
    private ShowSelectBar showSelectBar;

    [SerializeField]
    private Tracking tracking;

    [SerializeField]
    private ShowExtendBar showExtendBar;

    /// <summary>
    /// Prefab for new text object.
    /// </summary>
    [SerializeField]
    private GameObject textContainerPrefab;

    /// <summary>
    /// Content view for textObjects (textContainer).
    /// </summary>
    [SerializeField]
    private RectTransform textContainerParent;

    /// <summary>
    /// Template for to set for Font-Selection Panels (not the font-themselves, but the frames in which they are shown).
    /// </summary>
    [SerializeField]
    private GameObject fontMotherTemplate;

    /// <summary>
    /// Panel containing information about fonts the user can select. This panel will be slided up/down on toggle in toolset.
    /// </summary>
    [SerializeField]
    private RectTransform fontPanel;

    /// <summary>
    /// Horizontal Content View of the fontPanel, containing the Latin sub-panels. These sub-panels contain the graphic font-template and the corresponding graphic representation of the font itself.
    /// </summary>
    [SerializeField]
    private RectTransform fontPanelContentLatin;

    /// <summary>
    /// Horizontal Content View of the fontPanel, containing the Non-Latin sub-panels. These sub-panels contain the graphic font-template and the corresponding graphic representation of the font itself.
    /// </summary>
    [SerializeField]
    private RectTransform fontPanelContentNonLatin;

    /// <summary>
    /// Different fonts, the user can select for a new text object. Latin alphabet.
    /// </summary>
    [SerializeField]
    private TMP_FontAsset[] latinFonts;

    /// <summary>
    /// Different fonts, the user can select for a new text object. Non Latin alphabets (Cyrillic, Greek, Thai, simplified Chinese).
    /// </summary>
    [SerializeField] 
    private TMP_FontAsset nonLatinFont;

    /// <summary>
    /// Caches the rotation-modifications for the font-styles. This is neccessary, because neither TMPro.fontStyles has all means to capture all combinations of styles. Neither TextMeshProUGUI.style enum has this method.
    /// </summary>
    private Dictionary<string, Dictionary<int, int>> fontStyleCache = new Dictionary<string, Dictionary<int, int>>();

    /// <summary>
    /// This holds every available character of the Latin alphabet.
    /// </summary>
    private List<char> specialCharacters = new List<char> {
        ' ',
        '!',
        '¡',
        '"',
        '#',
        '$',
        '€',
        '%',
        '&',
        '(',
        ')',
        '*',
        '+',
        ',',
        '-',
        '.',
        '/',
        ':',
        ';',
        '<',
        '=',
        '≠',
        '>',
        '?',
        '¿',
        '@',
        '[',
        '\\',
        ']',
        '^',
        '_',
        '{',
        '|',
        '}',
        '~',
        '`',
        '\'',
        '—',
        'ˇ',
        '´',
        '°',
        '¨',
        '˝',
        '¸',
        '˙',
        'ˉ',
        '0',
        '1',
        '2',
        '3',
        '4',
        '5',
        '6',
        '7',
        '8',
        '9'
    };

    /// <summary>
    /// The last fontMode (Latin or Non-Latin) of a textObject in edit-mode. This is used, when generating a new textObject, so the program knows which font-selectionPanel to show.
    /// </summary>
    private FontSelectionMode lastTextFontMode;

    // The state of the buttons, which modify the rotation of the text.
    [Header("Font-style sprites")]
    [SerializeField]
    private Sprite boldButtonInactiveSprite;

    [SerializeField]
    private Sprite boldButtonActiveSprite;

    [SerializeField]
    private Sprite italicButtonInactiveSprite;

    [SerializeField]
    private Sprite italicButtonActiveSprite;

    [SerializeField]
    private Sprite underlineButtonInactiveSprite;

    [SerializeField]
    private Sprite underlineButtonActiveSprite;
    /// <summary>
    /// Open on-screen keyboard; null when no keyboard session is active. It is polled in Update.
    /// </summary>
    private TouchScreenKeyboard inputKeyboard;

    [SerializeField]
    private Material[] latinDefaultMaterials; // 0=Arial SDF, 1=arial+noto SDF, 2=Capture Youngjae SDF, 3=Pacifico SDF, 4=Shadows into Light SDF

    [SerializeField]
    private Material[] latinOutlineMaterials; // 0=Arial SDF, 1=arial+noto SDF, 2=Capture Youngjae SDF, 3=Pacifico SDF, 4=Shadows into Light SDF
    /// <summary>
    /// Maps each font asset to its Normal and Outline materials; filled in
    /// InitializeFontMaterialPresets.
    /// </summary>
    private Dictionary<TMP_FontAsset, Dictionary<FontMaterial, Material>> fontMaterials = new Dictionary<TMP_FontAsset, Dictionary<FontMaterial, Material>>();

    [SerializeField]
    private Material nonLatinDefaultMaterial;

    [SerializeField]
    private Material nonLatinOutlineMaterial;

    /// <summary>
    /// The textObject (textContainerPrefab), which is currently in edit-mode.
    /// </summary>
    private TextObject textInEditMode;
    // via getter/setter

    /// <summary>
    /// true if any textObject (textContainerPrefab) is in edit-mode.
    /// </summary>
    private bool isTextInEditMode;

    /// <summary>
    /// The textObject (textContainerPrefab), which is currently under raycast.
    /// </summary>
    private TextObject textUnderRaycast;
    // via getter/setter

    /// <summary>
    /// True if the player instantiates a new textObject, because on instantiate, the keyboard should open. If the player wants to select different fonts, the bar for selecting fonts shows instead.
    /// The check is performing: if the player has tapped on a new font and this bool is true, set this bool to false.
    /// </summary>
    private bool canOpenKeyboard;

    #region FONT_METHODS
    /// <summary>Gets the currently selected font.</summary>
    /// <returns>TMP_FontAsset</returns>
    public TMP_FontAsset activeFont { set; get; }

    /// <summary>Delegate for getting the last used textMode.</summary>
    public FontSelectionMode LastTextFontMode {
        get {
            return this.lastTextFontMode;
        }

        set {
            this.lastTextFontMode = value;
        }
    }

    /// <summary>Delegate for getting, if the last used font suite is Non-Latin.</summary>
    public bool IsLastTextNonLatin {
        get {
            return lastTextFontMode == FontSelectionMode.NonLatin;
        }
    }
    #endregion


    #region TEXT_METHODS
    /// <summary>The textObject that is in edit mode.</summary>
    public TextObject TextInEditMode {
        get {
            return this.textInEditMode;
        }
        set {
            this.textInEditMode = value;
        }
    }

    /// <summary>Check, if any textObject is in edit mode.</summary>
    public bool IsTextInEditMode {
        get {
            return this.isTextInEditMode;
        }
        set {
            this.isTextInEditMode = value;
        }
    }

    /// <summary>The textObject that was clicked/touched with mouse/finger.</summary>
    public TextObject TextUnderRaycast {
        get {
            return this.textUnderRaycast;
        }
        set {
            this.textUnderRaycast = value;
        }
    }

    public bool IsTextDragable {
        get {
            // Unity's overloaded bool check on the component makes this false when no text is in
            // edit mode or the object was destroyed.
            return this.textInEditMode && this.textInEditMode.IsDragable;
        }
    }

    /// <summary>
    /// Caches the horizontal content view, which holds text objects, so they can be manipulated.
    /// </summary>
    public Transform TextContainerParent {
        get {
            return this.textContainerParent;
        }
    }


    /// <summary>
    /// The horizontal content view of the font panel, which holds the Latin font-templates.
    /// </summary>
    public RectTransform FontPanelContentLatin {
        get {
            return this.fontPanelContentLatin;
        }
    }


    /// <summary>
    /// The horizontal content view of the font panel, which holds the Non-Latin font-templates.
    /// </summary>
    public RectTransform FontPanelContentNonLatin {
        get {
            return this.fontPanelContentNonLatin;
        }
    }


    /// <summary>
    /// First latin font, in combination with a set of materials, subsequent for updating (extraction of materials and updating of rotation-styles does not feel producible within short time).
    /// </summary>
    public TMP_FontAsset[] LatinFonts {
        get {
            return this.latinFonts;
        }
    }

    /// <summary>
    /// First non-latin font, in combination with a set of materials, subsequent for updating (extraction of materials and updating of rotation-styles does not feel producible within short time).
    /// </summary>
    public TMP_FontAsset NonLatinFont {
        get {
            return this.nonLatinFont;
        }
    }
    #endregion


    /// <summary>
    /// Placed in Start, because we need reference to canvases in further function, but the canvas get render-updated on awake.
    /// </summary>
    void Start() {
        // Runs before the font setup, which does not depend on it.
        InitializeTextContainerPrefab();
        InitializeFontStyleCache();
        // Has to run before InitializeFontMothers, which looks up Outline materials from this
        // dictionary.
        InitializeFontMaterialPresets();
        InitializeFontMothers();
    }


    /// <summary>
    /// Handles user input.
    /// </summary>
    void Update() {
        HandleKeyboardInput();
    }


    /// <summary>
    /// Perform actions to deactivate currently active text object. Sets new text in edit mode.
    /// </summary>
    /// <param name="pText">The textObject that is to be activated.</param>
    public void ActivateTextEditMode(TextObject pText, bool pInstantiating) {
        // Marked on every call, even when the text is already active.
        Singleton<DrawerMain>.Instance.BoolSaveNecessary = true;

        // if the new text, that has to be activated, is already the active text, return
        if (textInEditMode == pText) {
            // Returning early stops a second undo entry and toolset toggle for a text that is
            // already active.
            return;
        }

        // if any text is in edit-mode or not yet null (scene start), deactivate it.
        if (isTextInEditMode || textInEditMode)
            DeactivateTextEditMode();
        
        // The previous text was deactivated above, so only one text is in edit mode at a time.
        textInEditMode = pText;

        // Toggle textObjects ActiveState and ToolsetCanvasesActiveState via the textObject itself
        textInEditMode.TextField.fontMaterial = GetFontMaterial(textInEditMode.FontAsset, FontMaterial.Outline);
        StartCoroutine(textInEditMode.CreateUndoStackObjectAndSetAsLastSibling(pInstantiating));
        textInEditMode.ToggleToolset(true);
        textInEditMode.ToggleFontButtonBackground(true);

        // Set before ToggleFontPanelContent, which reads textInEditMode.
        isTextInEditMode = true;
        ToggleFontPanelContent();
    }


    /// <summary>
    /// Deactivates edit mode of currently active text object. Sets null in edit mode.
    /// </summary>
    public void DeactivateTextEditMode(bool pTappedGreenButtonInToolset = false) {
        // deactivate here
        if (textInEditMode) {
            // The pending undo state is kept before the visuals change.
            textInEditMode.KeepUndoStackObject();

            textInEditMode.TextField.fontMaterial = GetFontMaterial(textInEditMode.FontAsset, FontMaterial.Normal);
            textInEditMode.DoDeselectAnimation();
            textInEditMode.OnReleaseTextRotateResizeHandle();

            // Toggle textObjects ActiveState and ToolsetCanvasesActiveState via the textObject itself
            textInEditMode.ToggleToolset(false);
            textInEditMode.ToggleFontButtonBackground(false);
            // Remembered so the next new text shows the matching font panel.
            this.lastTextFontMode = textInEditMode.FontMode;

            if (!pTappedGreenButtonInToolset)
                Singleton<Tracking>.Instance.logTextAction("Text was Deactivated");
        }

        // Cleared even when nothing was active, so both fields always agree.
        textInEditMode = null;
        isTextInEditMode = false;
    }


    /// <summary>Get font (Normal/Outline) associated with current font.</summary>
    /// <param name="pFontAsset">Reference over the current font.</param>
    /// <param name="pMaterial">Enum that defines if the corresponding font is outline or normal.</param>
    /// <returns>Material, that points to the corresponding normal or outline material.</returns>
    public Material GetFontMaterial(TMP_FontAsset pFontAsset, FontMaterial pMaterial) {
        // Throws KeyNotFoundException for a font that has no entry or for a missing Normal/Outline
        // slot, such as a font index past the end of the material arrays.
        return this.fontMaterials[pFontAsset][pMaterial];
    }


    /// <summary>
    /// Fired, when end key is pressed and the player has clicked previously on a textObject to edit.
    /// </summary>
    public void DeactivateEditModeIfClickedOnNonUIObject() {
        PointerEventData ped = new PointerEventData(EventSystem.current);
        ped.position = Input.mousePosition;
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(ped, results);
        // An empty hit list means the press landed on no UI, including no text, so editing ends.
        if (results.Count == 0) {
            DeactivateTextEditMode();
            showSelectBar.DoShowBar("fontbar");
        }
    }


    /// <summary>Remove all gameObjects that contain textObjects.</summary>
    public void ClearObjects() {
        TextObject tmpText = null;
        // Destroy is deferred to the end of the frame, so childCount and the indices stay stable
        // during the loop.
        for (int i = 0; i < textContainerParent.childCount; i++) {
            tmpText = textContainerParent.GetChild(i).gameObject.GetComponent<TextObject>();
            if (tmpText != null) {
                // The zoom event is unsubscribed first, so it does not call into destroyed texts.
                Singleton<ZoomContainer>.Instance.OnZoomChanged -= tmpText.OnZoomContainerChanged;
                Destroy(tmpText.gameObject);
            }
        }
    }


    /// <summary>Instantiates a new text object.</summary>
    /// <param name="pPosition">New text objects sets this parameter as default position of textContainer (if !=0)</param>
    /// <param name="pColor">Client sets, which color, the new text should have.</param>
    public void InstantiateText(Vector3 pPosition, Color pColor, Image pFontMotherBackground) {
        // Vector3.zero is the signal for "no touch position", so a real touch exactly at the
        // screen origin is treated the same way.
        bool tapped = pPosition != Vector3.zero;
        TextObject newTextObject = Instantiate<GameObject>(textContainerPrefab, textContainerParent).GetComponent<TextObject>();
        // The default position is centred horizontally at two thirds of the screen height. On a
        // 1080×1920 screen that is (540, 1280). The integer division truncates (1920/3 = 640).
        newTextObject.SetDefaultValues(tapped ? pPosition : new Vector3(Screen.width/2, (Screen.height/3)*2, 0f), pColor, activeFont.name, pFontMotherBackground, tapped);

        // Add this newly instantiated object to the undo stack object
        Singleton<DrawerMain>.Instance.addToUndoStack(new UndoStackObject(newTextObject.gameObject, UndoAction.CreateText));
        // Passing true tells the undo coroutine that this text was just created.
        ActivateTextEditMode(newTextObject, true);
        // Set after activation, so OpenKeyBoardAfterInstantiated opens the keyboard only once for
        // the new text.
        canOpenKeyboard = true;
    }


    /// <summary>
    /// Instantiate a textObject that is already present and has been loaded in a prior save.
    /// </summary>
    /// <param name="pText">The textObject, which holds all needed information about the text.</param>
    public void InstantiateText(TextSaveObject pText) {
        // Loaded texts are not put into edit mode or onto the undo stack.
        TextObject newTextObject = Instantiate<GameObject>(textContainerPrefab, textContainerParent).GetComponent<TextObject>();
        newTextObject.SetLoadedValues(pText.posX, pText.posY, pText.width, pText.height, pText.rotZ, pText.color, pText.font, pText.fontStyle, pText.text, pText.isNonLatin);
    }


    public void OpenKeyBoard() {
        if (textInEditMode) {
            // The banner is hidden with no delay while typing.
            StartCoroutine(ToggleAdvertisementBanner(false, 0));
            // The keyboard starts from the parsed text, which has rich-text tags removed.
            inputKeyboard = TouchScreenKeyboard.Open(textInEditMode.TextField.GetParsedText());
            Singleton<Tracking>.Instance.logTextAction("Text keyboard was opened");
        }
    }


    /// <summary>
    /// Opens the keyboard only once per newly created text; later calls do nothing until another
    /// text is created.
    /// </summary>
    public void OpenKeyBoardAfterInstantiated() {
        if (canOpenKeyboard) {
            OpenKeyBoard();
            canOpenKeyboard = false;
        }
    }

    private void HandleKeyboardInput() {
        if (inputKeyboard != null) {
            if (textInEditMode) {
                // TouchScreen.Keyboard is performing it's own string parsing, that is to complex to perform in a reliable manner. Only update the displayed text.
                if (inputKeyboard.active && inputKeyboard.text != textInEditMode.Text) {
                    textInEditMode.Text = inputKeyboard.text;
                    StartCoroutine(textInEditMode.OnTypeText());
                }

                if (inputKeyboard.done) {
                    // Cleared first, so this done state is handled only once.
                    inputKeyboard = null;
                    // Text that is empty or only spaces is swapped for placeholder text, so the
                    // object never becomes invisible.
                    if (ContainsOnlySpaceCharacter()) {
                        textInEditMode.Text = "..start typing..";
                    }
                    StartCoroutine(textInEditMode.OnTypeText());
                    // The banner comes back one real-time second after typing ends.
                    StartCoroutine(ToggleAdvertisementBanner(true, 1));
                }
            }
        }
    }


    /// <summary>
    /// Returns true for empty text, because the loop then has nothing to check.
    /// </summary>
    private bool ContainsOnlySpaceCharacter() {
        string parsedText = textInEditMode.ParsedText;
        char c;
        for (int i = 0; i < parsedText.Length; i++) {
            c = parsedText[i];
            if (c != ' ')
                return false;
        }
        return true;
    }


    /// <summary>
    /// Override of currently active textObjects position. Useful for animation.
    /// </summary>
    /// <param name="pPosition">The previous position, the active text object should be manipulated to.</param>
    public void SetPosition(Vector3 pPosition) {
        if (textInEditMode) {
            textInEditMode.SetTextContainerPosition(pPosition, true);
        }
    }


    /// <summary>
    /// Set the font style of a text in edit-mode.
    /// </summary>
    /// <param name="pButtonName">Name of the activated button, that defines the rotation.</param>
    /// <param name="pTextObject">Reference over the textObject that is to be manipulated.</param>
    public void SetFontStyle(string pButtonName, TextObject pTextObject, int pPrevFontStyle) {

        // Get previous fontStyle
        int fontStyleCode = (int)pTextObject.TextField.fontStyle;

        // Get the modified rotation from font-style cache.
        if (fontStyleCache.ContainsKey(pButtonName)) {
            // The cache has an entry for all eight values 0–7 of the combined Bold (1), Italic (2)
            // and Underline (4) flags. Any other style value, such as strikethrough, would throw
            // KeyNotFoundException.
            pTextObject.TextField.fontStyle = (FontStyles) fontStyleCache[pButtonName][fontStyleCode];
        }
        // In some cases, the user want to de- or reactivate the deactivated text-object. The cache is unable to rotate correctly in these cases, so perform it manually.
        else if (pPrevFontStyle != -1) {
            // -1 means no previous style is given; with an unknown button name and -1, the style
            // stays the same.
            pTextObject.TextField.fontStyle = (FontStyles)pPrevFontStyle;
        }

        // Set the correct sprite, shifting the fontStyleCode by accessing a subsequent fontRotation. Check this subsequent fontRotation for the text-objects margins.
        fontStyleCode = (int)pTextObject.TextField.fontStyle;

        // Set the sprite, according to the chosen font rotation.
        bool boldIsActive = false;
        // These are the values 0–7 with bit 1 set: Bold.
        int[] boldFlags = { 1, 3, 7, 5, }; // Caches the styleRotations, that result in a bolded font.
        foreach (int i in boldFlags) {
            if (i == fontStyleCode) {
                boldIsActive = true;
                break;
            }
        }
        pTextObject.BoldButtonImage.sprite = boldIsActive ? boldButtonActiveSprite : boldButtonInactiveSprite;

        bool italicIsActive = false;
        // These are the values 0–7 with bit 2 set: Italic.
        int[] italicFlags = { 3, 7, 2, 6 }; // Caches the styleRotations, that result in italic looking font.
        foreach (int i in italicFlags) {
            if (i == fontStyleCode) {
                italicIsActive = true;
                break;
            }
        }
        pTextObject.ItalicButtonImage.sprite = italicIsActive ? italicButtonActiveSprite : italicButtonInactiveSprite;

        bool underlineIsActive = false;
        // These are the values 0–7 with bit 4 set: Underline.
        int[] underlineFlags = { 7, 6, 5, 4 }; // Caches the styleRotations, that result in an underlined font.
        foreach (int i in underlineFlags) {
            if (i == fontStyleCode) {
                underlineIsActive = true;
                break;
            }
        }
        pTextObject.UnderlineButtonImage.sprite = underlineIsActive ? underlineButtonActiveSprite : underlineButtonInactiveSprite;
        Singleton<Tracking>.Instance.logTextAction("Text font-style changed to: " + fontStyleCode + " | " + pTextObject.FontAsset.name);
    }



    /// <summary>
    /// Set the font to a certain class via name.
    /// </summary>
    /// <param name="pFontAssetName">Name of the font (same as the font-asset)</param>
    public void SetFont(string pFontAssetName) {
        // Both the flag and the reference are checked, because they can disagree after the object
        // is destroyed.
        if (isTextInEditMode)
            if (TextInEditMode)
                StartCoroutine(textInEditMode.OnFontChangeTextAdjustment(pFontAssetName));
    }


    /// <summary>
    /// Switch to a selectionbar in the colorMenu. Are the names of the prepared gameobjects hardcoded here.
    /// </summary>
    /// <param name="pBar">Name of the bar (pencilbar, highlighterbar, erasebar, stampbar, fontbar)</param>
    public void ShowSelectBar(string pBar) {
        showSelectBar.DoShowBar(pBar);
    }


    /// <summary>
    /// If in texMode, this method sets the marker-extended settings in a hiding mode. This is done, because the user is not interested in this settings in textMode.
    /// </summary>
    /// <param name="pShown">The state to wich the extended marker-settings container should be set.</param>
    public void ShowExtendBar(bool pShown) {
        showExtendBar.SetShown(pShown);
    }


    public bool IsTextUnderRaycast() {
        PointerEventData ped = new PointerEventData(EventSystem.current);
        ped.position = Input.mousePosition;
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(ped, results);
        foreach (RaycastResult result in results) {
            // The hit is on a child of the text container, so the TextObject is taken from the
            // parent.
            if (result.gameObject.layer == LayerMask.NameToLayer("TextArea")) {
                textUnderRaycast = result.gameObject.transform.parent.gameObject.GetComponent<TextObject>();
                return true;
            }
        }
        return false;
    }


    /// <summary>
    /// Used to analyze, which selection of fonts can be chosen by the player (Latin or Non Latin).
    /// </summary>
    /// <returns>Output if a font is available in one of the collections or if all are available.</returns>
    public bool IsFontSelectionAllowed() {
        bool containsSpecialCharacter = false;
        bool containsNonLatinChar = false;

        // Throws if no text is in edit mode.
        string text = textInEditMode.Text;
        for (int i = 0; i < text.Length; i++) {
            char c = text[i];
            if (!specialCharacters.Contains(c)) {
                // A character that is not in the list must be in the first Latin font.
                if (latinFonts[0].HasCharacter(c)) {
                    continue;
                }

                containsNonLatinChar = true;
            }
            else {
                // This flag is set by any listed character other than a space.
                if (c != ' ') {
                    containsSpecialCharacter = true;
                }
            }
        }
        if (containsSpecialCharacter && !containsNonLatinChar) {
            return true;
        }

        if (containsNonLatinChar) {
            return false;
        }

        // Empty text and text made only of spaces allow selection.
        return true;
    }


    /// <summary>
    /// Gets the top-left font preview of the latin fonts. Should always be present in the font panel.
    /// </summary>
    /// <param name="pPreviousFontName">The name of the previously active font.</param>
    /// <returns>The Image component of the preview-template the player first sees in a newly initialized fontPanel.</returns>
    public Image GetFontTemplateBackground(string pPreviousFontName) {
        for (int i = 0; i < fontPanelContentLatin.childCount; i++) {
            // Each font preview has the background as child 0 and the TextMeshPro sample as child
            // 1.
            if (fontPanelContentLatin.GetChild(i).GetChild(1).gameObject.GetComponent<TextMeshProUGUI>().font.name == pPreviousFontName) {
                return fontPanelContentLatin.GetChild(i).GetChild(0).gameObject.GetComponent<Image>();
            }
        }
        // Falls back to the first preview when no name matches.
        return fontPanelContentLatin.GetChild(0).GetChild(0).gameObject.GetComponent<Image>();
    }


    /// <summary>
    /// Get font font-template set by it's name in a Font-Panel.
    /// </summary>
    /// <param name="pFontName">The active-font-name.</param>
    /// <param name="pNonLatin">Is the population of fonts in the select panel non-latin?</param>
    /// <returns>tthe template object as gameobject.</returns>
    public TMP_FontAsset GetFont(string pFontName, bool pNonLatin) {
        if (pNonLatin)
            return nonLatinFont;

        foreach(TMP_FontAsset font in latinFonts) {
            if (font.name == pFontName) {
                return font;
            }
        }
        // An unknown name falls back to the first Latin font.
        return latinFonts[0];
    }

    public KeyValuePair<TMP_FontAsset, GameObject> GetFontFromLoad(string pFontName, bool pNonLatin) {
        if (pNonLatin)
            return new KeyValuePair<TMP_FontAsset, GameObject>(nonLatinFont, fontPanelContentNonLatin.GetChild(0).GetChild(0).gameObject);

        int i = 0;
        foreach (TMP_FontAsset font in latinFonts) {
            if (font.name == pFontName) {
                // The index counter relies on the panel children being in the same order as
                // latinFonts, which InitializeFontMothers sets up.
                return new KeyValuePair<TMP_FontAsset, GameObject> (latinFonts[i], fontPanelContentLatin.GetChild(i).GetChild(0).gameObject);
            }
            i++;
        }
        return new KeyValuePair<TMP_FontAsset, GameObject>(latinFonts[0], fontPanelContentLatin.GetChild(0).GetChild(0).gameObject);
    }


    /// <summary>
    /// Initializes the font rotation cache.
    /// </summary>
    private void InitializeFontStyleCache() {

        string tmpIdentifier = "Bold";
        this.fontStyleCache[tmpIdentifier] = new Dictionary<int, int>();
        // Each table flips one bit of the style value: Bold XOR 1. For example, 2 (Italic) becomes
        // 3 (Bold and Italic).
        this.fontStyleCache[tmpIdentifier][0] = 1;
        this.fontStyleCache[tmpIdentifier][1] = 0;
        this.fontStyleCache[tmpIdentifier][2] = 3;
        this.fontStyleCache[tmpIdentifier][3] = 2;
        this.fontStyleCache[tmpIdentifier][4] = 5;
        this.fontStyleCache[tmpIdentifier][5] = 4;
        this.fontStyleCache[tmpIdentifier][6] = 7;
        this.fontStyleCache[tmpIdentifier][7] = 6;

        tmpIdentifier = "Italic";
        this.fontStyleCache[tmpIdentifier] = new Dictionary<int, int>();
        // Italic XOR 2.
        this.fontStyleCache[tmpIdentifier][0] = 2;
        this.fontStyleCache[tmpIdentifier][1] = 3;
        this.fontStyleCache[tmpIdentifier][2] = 0;
        this.fontStyleCache[tmpIdentifier][3] = 1;
        this.fontStyleCache[tmpIdentifier][4] = 6;
        this.fontStyleCache[tmpIdentifier][5] = 7;
        this.fontStyleCache[tmpIdentifier][6] = 4;
        this.fontStyleCache[tmpIdentifier][7] = 5;

        tmpIdentifier = "Underline";
        this.fontStyleCache[tmpIdentifier] = new Dictionary<int, int>();
        // Underline XOR 4.
        this.fontStyleCache[tmpIdentifier][0] = 4;
        this.fontStyleCache[tmpIdentifier][1] = 5;
        this.fontStyleCache[tmpIdentifier][2] = 6;
        this.fontStyleCache[tmpIdentifier][3] = 7;
        this.fontStyleCache[tmpIdentifier][4] = 0;
        this.fontStyleCache[tmpIdentifier][5] = 1;
        this.fontStyleCache[tmpIdentifier][6] = 2;
        this.fontStyleCache[tmpIdentifier][7] = 3;
    }


    /// <summary>Initializes the Material-Property for the TextContainerPrefab. Material-dependent properties are depended on device-screen-size.</summary>
    private void InitializeTextContainerPrefab() {
        // Value of x * 25.4 * 0.025 means x inch's device size. Type the x.
        float smallestDevice = 3.6f;
        float minButtonSize = 0.05f;

        float biggestDevice = 10f;
        float maxButtonSize = 0.08f;

        // Screen diagonal in inches. For example, 1080×1920 at 440 dpi is about 2203 / 440 ≈ 5.0
        // inches. Screen.dpi can return 0, and then this divides by zero.
        float deviceDiagonal = (new Vector2(Screen.height, Screen.width)).magnitude / Screen.dpi;

        // Y = mx + b
        float gain = (maxButtonSize - minButtonSize) / (biggestDevice - smallestDevice);
        // Smaller screens get larger buttons. At 5.0 inches: gain ≈ 0.03 / 6.4 ≈ 0.00469, so 0.05
        // + 5.0 × 0.00469 ≈ 0.073 of the screen height.
        float dependentScreenSize = Mathf.Clamp(minButtonSize + (biggestDevice - deviceDiagonal) * gain, minButtonSize, maxButtonSize);

        // At a height of 1920 that gives about 140 pixels per handle.
        float pixels = Screen.height * dependentScreenSize;

        // Scale down the buttonsize if the height of the pixelized screen is below a specific device height.
        TextObject textObject = textContainerPrefab.GetComponent<TextObject>();
        float toolsetScaleDownValue = 1;
        float minDeviceHeight = 900; // Value in portrait mode of LG L90, which is 60% of the height of iPad Pro 12.9 (third gen)


        if (Screen.height <= minDeviceHeight) {
            // For example, a height of 720 gives 720 / 900 = 0.8, so the sizes below are divided
            // by 0.8 (scaled by 1.25), with a floor of 0.5.
            toolsetScaleDownValue = Mathf.Clamp(Screen.height/minDeviceHeight, 0.5f, 1f);
        }

        textObject.ToolsetScaleDownValue = toolsetScaleDownValue;

        // Set ToolsetButton-sizes and Buttons alignment
        for (int i = 0; i < textObject.ToolsetHandles.Length; ++i) {
            // The prefab asset itself is changed, so every text created later gets these sizes.
            textObject.ToolsetHandles[i].sizeDelta = new Vector2(pixels, pixels)/toolsetScaleDownValue;
        }

        // The width holds one slot more than the button count, at 0.75 of the handle size each,
        // plus the spacing.
        textObject.ButtonsParent.sizeDelta = new Vector2(((textObject.ButtonsParent.GetChild(0)).childCount + 1) *pixels* 0.75f , pixels) / toolsetScaleDownValue;
        textObject.ButtonsParent.anchoredPosition = new Vector2(0f, pixels * 0.66f) / toolsetScaleDownValue;

        pixels = pixels * 0.66f;
        for (int i = 0; i < (textObject.ButtonsParent.GetChild(0)).childCount; ++i) {
            textObject.ButtonsParent.GetChild(0).GetChild(i).gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(pixels, pixels) / toolsetScaleDownValue;
        }
    }


    /// <summary>
    /// Initializes the panels to define the font for a corresponding text object.
    /// </summary>
    private void InitializeFontMothers() {
        HorizontalLayoutGroup layoutGroup = fontPanelContentLatin.gameObject.GetComponent<HorizontalLayoutGroup>();
        Vector2 fontMotherSize = fontMotherTemplate.GetComponent<RectTransform>().sizeDelta;

        // Moved under another parent for the sizing and cloning, then moved back under fontPanel
        // at the end.
        fontPanelContentLatin.SetParent(textContainerParent);

        // create a new sizeDelta for the horizontal contentView panel
        fontPanelContentLatin.sizeDelta = new Vector2(latinFonts.Length * fontMotherSize.x + layoutGroup.padding.horizontal + (latinFonts.Length - 1) * layoutGroup.spacing, fontMotherSize.y);

        // initialize the fontMother-templates prefab with the corresponding first (Arial)-font.
        TextMeshProUGUI textComponent = fontPanelContentLatin.transform.GetChild(0).GetChild(1).gameObject.GetComponent<TextMeshProUGUI>();
        // The first preview already exists in the panel; only its font is set here, without the
        // outline material.
        textComponent.font = latinFonts[0];
        // The first font is the one chosen until the user picks another.
        activeFont = latinFonts[0];

        // initialize subsequent fontMother-templates prefabs
        for (int i = 1; i < latinFonts.Length; i++) {
            GameObject fontMotherClone = Instantiate(fontMotherTemplate, fontPanelContentLatin);
            textComponent = fontMotherClone.transform.GetChild(1).gameObject.GetComponent<TextMeshProUGUI>();
            textComponent.font = latinFonts[i];
            if (!SettingsTheme.IsSimpleTheme) {
                // Needs InitializeFontMaterialPresets to have run first, or the lookup throws.
                textComponent.fontMaterial = GetFontMaterial(textComponent.font, FontMaterial.Outline);
            }
        }

        fontPanelContentLatin.SetParent(fontPanel);
    }


    // Initialize font materials
    // First initialize the dictionary with empty entries
    // Second populate them with actual values

    #region INITIALIZATION_OF_FONT_MATERIALS_PUBLIC
    private void InitializeFontMaterialPresets() {
        foreach (TMP_FontAsset font in latinFonts) {
            fontMaterials[font] = new Dictionary<FontMaterial, Material>();
        }

        // Material index i must match latinFonts[i]. A material array longer than latinFonts
        // throws.
        for (int i = 0; i < latinDefaultMaterials.Length; i++) {
            fontMaterials[latinFonts[i]][FontMaterial.Normal] = latinDefaultMaterials[i];
        }

        for (int i = 0; i < latinOutlineMaterials.Length; i++) {
            fontMaterials[latinFonts[i]][FontMaterial.Outline] = latinOutlineMaterials[i];
        }

        fontMaterials[nonLatinFont] = new Dictionary<FontMaterial, Material>();
        fontMaterials[nonLatinFont][FontMaterial.Normal] = nonLatinDefaultMaterial;
        fontMaterials[nonLatinFont][FontMaterial.Outline] = nonLatinOutlineMaterial;
    }
    #endregion

    public void ToggleTextDragable(bool pDragable) {
        if (isTextInEditMode) {
            textInEditMode.IsDragable = pDragable;
        }
    }


    /// <summary>
    /// Coroutine to set the advertisement banner active/inactive via a delayed start.
    /// </summary>
    /// <param name="pShow">The status the banner should have.</param>
    /// <param name="pSeconds">How much delay between.</param>
    private IEnumerator ToggleAdvertisementBanner(bool pShow, float pSeconds) {
        // Real time is used, so the delay still runs when Time.timeScale is 0.
        yield return new WaitForSecondsRealtime(pSeconds);
        Singleton<AdvertisingManager>.Instance.showBanner(pShow);
    }


    /// <summary>
    /// Toggle the correct font-template panel in dependency to the currently selected font.
    /// </summary>
    public void ToggleFontPanelContent() {
        // Until the text has finished initializing, the panels stay as they are.
        if (textInEditMode.DoneInitializing) {
            bool isTextNonLatin = textInEditMode.IsNonLatin;
            if (!isTextNonLatin) {
                fontPanelContentLatin.gameObject.SetActive(true);
                fontPanelContentNonLatin.gameObject.SetActive(false);

            }
            else if (isTextNonLatin) {
                fontPanelContentNonLatin.gameObject.SetActive(true);
                fontPanelContentLatin.gameObject.SetActive(false);
            }
            else {
                    Debug.Log("TextObject.ToggleFontPanelContent() - Something went wrong.");
            }
        }
    }
}
