/*
 * Represents one placed stamp: a container rect holding the sprite image, plus a toolset with
 * rotate/resize handles. In Start it subscribes to ZoomContainer.OnZoomChanged. It keeps a
 * zoom-independent size in temporarySizeDelta and turns it into the clamped sizeDelta, under a
 * 1/zoom local scale, on every zoom change and resize step. While a handle is held, Update turns
 * pointer motion around the stamp centre into rotation and size. Undo works in two steps: a
 * snapshot is taken one frame after edit mode starts, and KeepUndoStackObject pushes a ChangeStamp
 * entry to DrawerMain only if something differs from it.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class StampObject : MonoBehaviour
{
    /// <summary>
    /// A move along an axis is refused if any of these points would leave coloringPageBorder on
    /// that axis.
    /// </summary>
    [SerializeField] private Transform[] stampBorderDetectors;

    private StampUndoStackObject temporaryUndoStackObject;
    [SerializeField] private GameObject toolset;
    public RectTransform ToolsetRect; //Used to move the plusHandles of the toolset, when the device is an iPad
    public RectTransform[] ToolsetHandles; //Used to change the sizeDelta of the plusHandles of the toolset, when the device is an iPad
    [SerializeField] private GameObject stampContainer;
    [SerializeField] private RectTransform stampContainerRect;
    [SerializeField] private Image stampImage;
    private bool usingRotateResizeTool;

    /// <summary>
    /// Set by SetLoadedValues and applied in InitializeStampObject, so the flips happen in Start.
    /// </summary>
    private bool flipXOnLoad;
    private bool flipYOnLoad;

    private Vector3 previousContainerPosition = Vector3.zero;

    private Vector2 rotationVector, resizeDifference = Vector2.zero, loadedSizeDelta = Vector2.zero;
    /// <summary>
    /// toolAngle is the grabbed handle's angle in degrees; subtracting it keeps the stamp from
    /// snapping round when grabbed. The constant equals 180/π.
    /// </summary>
    private float toolAngle, RadiansToDegrees = 57.295776f;
    /// <summary>
    /// Holds minX, minY, maxX, maxY in screen units; UpdateColoringPageBorder replaces it on every
    /// zoom change.
    /// </summary>
    private Vector4 coloringPageBorder = new Vector4(1, Screen.height * 0.33f, Screen.width, Screen.height);

    [Header("Stamp's size = Percentage of Screen.Height")]
    [Range(0.05f, 0.25f), SerializeField] private float minHeight;       // The height of a stamp when the zoom is at default level (1)
    [Range(0.25f, 1f), SerializeField] private float maxHeight;          // When the sizeDelta is growing larger than this the gameobject will not grow larger, scaled or not
    /// <summary>
    /// The size at zoom 1; OnZoomContainerChanged multiplies it by zoomScale and clamps it to
    /// produce sizeDelta.
    /// </summary>
    private Vector2 temporarySizeDelta;

    [Header("Deselect animation parameters")]
    [SerializeField] private Vector2 punchAmount = new Vector2(0.1f, 0.1f);
    [SerializeField] private float punchDuration = 0.5f;
    [SerializeField] private int punchVibrato = 8;
    [SerializeField] private float punchElasticity = 0.5f;

    /// <summary>
    /// clickDifference is the centre-to-pointer vector from the previous resize step, and
    /// fingerAndStampContainerDifference is the offset from the finger to the container centre
    /// captured on click.
    /// </summary>
    private Vector2 clickDifference = Vector2.zero;
    private Vector2 onClickPosition = Vector2.zero;
    private Vector2 fingerAndStampContainerDifference = Vector2.zero;
    private Vector2 onDragPosition = Vector2.zero;

    #region Properties
    public float ContainerRectPositionX     { get { return stampContainerRect.position.x; } }
    public float ContainerRectPositionY     { get { return stampContainerRect.position.y; } }
    public float ContainerRectRotationZ     { get { return stampContainerRect.eulerAngles.z; } }
    public float ContainerRectSizeDeltaX    { get { return stampContainerRect.sizeDelta.x; } }
    public float ContainerRectSizeDeltaY    { get { return stampContainerRect.sizeDelta.y; } }
    public string SpriteName                { get { return stampImage.sprite.name; } }
    public GameObject Toolset               { get { return toolset; } set { toolset = value; } }
    public RectTransform StampContainerRect { get { return stampContainerRect; } set { stampContainerRect = value; } }
    [HideInInspector]
    public bool UsingRotateResizeTool
    {
        get { return usingRotateResizeTool; }
        private set { usingRotateResizeTool = value; }
    }
    public GameObject SpriteHolder  { get { return stampImage.gameObject; } }
    public float FlipX              { get { return stampImage.gameObject.transform.localScale.x; } }
    public float FlipY              { get { return stampImage.gameObject.transform.localScale.y; } }

    private Vector2 initialSize { get { return new Vector2(Screen.height * 0.1f, Screen.height * 0.1f); } }

    public bool LoadedFromSave { get; set; }
    /// <summary>
    /// Later siblings draw on top in UI, so this index is the stamp's stacking order.
    /// </summary>
    public int SortingOrder     //This is the position of this gameObject in the hierarchy of SACP.
    {
        get { return stampContainer.transform.GetSiblingIndex(); }
        set { stampContainer.transform.SetSiblingIndex(value); }
    }

    /// <summary>
    /// Only the x scale is read, so the zoom container is treated as uniformly scaled.
    /// </summary>
    private float zoomScale { get { return Singleton<ZoomContainer>.Instance.transform.localScale.x; } }
    private Vector2 zoomPosition { get { return Singleton<ZoomContainer>.Instance.transform.position; } }
    #endregion

    #region Life Cycle
    private void Start()
    {
        InitializeStampObject();
    }

    private void Update()
    {
        HandleRotatingAndResizing();
    }
    #endregion

    #region Initialization
    private void InitializeStampObject()
    {
        Singleton<ZoomContainer>.Instance.OnZoomChanged += OnZoomContainerChanged;
        // Pixels with alpha below 0.5 do not catch clicks, so taps on transparent parts of the
        // sprite pass through.
        stampImage.alphaHitTestMinimumThreshold = 0.5f;
        maxHeight *= Screen.height;
        minHeight *= Screen.height;
        if (flipXOnLoad)
        {
            FlipOnXAxis(true);
        }
        if (flipYOnLoad)
        {
            FlipOnYAxis();
        }

        // New stamps use initialSize / zoom, so after OnZoomContainerChanged multiplies by zoom,
        // sizeDelta starts at 10% of screen height. Loaded stamps use the saved size directly.
        temporarySizeDelta = LoadedFromSave ? loadedSizeDelta : initialSize / zoomScale;   //Want the stampcontainer's sizeDelta to be same on deafult zoom scale, disregarding what the default size is
        OnZoomContainerChanged();
    }
    #endregion

    #region Rotate & Resize
    private void HandleRotatingAndResizing()
    {
        // Skipped during multi-touch, so pinch gestures don't rotate or resize.
        if (usingRotateResizeTool && Input.touchCount < 2)
        {
            rotationVector = GetVectorFromStampToMouse();
            // Example: a handle at local (1,1) gives toolAngle 45; a pointer at 135° from the
            // centre then rotates the stamp to 90°.
            stampContainerRect.eulerAngles = new Vector3 (0, 0, Mathf.Atan2(rotationVector.y, rotationVector.x) * RadiansToDegrees - toolAngle);
            resizeDifference = GetVectorFromStampToMouse();
            if (HasMouseMovedWhileUsingResizeRotateTool() && IsMouseWithinResizeBoundaries())
            {
                // Scales the current size by the distance ratio. Example at zoom 1: the previous
                // distance is 100, the current one 120, and sizeDelta is 200, so
                // temporarySizeDelta becomes 240 before clamping. Dividing by zoom undoes the zoom
                // factor already in sizeDelta.
                temporarySizeDelta = resizeDifference.magnitude * stampContainerRect.sizeDelta / clickDifference.magnitude / zoomScale;
                // Storing the new vector makes each frame's ratio incremental rather than relative
                // to the first grab.
                clickDifference = resizeDifference;
                OnZoomContainerChanged(); //To update the size of this gameobject when resizing
            }
        }
    }

    private bool IsMouseWithinResizeBoundaries()
    {
        Vector2 _minHeight = new Vector2(minHeight, minHeight) * zoomScale / 2;
        Vector2 _maxHeight = new Vector2(maxHeight, maxHeight) * zoomScale / 2;

        // The pointer must be at least half the min height's diagonal from the centre. It must
        // also either stay within half the max diagonal after subtracting the toolset corner
        // offset, or the current half-diagonal must still be within that limit.
        return resizeDifference.magnitude >= _minHeight.magnitude && (resizeDifference.magnitude - ToolsetRect.offsetMax.magnitude <= _maxHeight.magnitude || stampContainerRect.sizeDelta.magnitude/2 <= _maxHeight.magnitude);
    }

    private bool HasMouseMovedWhileUsingResizeRotateTool()
    {
        return resizeDifference != clickDifference;
    }

    private Vector2 HalfVec2(float pFloat)
    {
        // Half of pFloat at the current zoom, in both components.
        float halfFloat = pFloat * zoomScale / 2;
        return new Vector2(halfFloat, halfFloat);
    }

    private Vector2 GetVectorFromStampToMouse()
    {
        // Assigning to Vector2 drops the z difference.
        return Input.mousePosition - stampContainer.transform.position;
    }
    #endregion

    #region Movement & Resetting Position
    public void SetStampContainerPosition(Vector3 pPosition, bool pUsingFinger)
    {
        // Multi-touch leaves the stamp where it is.
        if (Input.touchCount > 1) return;
        previousContainerPosition = stampContainerRect.position;

        if (pUsingFinger)
        {
            pPosition += new Vector3(fingerAndStampContainerDifference.x, fingerAndStampContainerDifference.y, 0);
        }
        Vector3 difference = pPosition - previousContainerPosition;

        bool _xValueInReach = true, _yValueInReach = true;
        foreach (Transform stampBorderDetector in stampBorderDetectors)
        {
            // Each axis is judged on its own, so a stamp pushed against an edge still slides along
            // it. Example: with the border at x 0..1000, a detector at 990 moving +20 blocks x
            // while y still moves.
            if (stampBorderDetector.position.x + difference.x < coloringPageBorder.x || stampBorderDetector.position.x + difference.x > coloringPageBorder.z) _xValueInReach = false;
            if (stampBorderDetector.position.y + difference.y < coloringPageBorder.y || stampBorderDetector.position.y + difference.y > coloringPageBorder.w) _yValueInReach = false;
        }
        // The two-argument Vector3 sets z to 0.
        stampContainerRect.position = new Vector3(_xValueInReach ? pPosition.x : previousContainerPosition.x, _yValueInReach ? pPosition.y : previousContainerPosition.y);
    }

    public void SetStampContainerLocalPositionOnUndo(Vector3 pPreviousPosition)
    {
        // Undo restores the local position directly, without border checks.
        stampContainerRect.localPosition = pPreviousPosition;
    }
    #endregion

    #region Stamp Editing Events
    public void ActivateEditMode()
    {
        if (Input.touchCount > 1)
        {
            return;
        }

        // In text mode a tap either goes to the text under the pointer or requests a switch to
        // stamp mode. The stamp is only activated if stamp mode is active after that.
        if (Singleton<DrawerMain>.Instance.ActiveDrawingMode == DrawingModes.text)
        {
            if (Singleton<TextManager>.Instance.IsTextUnderRaycast())
            {
                Singleton<TextManager>.Instance.TextUnderRaycast.ActivateEditMode();
            }
            else
            {
                Singleton<DrawerMain>.Instance.ChangeDrawingModeToStamp(true);
            }
        }
        if (Singleton<DrawerMain>.Instance.ActiveDrawingMode != DrawingModes.stamp)
        {
            return;
        }
        Singleton<StampManager>.Instance.ActivateStampEditMode(this, false);

    }

    public void OnClickStampObject()
    {
        if (Input.touchCount > 1)
        {
            fingerAndStampContainerDifference = Vector2.zero;
            return;
        }
        // The offset keeps the grabbed point under the finger while dragging; multi-touch resets
        // it to zero.
        fingerAndStampContainerDifference = (Vector2)stampContainerRect.position - (Vector2)Input.mousePosition;
    }

    public void DeactivateEditMode() 
    {
        // true stops the manager logging the generic deactivation, so only this message is logged.
        Singleton<StampManager>.Instance.DeactivateStampEditMode(true);
        Singleton<Tracking>.Instance.logStampAction("Stamp was Deactivated by tapping Green button");
    }

    public void DoDeselectAnimation()
    {
        // The punch is a negative fraction of the root's scale applied to the image, so it briefly
        // shrinks and oscillates (10% with the defaults) before DOTween returns it to its scale.
        Vector3 animationScale = new Vector3(this.transform.localScale.x * -punchAmount.x, this.transform.localScale.y * -punchAmount.y); 
        stampImage.gameObject.transform.DOPunchScale(animationScale, punchDuration, punchVibrato, punchElasticity);
    }

    public void DeleteActiveStamp()
    {
        // Deactivating first pushes any pending ChangeStamp entry before RemoveStamp. The
        // container is only hidden, so the object in the undo entry stays in the scene.
        Singleton<StampManager>.Instance.DeactivateStampEditMode();
        Singleton<DrawerMain>.Instance.addToUndoStack(new UndoStackObject(stampContainer, UndoAction.RemoveStamp));
        stampContainer.SetActive(false);
        Singleton<Tracking>.Instance.logStampAction("Stamp was Deleted");
    }

    public void OnClickStampRotateResizeHandle(Transform pTransform)
    {
        // The handle's direction from the container centre.
        toolAngle = Mathf.Atan2(pTransform.localPosition.y, pTransform.localPosition.x) * RadiansToDegrees; //To get the angle of the plus Handle
        clickDifference = GetVectorFromStampToMouse();
        usingRotateResizeTool = true;
        Singleton<Tracking>.Instance.logStampAction("Stamp was rotated/resized");
    }

    public void OnReleaseStampRotateResizeHandle()
    {
        usingRotateResizeTool = false;
    }

    private void UpdateColoringPageBorder()
    {
        
        // The rectangle is centred on the zoom container and is the screen width wide and two
        // thirds of the height tall, times zoom. Example: 1000x800 at zoom 1, centred at
        // (500,600), gives x 0..1000 and y 336..864.
        coloringPageBorder.Set(
        zoomPosition.x - Screen.width * zoomScale / 2f, 
        zoomPosition.y - Screen.height * 0.33f * zoomScale, 
        zoomPosition.x + Screen.width * zoomScale / 2f, 
        zoomPosition.y + Screen.height * 0.33f * zoomScale);
    }

    /// <summary>
    /// Also called from Start and from each resize step. Example: height 1000 (min 100, max 500
    /// after scaling), zoom 2, temp 80 gives sizeDelta clamp(160, 200, 1000) = 200.
    /// </summary>
    public void OnZoomContainerChanged()
    {
        UpdateColoringPageBorder();
        float scaleFactor = 1 / zoomScale;
        stampContainerRect.localScale = new Vector3(scaleFactor, scaleFactor, 1);

        //Resizes the stampGameObject when user is using the resize tool and based on the size of the stamp when it's loaded from a save
        stampContainerRect.sizeDelta = new Vector2(Mathf.Clamp(temporarySizeDelta.x * zoomScale, minHeight * zoomScale, maxHeight * zoomScale), Mathf.Clamp(temporarySizeDelta.y * zoomScale, minHeight * zoomScale, maxHeight * zoomScale));
    }

    public void FlipOnXAxis(bool pCalledOnLoad = false)
    {
        Vector3 originalScale = stampImage.gameObject.transform.localScale;
        stampImage.gameObject.transform.localScale = new Vector3(originalScale.x * -1, originalScale.y, originalScale.z);
        // Flips restored on load are not logged; FlipOnYAxis never logs.
        if (!pCalledOnLoad)
        {
            Singleton<Tracking>.Instance.logStampAction("Stamp was flipped on X axis");
        }
    }

    public void FlipOnYAxis()
    {
        Vector3 originalScale = stampImage.gameObject.transform.localScale;
        stampImage.gameObject.transform.localScale = new Vector3(originalScale.x, originalScale.y * -1, originalScale.z);

    }


    /// <summary>
    /// The local position is read before the one-frame yield; everything else is read after it.
    /// </summary>
    public IEnumerator CreateUndoStackObject() //Call this when stamp has finished moving(OnDrop() ), flipped(two places) or rotated/resized( release handles)
    {
        //This is to make sure that temporaryUndoStackObject is called first, then when this gameobject is dropped, the image is flipped etc, there will be a undostackobject created.
        Vector2 localPosition = stampContainerRect.localPosition;
        yield return null;
        temporaryUndoStackObject = new StampUndoStackObject(localPosition, stampContainerRect.localScale, stampContainerRect.sizeDelta, stampImage.gameObject.transform.localScale, stampContainerRect.eulerAngles.z, SortingOrder);
    }

    public void KeepUndoStackObject() //Call this when clicking on another gameobject
    {
        // Position is compared only on x and y; any difference in these fields counts as a change
        // worth an undo entry.
        if (temporaryUndoStackObject.position.x != stampContainerRect.localPosition.x
            || temporaryUndoStackObject.position.y != stampContainerRect.localPosition.y
            || temporaryUndoStackObject.containerScale != stampContainerRect.localScale
            || temporaryUndoStackObject.containerSize != stampContainerRect.sizeDelta
            || temporaryUndoStackObject.flipXY != stampImage.gameObject.transform.localScale
            || temporaryUndoStackObject.prevRotationZ != stampContainerRect.eulerAngles.z
            || temporaryUndoStackObject.sortOrder != SortingOrder)
        {
            Singleton<DrawerMain>.Instance.addToUndoStack(new UndoStackObject(stampContainer, UndoAction.ChangeStamp, temporaryUndoStackObject));
        }
    }

    public IEnumerator CreateUndoStackObjectAndSetAsLastSibling(bool pInstantiating)
    {
        Vector2 localPosition = stampContainerRect.localPosition;
        yield return null;

        // Newly instantiated stamps get no snapshot because their creation is already on the undo
        // stack.
        if (!pInstantiating)
        {
            temporaryUndoStackObject = new StampUndoStackObject(localPosition, stampContainerRect.localScale, stampContainerRect.sizeDelta, stampImage.gameObject.transform.localScale, stampContainerRect.eulerAngles.z, SortingOrder);
        }

        // SortingOrder was captured before this move to the top, so undo can restore the earlier
        // stacking.
        stampContainer.transform.SetAsLastSibling();
    }
    #endregion

    #region Setters

    public void ToggleToolset(bool pActive)
    {
        toolset.SetActive(pActive);
    }

    public void SetLoadedValues(float pX, float pY, float pW, float pH, float? pRZ, float? pFlipX, float? pFlipY, string pName, int pSortingOrder)
    {
        LoadedFromSave = true;
        stampImage.sprite = Singleton<StampManager>.Instance.GetSprite(pName);

        // A missing rotation loads as 0.
        stampContainerRect.eulerAngles = new Vector3(0, 0, pRZ ?? 0);
        stampContainerRect.localScale = Vector3.one;
        // A saved flip of -1 (the image's localScale sign) is stored as a flag and applied in
        // Start.
        flipXOnLoad = pFlipX == -1;
        flipYOnLoad = pFlipY == -1;
        stampContainerRect.position = new Vector3(pX, pY, -2);

        loadedSizeDelta = new Vector2(pW, pH);
        if (pRZ == null) //Indicating that it was created before rotation was implemented
        {
            // Example: with a screen height of 1000, the legacy size is multiplied by 2 * 1.5 = 3.
            loadedSizeDelta *= 2 * (1 + Screen.height / 2000f);
        }
    }

    public void SetDefaultValues(Vector3 pPosition, Sprite pSourceSprite)
    {
        stampImage.sprite = pSourceSprite;
        // false makes Start size the stamp from initialSize instead of loadedSizeDelta.
        LoadedFromSave = false;
        stampContainerRect.localScale = Vector3.one;
        stampContainerRect.position = pPosition;
    }
    #endregion
}
