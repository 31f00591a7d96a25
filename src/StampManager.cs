/*
 * Tracks which single stamp on the coloring page is in edit mode, spawns new stamps and builds the
 * palette of stamp templates at startup. Start runs three setup steps: it sizes the spawn grid
 * from the screen, scales the shared stamp container prefab's toolset before any instance exists,
 * and fills the palette from sprites under Resources, placing names listed in
 * Stamporder.sortedStamps first. InstantiateStamp clones the prefab, pushes a CreateStamp undo
 * entry and hands the new stamp to ActivateStampEditMode. That method first closes any previous
 * stamp through DeactivateStampEditMode, and the two methods set and clear stampInEditMode and
 * isStampInEditMode together.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using System.Linq;

public class StampManager : Singleton<StampManager>
{
    [SerializeField] private GameObject stampTemplatePrefab;
    [SerializeField] private RectTransform stampsPanel;
    [SerializeField] private StampDrawer stampDrawer;
    [SerializeField] private Toggle textButton;
    [SerializeField] private ShowSelectBar showSelectBar;
    [SerializeField] private Tracking tracking;
    [SerializeField] private ShowExtendBar showExtendBar;
    [SerializeField] private GameObject stampContainerPrefab;
    [SerializeField] private Transform stampContainerParent;

    /// <summary>
    /// The stamp whose toolset is open; null when no stamp is being edited.
    /// </summary>
    private StampObject stampInEditMode;
    private bool isStampInEditMode;
    /// <summary>
    /// Written by IsStampUnderRaycast on a hit and by the public setter; a miss leaves the previous
    /// value in place.
    /// </summary>
    private StampObject stampUnderRaycast;
    private Vector3 stampTemplateScale = new Vector3(0.8f, 0.8f, 0.8f);

    // Spawning
    private Vector2 spawnGridEdges = new Vector2(0.2f, 0.8f);
    /// <summary>
    /// Column (x) and row (y) of the next spawn cell, advanced by each GetNextPositionOnSpawnGrid
    /// call.
    /// </summary>
    private Vector2 stampSpawnIndex = Vector2.zero;
    private Vector2 maxStampsOnEachAxis = Vector2.zero;

    #region Properties
    /// <summary>
    /// The &amp;&amp; short-circuit means stampInEditMode is only dereferenced while the edit flag
    /// is set; dragging is blocked while a rotate/resize handle is held.
    /// </summary>
    public bool IsStampDragable   { get { return isStampInEditMode && !stampInEditMode.UsingRotateResizeTool; } }
    public Transform StampContainerParent { get { return stampContainerParent; } }
    public StampObject StampInEditMode      { get { return stampInEditMode; } private set { stampInEditMode = value; } }
    public bool IsStampInEditMode           { get { return isStampInEditMode; } private set { isStampInEditMode = value; } }
    public StampObject StampUnderRaycast    { get { return stampUnderRaycast; } set { stampUnderRaycast = value; } }
    #endregion

    /// <summary>
    /// The spawn grid must be sized before GetNextPositionOnSpawnGrid is used, and the prefab is
    /// adjusted here so every later instance inherits the toolset sizes.
    /// </summary>
    private void Start()
    {
        InitializeSpawnGrid();
        InitializeStampContainerPrefab();
        InitializeStampMothers();
    }

    #region Stamp Manipulation
    public void ActivateStampEditMode(StampObject pStamp, bool pInstantiating)
    {
        // The drawing is marked as needing a save even when the same stamp is re-selected and the
        // method returns early.
        Singleton<DrawerMain>.Instance.BoolSaveNecessary = true;

        if (stampInEditMode == pStamp)
        {
            return;
        }

        // Either the flag or a leftover reference is enough to close the previous stamp, which
        // records its pending undo change before the new one takes over.
        if (isStampInEditMode || stampInEditMode)
        {
            DeactivateStampEditMode();
        }
        stampInEditMode = pStamp;
        // The coroutine waits a frame and then moves the stamp to the last sibling; pInstantiating
        // true skips the change snapshot because InstantiateStamp already pushed a CreateStamp
        // entry.
        StartCoroutine(stampInEditMode.CreateUndoStackObjectAndSetAsLastSibling(pInstantiating));
        stampInEditMode.ToggleToolset(true);
        isStampInEditMode = true;
    }

    /// <summary>
    /// The order matters: KeepUndoStackObject compares the snapshot to the current state before the
    /// handle is released and the toolset hidden. pTappedGreenButtonInToolset suppresses the
    /// generic log because StampObject.DeactivateEditMode logs its own message.
    /// </summary>
    public void DeactivateStampEditMode(bool pTappedGreenButtonInToolset = false)
    {
        if (stampInEditMode)
        {
            stampInEditMode.KeepUndoStackObject();
            stampInEditMode.OnReleaseStampRotateResizeHandle();
            stampInEditMode.ToggleToolset(false);
            stampInEditMode.DoDeselectAnimation();
            if (!pTappedGreenButtonInToolset) Singleton<Tracking>.Instance.logStampAction("Stamp was Deactivated");
        }
        // Both fields are cleared even when no stamp was in edit mode.
        stampInEditMode = null;
        isStampInEditMode = false;
    }

    // Called by a drawer manager
    public void DeactivateEditModeIfClickedOnNonUIObject()
    {
        // Raycasts through every EventSystem raycaster at the pointer; edit mode ends only when
        // nothing at all is hit.
        PointerEventData pointerData = new PointerEventData(EventSystem.current)
        {
            position = Input.mousePosition
        };

        List<RaycastResult> results = new List<RaycastResult>();

        EventSystem.current.RaycastAll(pointerData, results);
        if (results.Count == 0)
        {
            DeactivateStampEditMode();
        }
    }

    // Used when loading a new Coloringpage
    public void ClearObjects()
    {
        StampObject childStamp = null;
        // Destroy takes effect at the end of the frame, so childCount and the child indices stay
        // stable while this loop runs.
        for (int i = 0; i < stampContainerParent.childCount; i++)
        {
            childStamp = stampContainerParent.GetChild(i).gameObject.GetComponent<StampObject>();
            if (childStamp != null)
            {
                // Unsubscribing first keeps zoom changes from reaching stamps that are about to be
                // destroyed.
                Singleton<ZoomContainer>.Instance.OnZoomChanged -= childStamp.OnZoomContainerChanged;
                Destroy(childStamp.gameObject);
            }
        }
    }

    // These are used so that the stamp under the finger moves and not end up somewhere else
    public void SetPosition(Vector3 pPosition)
    {
        if (stampInEditMode)
        {
            // true makes the stamp apply the finger-to-centre offset stored in OnClickStampObject,
            // so the grabbed point stays under the finger.
            stampInEditMode.SetStampContainerPosition(pPosition, true);
        }
    }

    public void InstantiateStamp(Sprite sourceSprite, Vector3 pPosition)
    {
        // Vector3.zero means no position was given, so a stamp can't be placed exactly at the
        // origin; such calls fall back to the spawn grid.
        bool hasGivenPosition = pPosition != Vector3.zero;
        StampObject newActiveStamp = Instantiate(stampContainerPrefab, stampContainerParent).GetComponent<StampObject>();
        newActiveStamp.SetDefaultValues(!hasGivenPosition ? GetNextPositionOnSpawnGrid() : pPosition, sourceSprite);
        // The CreateStamp entry is pushed before activation, and activation receives true so no
        // ChangeStamp snapshot is taken for the new stamp.
        Singleton<DrawerMain>.Instance.addToUndoStack(new UndoStackObject(newActiveStamp.gameObject, UndoAction.CreateStamp));
        ActivateStampEditMode(newActiveStamp, true);
    }

    /// <summary>
    /// Loaded stamps get no undo entry and are not put into edit mode; SetLoadedValues only stores
    /// values that the stamp applies in its own Start.
    /// </summary>
    public void InstantiateStamp(StampSaveObject pStamp)
    {
        StampObject loadedStampObject = Instantiate(stampContainerPrefab, stampContainerParent).GetComponent<StampObject>();
        loadedStampObject.SetLoadedValues(pStamp.posX, pStamp.posY, pStamp.width, pStamp.height, pStamp.rotZ, pStamp.flipX, pStamp.flipY, pStamp.spriteName, pStamp.sortingOrder);
    }
    #endregion

    #region Spawning
    /// <summary>
    /// Columns are centred on the screen and rows stack downward from two thirds of the height.
    /// Example, 1000x800 screen: cell 80, 7 columns, cell (0,0) gives x = 500 - 280 + 0 + 40 = 260
    /// and y = 532 + 80 = 612 (Screen.height / 3 is integer division, 266). Row 1 gives y 532 and
    /// row 2 gives y 452.
    /// </summary>
    public Vector3 GetNextPositionOnSpawnGrid()
    {
        float spawnCellSize = Screen.height * 0.1f;
        Vector3 spawnPosition = new Vector3(
                                  Screen.width / 2f - maxStampsOnEachAxis.x * spawnCellSize / 2 + stampSpawnIndex.x * spawnCellSize + spawnCellSize / 2,
                                  Screen.height / 3 * 2 + (spawnCellSize - stampSpawnIndex.y * spawnCellSize),
                                  -2
                                 );

        // With a row limit of 2, the > check lets rows 0, 1 and 2 be used before the index wraps
        // back to the first cell.
        stampSpawnIndex.x++;
        if (stampSpawnIndex.x >= maxStampsOnEachAxis.x)
        {
            stampSpawnIndex.x = 0;
            stampSpawnIndex.y++;
            if (stampSpawnIndex.y > maxStampsOnEachAxis.y)
            {
                stampSpawnIndex = Vector2.zero;
            }
        }

        return spawnPosition;
    }

    /// <summary>
    /// The next stamp spawns again at the first cell of the top row.
    /// </summary>
    public void ResetStampSpawnGrid()
    {
        stampSpawnIndex = Vector2.zero;
    }
    #endregion

    #region Booleans
    /// <summary>
    /// The first result on the "Stamp" layer wins. Its StampObject is looked up on the hit object's
    /// parent, so the hit must be a direct child of the stamp's GameObject.
    /// </summary>
    public bool IsStampUnderRaycast()
    {
        PointerEventData pointerData = new PointerEventData(EventSystem.current)
        {
            position = Input.mousePosition
        };

        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointerData, results);

        foreach (RaycastResult resultsElement in results)
        {
            if (resultsElement.gameObject.layer == LayerMask.NameToLayer("Stamp"))
            {
                stampUnderRaycast = resultsElement.gameObject.transform.parent.gameObject.GetComponent <StampObject>();
                return true;
            }
        }

        return false;
    }
    #endregion

    #region Initialization
    // Sets the size of the plus handles and offsets the node's positions with it taking the size discrepancy into account
    // The discrepancy is caused by canvas scaling when using an iPad, which changes both the height of the ToolsetHandles and the navigation nodes' positions
    private void InitializeStampContainerPrefab()
    {
        const float displayPortSize = 3.6f;    // The diagonal display size of an example device with a height of 800 pixels
        const float historicResolution = 10;   // The device resolution on the device used to develop the app

        const float minHandleSizeFactor = 0.05f;    // handle Size / screen's height
        const float maxHandleSizeFactor = 0.08f;

        // Magnifying screen resolution to some "historic screen"
        float magnifiedResolution = new Vector2(Screen.height, Screen.width).magnitude / Screen.dpi;
        // Clamping the magnified resolution between min & max evolution, gives a sizeFactor in the range between minHandleSizeFactor and maxHandleSizeFactor
        float sizeFactor = Mathf.Clamp(minHandleSizeFactor + (historicResolution - magnifiedResolution) * (maxHandleSizeFactor-minHandleSizeFactor) / (historicResolution - displayPortSize),minHandleSizeFactor,maxHandleSizeFactor);

        float handleSize = Screen.height * sizeFactor;

        // This edits the prefab itself, not an instance, so stamps instantiated afterwards inherit
        // these values.
        StampObject stampObject = stampContainerPrefab.GetComponent<StampObject>();
        // The toolset rect extends this many units beyond the stamp container on every side.
        const int nodeOffset = 30;

        
        stampObject.ToolsetRect.offsetMax = new Vector2(nodeOffset, nodeOffset);
        stampObject.ToolsetRect.offsetMin = new Vector2(-nodeOffset, -nodeOffset);

        // Screens up to 800 pixels high shrink the toolset in proportion, with 0.5 as the floor
        // (400 or less). Example: a height of 600 gives 0.75, so the anchors become -0.25..1.25 to
        // widen the rect as its scale drops.
        float canvasFactor = 1;
        const float NODE_TOOLSET_SWITCH = 800;
        if(Screen.height <= NODE_TOOLSET_SWITCH)
        {
             canvasFactor = Mathf.Clamp(Screen.height / NODE_TOOLSET_SWITCH, 0.5f, 1);
        }
        stampObject.ToolsetRect.localScale = Vector3.one * canvasFactor;
        stampObject.ToolsetRect.anchorMin = new Vector2(-1+canvasFactor, -1 + canvasFactor);
        stampObject.ToolsetRect.anchorMax = new Vector2(2-canvasFactor, 2 - canvasFactor);

        for (int i = 0; i < stampObject.ToolsetHandles.Length; i++)
        {
            // Dividing by canvasFactor cancels the toolset's localScale, so each handle still ends
            // up handleSize pixels wide.
            stampObject.ToolsetHandles[i].sizeDelta = new Vector2(handleSize, handleSize)/canvasFactor;
        }
    }

    /// <summary>
    /// Example, 1000x800 screen: edges become 200..800, and 600 / 80 = 7.5 truncates to 7 columns.
    /// Rows are fixed at 2. With zero columns, each spawn call moves to a new row in the same
    /// centre column.
    /// </summary>
    private void InitializeSpawnGrid()
    {
        spawnGridEdges *= Screen.width;
        maxStampsOnEachAxis = new Vector2((int)((spawnGridEdges.y - spawnGridEdges.x) / (Screen.height * 0.1f)),2);
    }

    /// <summary>
    /// Looks for a palette entry named after the sprite (InitializeStampMothers names entries that
    /// way) and reads the first child's Image. Any exception, such as no such object
    /// (GameObject.Find only returns active objects), falls back to the Deprecated sheet. If that
    /// sheet has no match, First throws and the exception reaches the caller.
    /// </summary>
    public Sprite GetSprite(string pSpriteName)
    {
        Sprite sprite = null;

        try
        {
            sprite = GameObject.Find(pSpriteName).transform.GetChild(0).gameObject.GetComponent<Image>().sprite;
        }
        catch
        {
            sprite = Resources.LoadAll<Sprite>("Stampsheet/Deprecated").Where(s => s.name == pSpriteName).First();
        }
        return sprite;
    }

    private void InitializeStampMothers()
    {
        GameObject currentStamp;
        Sprite sprite;
        bool firstStampActivated = false;
        Dictionary<string, bool> loadedPool = new Dictionary<string, bool>();
        UnityEngine.Object[] themeStamps = Resources.LoadAll("Stampsheet/Theme");
        UnityEngine.Object[] commonStamps = Resources.LoadAll("Stampsheet/Common");

        // Theme assets come first, then Common, which fixes the order for sprites that are not
        // listed in the sorted names.
        UnityEngine.Object[] stamps = new UnityEngine.Object[commonStamps.Length + themeStamps.Length];
        for (int i = 0; i < themeStamps.Length; i++) { stamps[i] = themeStamps[i]; }
        for (int i = 0; i < commonStamps.Length; i++) { stamps[i + themeStamps.Length] = commonStamps[i]; }

        // One 0.8-scaled square cell per loaded object is reserved, counting objects that are not
        // sprites even though the loops skip them.
        stampsPanel.offsetMax = new Vector2((stamps.Length * stampsPanel.rect.height) * 0.8f, stampsPanel.rect.height);

        // Each sorted name scans every loaded asset, so the cost is names times assets. A sprite
        // name matched twice here makes loadedPool.Add throw an ArgumentException.
        for (int sortedIndex = 0; sortedIndex < Stamporder.sortedStamps.Length; sortedIndex++)
        {
            // Activate stamps in the order provided by the stamp sorter
            foreach (UnityEngine.Object stamp in stamps)
            {
                if (stamp.GetType() == typeof(Sprite) && stamp.name == Stamporder.sortedStamps[sortedIndex])
                {
                    currentStamp = Instantiate(stampTemplatePrefab);
                    currentStamp.name = stamp.name;
                    sprite = stamp as Sprite;
                    currentStamp.transform.GetChild(0).gameObject.GetComponent<Image>().sprite = sprite;
                    currentStamp.transform.SetParent(stampsPanel);
                    currentStamp.SetActive(true);
                    currentStamp.GetComponent<RectTransform>().localScale = stampTemplateScale;
                    loadedPool.Add(sprite.name, true);
                    // Only the first entry created is switched on and becomes the StampDrawer's
                    // template.
                    if (!firstStampActivated)
                    {
                        // As in the second loop, the first item's Toggle is turned on.
                        currentStamp.GetComponent<Toggle>().isOn = true;
                        stampDrawer.StampTemplate = currentStamp;
                        firstStampActivated = true;

                    }
                }
            }
        }

        // The second pass appends sprites missing from the sorted list, in Theme-then-Common
        // order; it only selects the first entry if the first pass created none.
        foreach (UnityEngine.Object stamp in stamps)
        {
            if (stamp.GetType() == typeof(Sprite) && !loadedPool.ContainsKey(stamp.name))
            {
                currentStamp = Instantiate(stampTemplatePrefab);
                currentStamp.name = stamp.name;
                sprite = stamp as Sprite;

                currentStamp.transform.GetChild(0).gameObject.GetComponent<Image>().sprite = sprite;
                currentStamp.transform.parent = stampsPanel.transform;
                currentStamp.SetActive(true);
                currentStamp.GetComponent<RectTransform>().localScale = stampTemplateScale;
                if (!firstStampActivated)
                {
                    // On the first run, set the current stamp as the stampTemplate to activate the first
                    currentStamp.GetComponent<Toggle>().isOn = true;
                    stampDrawer.StampTemplate = currentStamp;
                    firstStampActivated = true;

                }
            }
        }
    }
    #endregion
}
