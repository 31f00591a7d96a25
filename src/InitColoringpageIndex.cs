/*
 * Builds and updates the coloring page index and the saved drawings gallery of a Unity UI. At
 * Start it reads panel sizes, then either sorts pages into category panels cloned from a template
 * or fills one list. In both cases the user's created designs, found as "_thumb" files through
 * SaveLoad, come before built-in sprites loaded from Resources, and release-day batches are hidden
 * or flagged as new using DayTool. Saved drawings load later in a coroutine started by
 * LoadSavedThumbsAfter, and other classes add, reorder or delete thumbnails through the public
 * methods. Category navigation slides panels with DOTween anchor tweens, using anchors captured in
 * Start and the activeCategory shared by OpenCategory and GoToCategoryOverview.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public class InitColoringpageIndex : Singleton<InitColoringpageIndex>
{
    /// <summary>
    /// Key and title of the category that holds user-created designs; the same string is passed to
    /// CategoryThumbnail as its name.
    /// </summary>
    private const string myDesignsCategoryName = "My Designs";
    private const string newColoringPagesCategoryName = "New";
	private static InitColoringpageIndex _instance;

    [SerializeField]
    private GameObject CleanColoringpagePanel;
    [SerializeField]
    private GameObject CategoryOverviewPanel;
    [SerializeField]
    private GameObject CategoryOverviewSlider;
    [SerializeField]
    private GameObject ClearColoringpageLayoutGroup;
	[SerializeField]
	private GameObject SavedDrawingsLayoutGroup;
    [SerializeField]
    private GameObject CategoryOverviewLayoutGroup;
    [SerializeField]
    private GameObject ClearColoringpagePrefab;
	[SerializeField]
	private GameObject SavedDrawingPrefab;
    [SerializeField]
    private GameObject CategoryThumbPrefab;
	[SerializeField]
	private GameObject sliderSavedDrawings;
    [SerializeField]
    private GameObject ClearColoringPagesContainer;
    [SerializeField]
    private GameObject BackButton;
	
	/// <summary>
	/// Read from the parents' sizeDelta in Start; the width scales thumbnail heights in the
	/// non-simple theme.
	/// </summary>
	private float coloringpagePanelHeight;
	private float coloringpagePanelWidth;
    private float savedPageThumbWidth;
	/// <summary>
	/// Every asset under Resources/ColoringPagesSheet, kept after loading; the page lists take only
	/// its Sprite entries.
	/// </summary>
	private UnityEngine.Object[] coloringPageResources;
	private Texture2D currentTexture;
	private Sprite currentSprite;
    [SerializeField]
    private GameObject SavedDrawingsScrollBox;
	[SerializeField]
	private GameObject LoadingIndicator;
    [SerializeField]
    private ScrollRect SavedDraweingsScrollRect;
    [SerializeField]
    private ScrollRect CleanColoringPagesScrollRect;
	
	/// <summary>
	/// Filled only by the one-list path: created designs newest first, then sortedColoringPages,
	/// then the remaining sprites.
	/// </summary>
	private List<Sprite> listColoringPageResources = new List<Sprite>();
	/// <summary>
	/// Keyed by page name across every panel; a repeated name replaces the entry, so only the
	/// latest thumbnail with that name is reachable here.
	/// </summary>
	private Dictionary<string, GameObject> coloringThumbNails = new Dictionary<string, GameObject>();
	private Dictionary<string, GameObject>  savedDrawingThumbnails = new Dictionary<string, GameObject>();
    /// <summary>
    /// Both dictionaries are keyed by category name and filled together in addCategory, so a key in
    /// one is also in the other.
    /// </summary>
    private Dictionary<string, GameObject> categoryPanels = new Dictionary<string, GameObject>();
    private Dictionary<string, GameObject> categoryThumbnails = new Dictionary<string, GameObject>();
	private string savedDrawingName, filename;
    /// <summary>
    /// Set by OpenCategory and read by GoToCategoryOverview to know which panel to slide back out.
    /// </summary>
    private string activeCategory;
	private bool savedDrawingsLoaded;
	/// <summary>
	/// Stays set once the coroutine starts, so with savedDrawingsLoaded it keeps a load from
	/// starting twice.
	/// </summary>
	private Coroutine savedThumbsLoading;
    private bool isCategoryOpen;
    /// <summary>
    /// Anchors of the overview panel as laid out in the scene; both the overview and the category
    /// panels tween back to these values.
    /// </summary>
    private Vector2 categoryPanelVisibleAnchorPositionMax;
    private Vector2 categoryPanelVisibleAnchorPositionMin;
    /// <summary>
    /// Used as localScale after each SetParent and, converted to a Vector2 (1, 1), as panel
    /// offsets.
    /// </summary>
    private Vector3 unitVector = new Vector3(1.0f, 1.0f, 1.0f);

    /// <summary>
    /// Finds the scene object with FindObjectOfType on first use and caches it in _instance; if
    /// none exists it returns null and searches again next time.
    /// </summary>
    public static InitColoringpageIndex instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<InitColoringpageIndex>();
            }
            return _instance;
        }
    }

	public float ColoringpagePanelHeight
	{
		get {return coloringpagePanelHeight; }
	}

	public UnityEngine.Object[] ColoringPageResources
	{
		get {return coloringPageResources; }
	}

	public List<Sprite> ListColoringPageResources
	{
		get {return listColoringPageResources; }
	}

	public bool SavedDrawingsLoaded
	{
		get { return savedDrawingsLoaded; }
	}

    public bool IsCategoryOpen
    {
        get { return isCategoryOpen; }
    }

    void Start()
    {
        // These sizes must be read before loading, since addCategory and AddColoringPageThumbnail
        // use coloringpagePanelWidth for thumbnail heights.
        coloringpagePanelHeight = ClearColoringpageLayoutGroup.transform.parent.GetComponent<RectTransform>().sizeDelta.y;
        coloringpagePanelWidth = ClearColoringpageLayoutGroup.transform.parent.GetComponent<RectTransform>().sizeDelta.x;      
        savedPageThumbWidth = SavedDrawingsLayoutGroup.transform.parent.GetComponent<RectTransform>().sizeDelta.x;

        if(SettingsTheme.UseCategories)
        {
            loadColoringPagesInCategories();
        }
        else
        {
            loadColoringPagesInOneList();
            // Only the single list is shown here; in category mode loadColoringPagesInCategories
            // sets panel visibility itself.
            CleanColoringpagePanel.SetActive(true);
        }          

        if (SettingsTheme.UseCategories)
        {
            // Captured after the category panels exist; OpenCategory and GoToCategoryOverview move
            // panels relative to these anchors, so they must be set before either runs.
            categoryPanelVisibleAnchorPositionMax = CategoryOverviewPanel.GetComponent<RectTransform>().anchorMax;
            categoryPanelVisibleAnchorPositionMin = CategoryOverviewPanel.GetComponent<RectTransform>().anchorMin;
        }
    }

    private void loadColoringPagesInCategories()
    {
        // Maps created file names to dates; sorting descending puts the newest design first in My
        // Designs.
        Dictionary<String, System.DateTime> createdFiles = Singleton<SaveLoad>.Instance.getCreatedColoringpageFileNames();

        if (createdFiles.Count > 0)
        {
            Texture2D texture;
            Sprite sprite;
            KeyValuePair<String, System.DateTime>[] sortedValues = createdFiles.OrderByDescending(p => p.Value).ToArray();
            foreach (KeyValuePair<String, System.DateTime> p in sortedValues)
            {
                // Only thumbnail files become entries; other created files in the map are skipped.
                if (p.Key.Contains("_thumb"))
                {
                    texture = Singleton<SaveLoad>.Instance.GetTextureFromDisk(p.Key);
                    sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));

                    if (!categoryPanels.ContainsKey(myDesignsCategoryName))
                    {
                        // The first design met, which is the newest, becomes the category's cover
                        // image.
                        addCategory(myDesignsCategoryName, sprite);
                    }

                    if(SettingsTheme.IsSimpleTheme)
                    {
                        // Dropping the last ten characters strips "_thumb.png", the suffix
                        // AddCreatedMandalaToIndex reads, so "x_thumb.png" is listed as "x".
                        // Thumbnails go into child 1 of the cloned panel in the simple theme and
                        // child 2 otherwise.
                        AddColoringPageThumbnail(sprite, p.Key.Substring(0, p.Key.Length - 10), categoryPanels[myDesignsCategoryName].transform.GetChild(1).gameObject, true);
                    }
                    else
                    {
                        AddColoringPageThumbnail(sprite, p.Key.Substring(0, p.Key.Length - 10), categoryPanels[myDesignsCategoryName].transform.GetChild(2).gameObject, true);
                    }
                }
            }
        }

        coloringPageResources = Resources.LoadAll("ColoringPagesSheet/");
        // Walks the theme's page-to-category map; pages whose batch is not yet released are left
        // out entirely.
        foreach (KeyValuePair<string, string> kvp in SettingsTheme.ColoringPagesInCategory)
        {
            if (!isColoringPageStillBlocked(kvp.Key))
            {
                foreach (UnityEngine.Object o in coloringPageResources)
                {
                    // Matches by asset name; only sprites that pass the small-screen filter are
                    // used.
                    if (o is Sprite && o.name == kvp.Key && IsColoringPageSuitableForDevice(o.name))
                    {
                        // A page still within its new window goes only to the New category, not to
                        // its own category.
                        if(isColoringPageNew(o.name))
                        {
                            if (!categoryPanels.ContainsKey(newColoringPagesCategoryName))
                            {
                                addCategory(newColoringPagesCategoryName, o as Sprite);
                                // New is moved to the front of the overview when it is created.
                                categoryThumbnails[newColoringPagesCategoryName].transform.SetAsFirstSibling();
                            }

                            if (SettingsTheme.IsSimpleTheme)
                            {
                                AddColoringPageThumbnail(o as Sprite, o.name, categoryPanels[newColoringPagesCategoryName].transform.GetChild(1).gameObject, false);
                            }
                            else
                            {
                                AddColoringPageThumbnail(o as Sprite, o.name, categoryPanels[newColoringPagesCategoryName].transform.GetChild(2).gameObject, false);
                            }
                        }
                        else
                        {
                            if (!categoryPanels.ContainsKey(kvp.Value))
                            {
                                addCategory(kvp.Value, o as Sprite);
                            }

                            if (SettingsTheme.IsSimpleTheme)
                            {
                                AddColoringPageThumbnail(o as Sprite, o.name, categoryPanels[kvp.Value].transform.GetChild(1).gameObject, false);
                            }
                            else
                            {
                                AddColoringPageThumbnail(o as Sprite, o.name, categoryPanels[kvp.Value].transform.GetChild(2).gameObject, false);
                            }
                        }

                        // Only the first matching sprite is used for each map entry.
                        break;
                    }
                }
            }
        }

        // Categories start on the overview; the template panel stays hidden because addCategory
        // clones it.
        CategoryOverviewPanel.SetActive(true);
        CleanColoringpagePanel.SetActive(false);

        setStatusGalleryButton();

        Resources.UnloadUnusedAssets();
    }

    private void addCategory(string name, Sprite thumbSprite)
    {
        int ImageIndex = 0;
        // The thumbnail carries the category name it opens, and its first child shows the cover
        // sprite.
        categoryThumbnails[name] = Instantiate(CategoryThumbPrefab);
        categoryThumbnails[name].transform.GetChild(ImageIndex).GetComponent<Image>().sprite = thumbSprite;
        categoryThumbnails[name].GetComponent<CategoryThumbnail>().CategoryName = name;
        categoryThumbnails[name].transform.SetParent(CategoryOverviewLayoutGroup.transform);
        categoryThumbnails[name].SetActive(true);
        categoryThumbnails[name].GetComponent<RectTransform>().localScale = unitVector;
        if(!SettingsTheme.IsSimpleTheme)
        {
            // Keeps the cover's aspect ratio at panel width: a sprite 800 wide and 600 tall with a
            // width of 1000 gets 600 / 800 * 1000 = 750.
            categoryThumbnails[name].GetComponent<LayoutElement>().minHeight = thumbSprite.rect.height / thumbSprite.rect.width * coloringpagePanelWidth;
        }         

        // Each category gets its own clone of the template panel in the shared container, kept
        // inactive until OpenCategory.
        categoryPanels[name] = Instantiate(CleanColoringpagePanel);
        categoryPanels[name].name = name;
        categoryPanels[name].transform.SetParent(ClearColoringPagesContainer.transform);
        if (SettingsTheme.IsSimpleTheme)
        {          
            // The Vector3 converts to a Vector2 (1, 1), so both offsets become one unit.
            categoryPanels[name].GetComponent<RectTransform>().offsetMax = unitVector;
            categoryPanels[name].GetComponent<RectTransform>().offsetMin = unitVector;          
        }
        else
        {
            // SetParent keeps world position by default, so the template's offsets and the unit
            // scale are applied again to the clone.
            categoryPanels[name].GetComponent<RectTransform>().offsetMax = CleanColoringpagePanel.GetComponent<RectTransform>().offsetMax;
            categoryPanels[name].GetComponent<RectTransform>().offsetMin = CleanColoringpagePanel.GetComponent<RectTransform>().offsetMin;
        }

        categoryPanels[name].GetComponent<RectTransform>().localScale = unitVector;
        categoryPanels[name].SetActive(false);
    }

    /// <summary>
    /// Slides the overview out to the left and the category panel in from the right over half a
    /// second; names not added through addCategory throw here.
    /// </summary>
    public void OpenCategory(string name)
    {
        // Activated before the tween so it is visible while sliding; the overview slider stays
        // hidden until the overview returns.
        categoryPanels[name].SetActive(true);
        CategoryOverviewSlider.SetActive(false);      

        // Both overview anchors move to x = -1.2, left of the parent in normalized anchor units.
        CategoryOverviewPanel.GetComponent<RectTransform>().DOAnchorMax(new Vector2(-1.2f, categoryPanelVisibleAnchorPositionMax.y), 0.5f);
        CategoryOverviewPanel.GetComponent<RectTransform>().DOAnchorMin(new Vector2(-1.2f, categoryPanelVisibleAnchorPositionMin.y), 0.5f);

        // Starts 1.2 to the right of the resting anchors: with rest x values 0 and 1 it begins at
        // 1.2 and 2.2 and tweens back to 0 and 1. The back button appears only when the min tween
        // completes.
        categoryPanels[name].GetComponent<RectTransform>().anchorMax = new Vector2(categoryPanelVisibleAnchorPositionMax.x + 1.2f, categoryPanelVisibleAnchorPositionMax.y);
        categoryPanels[name].GetComponent<RectTransform>().anchorMin = new Vector2(categoryPanelVisibleAnchorPositionMin.x + 1.2f, categoryPanelVisibleAnchorPositionMin.y);
        categoryPanels[name].GetComponent<RectTransform>().DOAnchorMax(categoryPanelVisibleAnchorPositionMax, 0.5f);
        categoryPanels[name].GetComponent<RectTransform>().DOAnchorMin(categoryPanelVisibleAnchorPositionMin, 0.5f).OnComplete(EnableBackButtonOnCategory);
        
        activeCategory = name;
        isCategoryOpen = true;
    }

    public void GoToCategoryOverview()
    {
        // Does nothing when categories are off or none is open, so a second call has no effect.
        if(SettingsTheme.UseCategories && isCategoryOpen)
        {
            // The overview slider comes back only once the overview has slid back.
            CategoryOverviewPanel.GetComponent<RectTransform>().DOAnchorMax(categoryPanelVisibleAnchorPositionMax, 0.5f).OnComplete(EnableSliderOfCategoryOverview);
            CategoryOverviewPanel.GetComponent<RectTransform>().DOAnchorMin(categoryPanelVisibleAnchorPositionMin, 0.5f);

            // The category slides back to its start position 1.2 to the right but stays active;
            // the back button hides at once, before the tweens finish.
            categoryPanels[activeCategory].GetComponent<RectTransform>().DOAnchorMax(new Vector2(categoryPanelVisibleAnchorPositionMax.x + 1.2f, categoryPanelVisibleAnchorPositionMax.y), 0.5f);
            categoryPanels[activeCategory].GetComponent<RectTransform>().DOAnchorMin(new Vector2(categoryPanelVisibleAnchorPositionMin.x + 1.2f, categoryPanelVisibleAnchorPositionMin.y), 0.5f);
            DisableBackButtonOnCategory();

            isCategoryOpen = false;            
        }
    }

    private void EnableSliderOfCategoryOverview()
    {
        CategoryOverviewSlider.SetActive(true);
    }

    private void EnableBackButtonOnCategory()
    {
        BackButton.SetActive(true);
    }

    private void DisableBackButtonOnCategory()
    {
        BackButton.SetActive(false);
    }

    private void loadColoringPagesInOneList()
    {
        Texture2D texture;

        Dictionary<String, System.DateTime> createdFiles = Singleton<SaveLoad>.Instance.getCreatedColoringpageFileNames();
        // Newest created designs come first in the list.
        KeyValuePair<String, System.DateTime>[] sortedValues = createdFiles.OrderByDescending(p => p.Value).ToArray();
        foreach (KeyValuePair<String, System.DateTime> p in sortedValues)
        {
            if (p.Key.Contains("_thumb"))
            {
                texture = Singleton<SaveLoad>.Instance.GetTextureFromDisk(p.Key);
                listColoringPageResources.Add(Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)));
                // Names the sprite without the ten-character "_thumb.png" suffix so the Exists
                // check below and the thumbnail lookups use the page name.
                listColoringPageResources[listColoringPageResources.Count - 1].name = p.Key.Substring(0, p.Key.Length - 10);
            }
        }

        coloringPageResources = Resources.LoadAll("ColoringPagesSheet/");
        // Follows the theme's sorted order; a sorted name with no matching suitable sprite is
        // skipped.
        for (int i = 0; i < SettingsTheme.sortedColoringPages.Length; i++)
        {
            foreach (UnityEngine.Object o in coloringPageResources)
            {
                if (o is Sprite && o.name == SettingsTheme.sortedColoringPages[i] && IsColoringPageSuitableForDevice(o.name))
                {
                    listColoringPageResources.Add(o as Sprite);
                    break;
                }
            }
        }

        foreach (UnityEngine.Object resource in coloringPageResources)
        {
            // On screens shorter than smallScreenHeight, appending stops at the page cap, also
            // when the designs and sorted pages already reach past it.
            if (listColoringPageResources.Count >= SettingsTheme.maxColoringPagesOnSmallScreenHeight && SettingsTheme.smallScreenHeight > Screen.height)
            {
                break;
            }
            // Remaining sprites are appended in load order, skipping any name already in the list.
            if (resource.GetType() == typeof(Sprite) && !listColoringPageResources.Exists(x => x.name == resource.name) && IsColoringPageSuitableForDevice(resource.name))
            {
                listColoringPageResources.Add(resource as Sprite);
            }
        }

        // Index of newColoringPageIndicator in thumbnails
        int IndexNewIndicator = 1;

        if (SettingsTheme.IsSimpleTheme)
        {
            // Index of newColoringPageIndicator in thumbnails
            IndexNewIndicator = 2;
        }

        foreach (Sprite SpriteColoringPage in listColoringPageResources)
        {            
            // Blocked pages stay in the list but get no thumbnail.
            if (!isColoringPageStillBlocked(SpriteColoringPage.name))
            {
                // A page counts as a created mandala when its name starts with the created clean
                // page subdirectory name.
                AddColoringPageThumbnail(SpriteColoringPage, SpriteColoringPage.name, ClearColoringpageLayoutGroup, SpriteColoringPage.name.StartsWith(Singleton<SaveLoad>.Instance.SubDirectoryCreatedMandalaCleanPage));
                // The new indicator shows only for batch pages within their new window; the
                // blocked check above has already skipped unreleased ones.
                if(SettingsTheme.ColoringPagesInBatch.ContainsKey(SpriteColoringPage.name) && isColoringPageNew(SpriteColoringPage.name))
                {
                    coloringThumbNails[SpriteColoringPage.name].transform.GetChild(IndexNewIndicator).gameObject.SetActive(true);
                }
            }
        }

        setStatusGalleryButton();
        Resources.UnloadUnusedAssets();
    }

    private void AddColoringPageThumbnail(Sprite thumbSprite, string name, GameObject parentObject, bool isCreatedMandala)
    {
        int ImageIndex = 0;

        // Replaces any earlier entry with the same name; the new object is parented under the
        // given layout group.
        coloringThumbNails[name] = Instantiate(ClearColoringpagePrefab);
        coloringThumbNails[name].transform.GetChild(ImageIndex).GetComponent<Image>().sprite = thumbSprite;
        coloringThumbNails[name].GetComponent<ColoringPageThumbnail>().ColoringPageName = name;
        coloringThumbNails[name].transform.SetParent(parentObject.transform);
        coloringThumbNails[name].SetActive(true);
        coloringThumbNails[name].GetComponent<RectTransform>().localScale = unitVector;
        // Created mandalas get a delete button and are never locked by the branch below.
        coloringThumbNails[name].GetComponent<ColoringPageThumbnail>().IsCreatedMandala = isCreatedMandala;
        if(!SettingsTheme.IsSimpleTheme)
        {
            coloringThumbNails[name].GetComponent<LayoutElement>().minHeight = thumbSprite.rect.height / thumbSprite.rect.width * coloringpagePanelWidth;
        }          

        if (isCreatedMandala)
        {
            coloringThumbNails[name].GetComponent<ColoringPageThumbnail>().SetDeleteButtonForCreatedMandala();
        }

        // Locking applies only when the store mode is not ads-only and premium is not bought;
        // otherwise IsLocked keeps the prefab's value.
        if (Singleton<ColoringPageStore>.Instance.ActiveStoreMode != StoreMode.AddsOnly && !Singleton<ColoringPageStore>.Instance.IsPremiumBought)
        {
            if (!SettingsTheme.unlockedColoringPages.Contains(name) && !isCreatedMandala)
            {
                coloringThumbNails[name].GetComponent<ColoringPageThumbnail>().IsLocked = true;
            }
            else
            {
                coloringThumbNails[name].GetComponent<ColoringPageThumbnail>().IsLocked = false;
            }
        } 
    }

    public void AddCreatedMandalaToIndex(string name)
    {
        // Adds one created design at runtime; its "_thumb.png" must already be on disk, since the
        // texture's size feeds Sprite.Create.
        Texture2D texture = Singleton<SaveLoad>.Instance.GetTextureFromDisk(name + "_thumb.png");
        Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));

        if (SettingsTheme.UseCategories)
        {
            if (!categoryPanels.ContainsKey(myDesignsCategoryName))
            {
                // After both calls New ends up first and My Designs second in the overview.
                addCategory(myDesignsCategoryName, sprite);
                categoryThumbnails[myDesignsCategoryName].transform.SetAsFirstSibling();
                if (categoryPanels.ContainsKey(newColoringPagesCategoryName))
                {
                    categoryThumbnails[newColoringPagesCategoryName].transform.SetAsFirstSibling();
                }
            }
            else
            {
                // If My Designs already exists, the newest design becomes its cover.
                categoryThumbnails[myDesignsCategoryName].transform.GetChild(0).GetComponent<Image>().sprite = sprite;
            }

            if (SettingsTheme.IsSimpleTheme)
            {
                AddColoringPageThumbnail(sprite, name, categoryPanels[myDesignsCategoryName].transform.GetChild(1).gameObject, true);
            }
            else
            {
                AddColoringPageThumbnail(sprite, name, categoryPanels[myDesignsCategoryName].transform.GetChild(2).gameObject, true);
            }

            // The newest design is shown first inside its panel.
            coloringThumbNails[name].transform.SetAsFirstSibling();
        }
        else
        {
            AddColoringPageThumbnail(sprite, name, ClearColoringpageLayoutGroup, true);
            coloringThumbNails[name].transform.SetAsFirstSibling();
            // Scrolls the list to the top, where the new design now sits.
            CleanColoringPagesScrollRect.verticalNormalizedPosition = 1f;
        }
    }

	public void LockAllColoringPages(bool locked)
	{
		foreach (KeyValuePair<string, GameObject> KVP in coloringThumbNails) 
		{
            // Pages in unlockedColoringPages keep their state; every other thumbnail, created
            // designs included, takes the given value.
            if (!SettingsTheme.unlockedColoringPages.Contains(KVP.Key))
            { 
				KVP.Value.GetComponent<ColoringPageThumbnail>().IsLocked = locked;			
			}
		}		
	}

    private bool isColoringPageStillBlocked(string name)
    {
        // Blocked when the batch's release day is later than the days since first start: with
        // release day 7, day 3 blocks the page and day 7 shows it. Pages outside any batch are
        // never blocked.
        if(SettingsTheme.ColoringPagesInBatch.ContainsKey(name) && SettingsTheme.DaysBeforeReleaseBatchOfColoringPages[SettingsTheme.ColoringPagesInBatch[name]] > Singleton<DayTool>.Instance.NumberOfDaysSinceFirstStart)
        {
            return true;
        }

        return false;
    }

    private bool isColoringPageNew(string name)
    {
        // New from release through DaysNewNotifierVisible days after it: release day 7 with 5
        // visible days is new up to and including day 12. It is also true before release, so
        // callers skip blocked pages first.
        if (SettingsTheme.ColoringPagesInBatch.ContainsKey(name) && (SettingsTheme.DaysBeforeReleaseBatchOfColoringPages[SettingsTheme.ColoringPagesInBatch[name]] + SettingsTheme.DaysNewNotifierVisible) >= Singleton<DayTool>.Instance.NumberOfDaysSinceFirstStart)
        {
            return true;
        }

        return false;
    }

    private bool IsColoringPageSuitableForDevice(string filenameColoringPage)
    {
        // Every page suits screens taller than smallScreenHeight, and any screen when the
        // exclusion list is empty; otherwise only pages not on that list.
        if (Screen.height > SettingsTheme.smallScreenHeight || SettingsTheme.notSuitedForSmallScreensColoringPages.Length < 1)
        {
            return true;
        }
        else
        {           
            if (!SettingsTheme.notSuitedForSmallScreensColoringPages.Contains(filenameColoringPage))
            {
                return true;
            }           
        }

        return false;
    }

    public void LoadSavedThumbsAfter()
    {
        // Loaded once; a second call while the coroutine is still running starts no other load.
        if (!savedDrawingsLoaded && savedThumbsLoading == null)
            savedThumbsLoading = StartCoroutine(LoadSavedThumbs());
    }

    IEnumerator LoadSavedThumbs() 
	{
        if(SettingsTheme.IsSimpleTheme)
        {
            // Wait a little in order keep open gallery animation smooth
            yield return new WaitForSeconds(1.2f);
        }      

		// Keys are saved file names with dates; the newest saved drawing is added first.
		Dictionary<String, System.DateTime> savedFiles = Singleton<SaveLoad>.Instance.getSavedDrawingFileNames();
		KeyValuePair<String,System.DateTime>[] sortedValues = savedFiles.OrderByDescending(p => p.Value).ToArray ();
		foreach (KeyValuePair<String, System.DateTime> p in sortedValues) 
		{
            // Drops the last ten characters; AddSavedThumb then appends "_total.png" to the
            // result. The field is reused for each file.
            savedDrawingName = p.Key.Substring(0, p.Key.Length - 10);
            ColoringPageTypes currentType;
            // The type comes from the subdirectory named in the path, checked in this order:
            // mystery, clear, created mandala (colored or clean), and otherwise a regular page.
            if (savedDrawingName.Contains(Singleton<SaveLoad>.Instance.SubDirectoryMystery))
            {
                currentType = ColoringPageTypes.LoadedMysteryPage;
            }
            else if (savedDrawingName.Contains(Singleton<SaveLoad>.Instance.SubDirectoryClear))
            {
                currentType = ColoringPageTypes.LoadedClearPage;
            }
            else if (savedDrawingName.Contains(Singleton<SaveLoad>.Instance.SubDirectoryCreatedMandalaColoredPage) || savedDrawingName.Contains(Singleton<SaveLoad>.Instance.SubDirectoryCreatedMandalaCleanPage))
            {
                currentType = ColoringPageTypes.ColoredLoadedMandala;
            }
            else
            {
                currentType = ColoringPageTypes.LoadedColoringPage;
            }
            AddSavedThumb(savedDrawingName, currentType, false);           
		}

		// The list is revealed and the loading indicator hidden only after every thumbnail has
		// been added.
		SavedDrawingsScrollBox.SetActive(true);
		LoadingIndicator.SetActive(false);
        if (SettingsTheme.IsSimpleTheme)
        {
            sliderSavedDrawings.SetActive(true);
        }        
        // Yielding a non-null value waits one frame before scrolling to the top;
        // savedDrawingsLoaded turns true only after that.
        yield return 1;
        SetScrollrectToBeginning();
        savedDrawingsLoaded = true;
	}

	public void AddSavedThumb (string naam, ColoringPageTypes type, bool addedAfterSave)
	{
		// When GetTextureFromDisk returns null, no thumbnail and no dictionary entry are made.
		currentTexture = Singleton<SaveLoad>.Instance.GetTextureFromDisk(naam + "_total.png");
        if (currentTexture == null)
        {
            return;
        }
        // Clamp keeps edge pixels from wrapping onto the opposite side when the sprite is drawn.
        currentTexture.wrapMode = TextureWrapMode.Clamp;  
		currentSprite = Sprite.Create(currentTexture, new Rect(0, 0, currentTexture.width, currentTexture.height), new Vector2(0.5f, 0.5f));

		savedDrawingThumbnails [naam] = Instantiate(SavedDrawingPrefab);
		ColoringPageThumbnail thumb = savedDrawingThumbnails [naam].GetComponent<ColoringPageThumbnail>();
		int ImageIndex = 0;
		savedDrawingThumbnails [naam].transform.GetChild(ImageIndex).GetComponent<Image>().sprite = currentSprite;
		thumb.ColoringPageName = naam;
		thumb.IsSavedDrawing = true;
		// Everything except clear pages counts as a coloring page; the mystery and created mandala
		// flags are set on top of that.
		if (type != ColoringPageTypes.CleanClearPage && type != ColoringPageTypes.LoadedClearPage)
		{
			thumb.IsColoringPage = true;
		}		
		if(type == ColoringPageTypes.CleanMysteryPage || type == ColoringPageTypes.LoadedMysteryPage)
		{
			thumb.IsMysteryColoringPage = true;
		}
		if(type == ColoringPageTypes.CleanCreatedMandala || type == ColoringPageTypes.CleanLoadedMandala || type == ColoringPageTypes.ColoredLoadedMandala)
		{
			thumb.IsCreatedMandala = true;
		}
		savedDrawingThumbnails [naam].transform.SetParent (SavedDrawingsLayoutGroup.transform);
		savedDrawingThumbnails [naam].SetActive (true);
		savedDrawingThumbnails [naam].GetComponent<RectTransform>().localScale = unitVector;

		if (addedAfterSave) 
		{
			// For a drawing that was just saved, Coloring is handed this thumbnail as its current
			// one.
			Singleton<Coloring>.Instance.CurrentThumbnailObject = savedDrawingThumbnails [naam];
		}
	    
	    if(SettingsTheme.IsSimpleTheme)
	    {
	        // The simple theme uses a fixed width of 424: a texture 1024 wide and 768 tall gets
	        // 768 / 1024 * 424 = 318. Otherwise the height scales with savedPageThumbWidth times
	        // 1.1.
	        savedDrawingThumbnails [naam].GetComponent<LayoutElement>().minWidth = 424f;
	        savedDrawingThumbnails [naam].GetComponent<LayoutElement>().minHeight = (float)(currentSprite.texture.height) / (float)( currentSprite.texture.width) * 424;
	    }
	    else
	    {
	        savedDrawingThumbnails [naam].GetComponent<LayoutElement>().minHeight = (float)(currentSprite.texture.height) / (float)( currentSprite.texture.width) * savedPageThumbWidth * 1.1f;
	    }               

        try
        {
            // Without a "_share.png" the share child is hidden; any exception from the check or
            // from Find leaves the button as it was.
            if (!UnifiedIO.File.Exists(naam + "_share.png"))
            {
                savedDrawingThumbnails[naam].transform.Find("share").gameObject.SetActive(false);
            }
        }
        catch (System.Exception)
        {

        }
	}

	public void SetAsFirstInSavedScrollrect(string naam)
	{
		// Throws for a name that AddSavedThumb has not added.
		savedDrawingThumbnails[naam].transform.SetAsFirstSibling();
	}

	public void SetScrollrectToBeginning()
	{
        SavedDraweingsScrollRect.verticalNormalizedPosition = 1f;
	}

    public void DeleteSavedDrawingFromGallery()
    {
        // Works on ColoringPageThumbnail.activeThumbnail; each of the five files is deleted only
        // when it exists.
        string filename = ColoringPageThumbnail.activeThumbnail.ColoringPageName;

        if (UnifiedIO.File.Exists(filename + "_clean.png"))
        {
            UnifiedIO.File.Delete(filename + "_clean.png");
        }
        if (UnifiedIO.File.Exists(filename + "_total.png"))
        {
            UnifiedIO.File.Delete(filename + "_total.png");
        }
        if (UnifiedIO.File.Exists(filename + "_share.png"))
        {
            UnifiedIO.File.Delete(filename + "_share.png");
        }
        if (UnifiedIO.File.Exists(filename + ".xml"))
        {
            UnifiedIO.File.Delete(filename + ".xml");
        }
        if (UnifiedIO.File.Exists(filename + "_text.xml"))
        {
            UnifiedIO.File.Delete(filename + "_text.xml");
        }

        // The thumbnail is hidden, not destroyed, and stays in savedDrawingThumbnails.
        ColoringPageThumbnail.activeThumbnail.gameObject.SetActive(false);        
        setStatusGalleryButton();

        // Shifts the scroll position by a tiny amount after the hide: 0.5 becomes 0.5 * 1.001 +
        // 0.001 = 0.5015.
        SavedDraweingsScrollRect.verticalNormalizedPosition = SavedDraweingsScrollRect.verticalNormalizedPosition * 1.001f + 0.001f;
    }

    public void RemoveCreatedMandalaFromGallery()
    {
        try
        {
            // If the delete throws, the catch skips the hide, so the thumbnail stays visible.
            UnifiedIO.File.Delete(ColoringPageThumbnail.activeThumbnail.ColoringPageName + "_thumb.png");
            ColoringPageThumbnail.activeThumbnail.gameObject.SetActive(false);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Hides the gallery button only if no PNG is in the save root, the created coloured page
    /// folder, the clear folder or the mystery folder; it never shows the button again.
    /// </summary>
    private static void setStatusGalleryButton()
    {
        bool deactivateGallery = true;
        string[] currentfiles;

        try
        {
            // If the save root cannot be listed, the method returns and the button keeps its
            // state.
            currentfiles = Directory.GetFileSystemEntries(MonkeysPath.SavingDataPath);
        }
        catch (System.Exception)
        {
            return;
        }

        foreach (string s in currentfiles)
        {
            // Matches on the last three characters ignoring case, so "a.PNG" counts; each later
            // folder is listed only while no PNG has been found.
            if (s.Substring(s.Length - 3).ToLower() == "png")
            {
                deactivateGallery = false;
                break;
            }
        }
        if (deactivateGallery)
        {
            currentfiles = Directory.GetFileSystemEntries(MonkeysPath.SavingDataPath + "/" + Singleton<SaveLoad>.Instance.SubDirectoryCreatedMandalaColoredPage);
            foreach (string s in currentfiles)
            {
                if (s.Substring(s.Length - 3).ToLower() == "png")
                {
                    deactivateGallery = false;
                    break;
                }
            }
        }
        if (deactivateGallery)
        {
            currentfiles = Directory.GetFileSystemEntries(MonkeysPath.SavingDataPath + "/" + Singleton<SaveLoad>.Instance.SubDirectoryClear);
            foreach (string s in currentfiles)
            {
                if (s.Substring(s.Length - 3).ToLower() == "png")
                {
                    deactivateGallery = false;
                    break;
                }
            }
        }
        if (deactivateGallery)
        {
            currentfiles = Directory.GetFileSystemEntries(MonkeysPath.SavingDataPath + "/" + Singleton<SaveLoad>.Instance.SubDirectoryMystery);
            foreach (string s in currentfiles)
            {
                if (s.Substring(s.Length - 3).ToLower() == "png")
                {
                    deactivateGallery = false;
                    break;
                }
            }
        }
        if (deactivateGallery)
        {
            WindowManager.instance.MakeGalleryButtonActive(false);
        }
    }
}
