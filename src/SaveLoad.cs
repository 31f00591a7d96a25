/*
 * Saves and restores coloring pages on storage. SaveTotalDrawing chooses a file name from the page
 * type, writes the stamps and texts as XML, then renders the canvas through an off-screen camera
 * into clean, share and thumbnail PNGs, and for a newly created mandala also the clean mandala
 * image and its thumbnail. If any step fails, the partly written files are deleted and the page
 * name is restored. Loading reads the clean PNG into a texture that backs a shared sprite, then
 * rebuilds stamps and texts in their stored order. handleCanvasSizeChange must run before any save
 * or capture, because it sets the rectangles, textures and render texture that all of them use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SaveLoad : Singleton<SaveLoad>
{
	[SerializeField]
	private SpriteRenderer loadedDrawingRenderer;

	[SerializeField]
	private GameObject waitPanel;

	[SerializeField]
	private GameObject clearCamera;

	[SerializeField]
	private GameObject coloringGUICanvas;

	[SerializeField]
	private GameObject stampBar;

    [SerializeField]
    private Coloring coloringPage;

	/// <summary>
	/// Shared buffers. SaveStampsAndTexts fills them before serializing, and LoadStamps or
	/// LoadTexts fill them before DrawLoadedObjects reads them. Each of these calls clears its list
	/// first, so the lists always hold the last save or load.
	/// </summary>
	private List<StampSaveObject> StampList = new List<StampSaveObject>();
	private List<TextSaveObject> TextList = new List<TextSaveObject>();

	private int canvasMinY;
	private int canvasMinX;
	private int canvasSizeX;
	private int canvasSizeY;
	private bool doSaveTotal = false;
	private string sharingMode;
	private float time;
	private Rect CanvasRectangle = new Rect();
	/// <summary>
	/// Thumbnails keep every third pixel in both directions, so a 1080x1500 canvas gives a 360x500
	/// thumbnail.
	/// </summary>
	private int ThumbScaleFactor = 3;

	[SerializeField]
	private StampDrawer stampDrawer;
	[SerializeField]
	private TextDrawer textDrawer;
	private string subDirectoryClear;
	private string subDirectoryMystery;
	private string subDirectoryCreatedMandalaCleanPage;
	private string subDirectoryCreatedMandalaColoredPage;
	private RenderTexture renderTexture;

	[SerializeField]
	private Camera savingCamera;
	[SerializeField]
	private Camera mainCamera;

	public Texture2D savingTextureClean;
	public Texture2D loadingTextureClean;
	public Texture2D sharingTexture;
	public Texture2D puzzleTexture;
	private Sprite backgroundImage;
	private Rect CanvasShareRectangle;
	private Rect CanvasPuzzleRectangle;

	public string SubDirectoryClear => subDirectoryClear;
	public string SubDirectoryMystery => subDirectoryMystery;
	public string SubDirectoryCreatedMandalaCleanPage => subDirectoryCreatedMandalaCleanPage;
	public string SubDirectoryCreatedMandalaColoredPage => subDirectoryCreatedMandalaColoredPage;
	public Texture2D SavingTextureClean => savingTextureClean;

	/// <summary>
	/// Each folder check runs in its own try, so a failure on one folder still lets the other three
	/// be created. Exceptions are swallowed here.
	/// </summary>
	private void Awake()
	{
		subDirectoryClear = "clear";
		subDirectoryMystery = "mystery";
		subDirectoryCreatedMandalaCleanPage = "createdMandala";
		subDirectoryCreatedMandalaColoredPage = "coloredMandala";
		try
		{
			if (!UnifiedIO.Directory.Exists(subDirectoryClear))
			{
				UnifiedIO.Directory.Create(subDirectoryClear);
			}
		}
		catch (Exception)
		{
		}
		try
		{
			if (!UnifiedIO.Directory.Exists(subDirectoryMystery))
			{
				UnifiedIO.Directory.Create(subDirectoryMystery);
			}
		}
		catch (Exception)
		{
		}
		try
		{
			if (!UnifiedIO.Directory.Exists(subDirectoryCreatedMandalaCleanPage))
			{
				UnifiedIO.Directory.Create(subDirectoryCreatedMandalaCleanPage);
			}
		}
		catch (Exception)
		{
		}
		try
		{
			if (!UnifiedIO.Directory.Exists(subDirectoryCreatedMandalaColoredPage))
			{
				UnifiedIO.Directory.Create(subDirectoryCreatedMandalaColoredPage);
			}
		}
		catch (Exception)
		{
		}
	}

	private void Start()
	{
	}

	/// <summary>
	/// Allocates the capture textures and the render texture, and computes the read rectangles from
	/// the current screen and canvas size. The fetch and save methods read from these, so this must
	/// have run at least once before any of them. Each call allocates new textures.
	/// </summary>
	public void handleCanvasSizeChange()
	{
		canvasMinY = Singleton<CanvasBackground>.Instance.CanvasMinY;
		canvasSizeY = Singleton<CanvasBackground>.Instance.CanvasHeight;
		canvasSizeX = Screen.width;
		// The capture rectangle always starts at x 0 and spans the whole canvas. Only its y
		// differs: -1 when the system string begins with the checked name, canvasMinY otherwise.
		if (SystemInfo.operatingSystem.Substring(0, 7) == "Windows")
		{
			CanvasRectangle.x = 0f;
			CanvasRectangle.y = -1f;
		}
		else
		{
			CanvasRectangle.x = 0f;
			CanvasRectangle.y = canvasMinY;
		}

		CanvasRectangle.width = canvasSizeX;
		CanvasRectangle.height = canvasSizeY;

		// The share rectangle trims 2% of the width on the left, is 96% of the screen wide, and
		// runs from canvasMinY up to 97.3% of the screen height. For a 1000x2000 screen with
		// canvasMinY 200, that gives x 20, width 960 and height round(1946 - 200) = 1746.
		CanvasShareRectangle = new Rect(Mathf.RoundToInt(0.02f * canvasSizeX), canvasMinY, Mathf.RoundToInt(Screen.width * 0.96f), Mathf.RoundToInt(Screen.height * 0.973f - canvasMinY));

		// On a landscape canvas, each side is inset by the smaller of 2% of the width and half the
		// extra width. For a 1200x1000 canvas, min(24, 100) = 24, so x is 24 and the width is 1200
		// - 48 = 1152.
		if (canvasSizeX > canvasSizeY)
		{
			var adjust = Mathf.Min(0.02f * canvasSizeX, (canvasSizeX - canvasSizeY) / 2f);
			CanvasPuzzleRectangle = new Rect(Mathf.RoundToInt(adjust), canvasMinY, Mathf.RoundToInt(Screen.width - 2 * adjust), Screen.height - canvasMinY);
		}
		else
		{
			// A nearly square portrait canvas (height/width below 1.05) loses at most 2% of the
			// screen height, and never more than the extra height. For 1000x1030 on a 2000-high
			// screen, min(40, 30) = 30, so the height is 1000. Taller canvases start 1% lower and
			// are 4% of the screen height shorter.
			if (((float)canvasSizeY / (float)canvasSizeX) < 1.05f)
			{
				var adjust = Mathf.Min(0.02f * Screen.height, canvasSizeY - canvasSizeX);
				CanvasPuzzleRectangle = new Rect(0, canvasMinY, Screen.width, canvasSizeY - Mathf.RoundToInt(adjust));
			}
			else
			{
				CanvasPuzzleRectangle = new Rect(0, canvasMinY + Mathf.RoundToInt(0.01f * Screen.height), Screen.width, canvasSizeY - Mathf.RoundToInt(0.04f * Screen.height));
			}
		}
		// Point filtering and no mipmaps keep pixel reads exact. loadingTextureClean also backs
		// backgroundImage, so loading a PNG into it changes what that sprite shows.
		savingTextureClean = new Texture2D(canvasSizeX, canvasSizeY, TextureFormat.RGB24, false)
		{
			filterMode = FilterMode.Point
		};

		loadingTextureClean = new Texture2D(canvasSizeX, canvasSizeY, TextureFormat.RGB24, false)
		{
			filterMode = FilterMode.Point
		};

		sharingTexture = new Texture2D(Mathf.RoundToInt(CanvasShareRectangle.size.x), Mathf.RoundToInt(CanvasShareRectangle.size.y), TextureFormat.RGB24, false);
		puzzleTexture = new Texture2D(Mathf.RoundToInt(CanvasPuzzleRectangle.size.x), Mathf.RoundToInt(CanvasPuzzleRectangle.size.y), TextureFormat.RGB24, false);
		// The render texture is screen sized, so the canvas-space rectangles above read from it
		// directly. It is made active so that ReadPixels takes its pixels from the saving camera's
		// output.
		renderTexture = new RenderTexture(Screen.width, Screen.height, 0);
		savingCamera.targetTexture = renderTexture;
		RenderTexture.active = renderTexture;

		// The pivot is the centre and the scale is one pixel per unit, which is the sprite that
		// DrawDrawingOnCanvas assigns to the renderer.
		backgroundImage = Sprite.Create(loadingTextureClean, new Rect(0f, 0f, canvasSizeX, canvasSizeY), new Vector2(0.5f, 0.5f), 1f);
	}
		

	/// <summary>
	/// Saves automatically when the app is paused, unless the canvas is clear, an interstitial ad
	/// is busy, or the mandala creator page is open. The wait popup is hidden afterwards.
	/// </summary>
	private void OnApplicationPause(bool pauseStatus)
	{
		if ((pauseStatus) && !Singleton<DrawerMain>.Instance.BoolCanvasClear && !Singleton<AdvertisingManager>.Instance.BusyWithInterstitial && WindowManager.instance.ActivePage != "mandalacreator")
		{
            SaveTotalDrawing();
            PopupManager.instance.ShowWait(false);
		}
	}

	/// <summary>
	/// Created mandalas skip the save-needed check, because their clean page has to be written even
	/// when nothing has been colored yet. Zoom and the stamp and text edit modes are reset before
	/// anything is rendered.
	/// </summary>
	public void SaveTotalDrawing()
	{
		var addToSavedIndex = false;
        bool saved = true;
        if ((!Singleton<DrawerMain>.Instance.BoolSaveNecessary) && coloringPage.CurrentType != ColoringPageTypes.CleanCreatedMandala)
        {
            return;
        }

        Singleton<ZoomContainer>.Instance.ResetZoom();
        Singleton<StampManager>.Instance.DeactivateStampEditMode(false);
        Singleton<TextManager>.Instance.DeactivateTextEditMode(false);

        // Every page type that is still clean gets a new name ending in a yy_MM_dd_HH_mm_ss stamp.
        // A Default page appends the stamp straight after its name with no separator. Loaded types
        // keep their name, so their files are overwritten. Any other type clears the save flag and
        // nothing is written.
        var name = string.Empty;
        var mandalaname = string.Empty;
        // Put back if the save fails, so that a failed attempt does not rename the page.
        var previousName = coloringPage.Name;

        if (coloringPage.CurrentType == ColoringPageTypes.Default)
        {
            name = coloringPage.Name + DateTime.Now.ToString("yy_MM_dd_HH_mm_ss");
            coloringPage.Name = name;
        }
        else if (coloringPage.CurrentType == ColoringPageTypes.CleanClearPage)
        {
            name = subDirectoryClear + "/coloring_" + DateTime.Now.ToString("yy_MM_dd_HH_mm_ss");
            coloringPage.Name = name;
        }
        else if (coloringPage.CurrentType == ColoringPageTypes.CleanMysteryPage)
        {
            name = subDirectoryMystery + "/" + coloringPage.Name + "_" + DateTime.Now.ToString("yy_MM_dd_HH_mm_ss");
            coloringPage.Name = name;
        }
        else if (coloringPage.CurrentType == ColoringPageTypes.CleanCreatedMandala)
        {
            // One random mandala_N name serves both files: the clean page is
            // createdMandala/mandala_N and the colored page is coloredMandala/mandala_N_<stamp>.
            // mandalaname stays empty for all other types.
            var mandalastr = getNameForCreatedMandala();
            mandalaname = subDirectoryCreatedMandalaCleanPage + "/" + mandalastr;
            name = subDirectoryCreatedMandalaColoredPage + "/" + mandalastr + "_" + DateTime.Now.ToString("yy_MM_dd_HH_mm_ss");
            coloringPage.Name = name;
        }
        else if (coloringPage.CurrentType == ColoringPageTypes.CleanLoadedMandala)
        {
            // A mandala loaded from the created folder keeps its base name, but its colored copy
            // goes into the colored folder with a new stamp.
            name = coloringPage.Name.Replace(SubDirectoryCreatedMandalaCleanPage, SubDirectoryCreatedMandalaColoredPage) + "_" + DateTime.Now.ToString("yy_MM_dd_HH_mm_ss");
            coloringPage.Name = name;
        }
        else if (coloringPage.CurrentType == ColoringPageTypes.LoadedClearPage || coloringPage.CurrentType == ColoringPageTypes.LoadedColoringPage || coloringPage.CurrentType == ColoringPageTypes.LoadedMysteryPage || coloringPage.CurrentType == ColoringPageTypes.ColoredLoadedMandala)
        {
            name = coloringPage.Name;
        }
		else
		{
            Singleton<DrawerMain>.Instance.BoolSaveNecessary = false;
			return;
		}

		// In the simple theme, nothing is written while the mandala creator is open. Outside the
		// simple theme, the drawing files are written even when the save flag is off. The XML is
		// written first, and the PNGs only if the XML succeeded.
		if (!SettingsTheme.IsSimpleTheme || WindowManager.instance.ActivePage != "mandalacreator")
        {
            if (!SettingsTheme.IsSimpleTheme || Singleton<DrawerMain>.Instance.BoolSaveNecessary)
            {
                addToSavedIndex = true;
                saved = SaveStampsAndTexts(name);
                if (saved) saved = SaveDrawing(name);

                WindowManager.instance.MakeGalleryButtonActive(true);
            }
        }
        // The clean mandala page is written after the drawing files, and only if they succeeded.
        if (Singleton<Coloring>.Instance.CurrentType == ColoringPageTypes.CleanCreatedMandala)
        {
            if (saved)				
			saved = SaveCreatedMandala(mandalaname);
        }

		// Every file name either path may have produced is deleted, so a failed save leaves no
		// partial set behind for DrawingExists or the gallery listing to pick up.
		if (!saved)
		{
            Debug.Log("Cleanup");
			cleanupFailedSave(name, mandalaname);
            coloringPage.Name = previousName;

            PopupManager.instance.ShowNotification("Saving has failed. Is your storage full?");
            return;
		}

        if (WindowManager.instance.ActivePage != "mandalacreator")
		Singleton<MainColorBarController>.Instance.SaveColorHistory(name);

        // The flag is cleared only after every write has succeeded, so a failed save is tried
        // again on the next call.
        Singleton<DrawerMain>.Instance.BoolSaveNecessary = false;

        // The gallery is only changed if its index is loaded and files were written during this
        // call. New pages add a thumbnail. Pages that already exist reload their _total.png into
        // the existing thumbnail texture instead.
        if (InitColoringpageIndex.instance.SavedDrawingsLoaded && addToSavedIndex)
        {
            if (coloringPage.CurrentType == ColoringPageTypes.CleanClearPage || coloringPage.CurrentType == ColoringPageTypes.Default || coloringPage.CurrentType == ColoringPageTypes.CleanMysteryPage || coloringPage.CurrentType == ColoringPageTypes.CleanCreatedMandala || coloringPage.CurrentType == ColoringPageTypes.CleanLoadedMandala)
            {
                InitColoringpageIndex.instance.AddSavedThumb(name, Singleton<Coloring>.Instance.CurrentType, true);
            }
            else
			{
                ImageConversion.LoadImage(coloringPage.CurrentThumbnailObject.transform.Find("ClearColoringpageImage").gameObject.GetComponent<Image>().sprite.texture, UnifiedIO.File.ReadBytes(name + "_total.png"));
			}

            InitColoringpageIndex.instance.SetAsFirstInSavedScrollrect(name);
            InitColoringpageIndex.instance.SetScrollrectToBeginning();
        }

		// Clean types turn into their loaded types, so the next save reuses the name set above and
		// overwrites the same files instead of making a new entry.
		if (coloringPage.CurrentType == ColoringPageTypes.CleanClearPage)
			coloringPage.CurrentType = ColoringPageTypes.LoadedClearPage;

		if (coloringPage.CurrentType == ColoringPageTypes.Default)
			coloringPage.CurrentType = ColoringPageTypes.LoadedColoringPage;

		if (coloringPage.CurrentType == ColoringPageTypes.CleanMysteryPage)
			coloringPage.CurrentType = ColoringPageTypes.LoadedMysteryPage;

		if (coloringPage.CurrentType == ColoringPageTypes.CleanCreatedMandala)
			coloringPage.CurrentType = ColoringPageTypes.ColoredLoadedMandala;

		if (coloringPage.CurrentType == ColoringPageTypes.CleanLoadedMandala)
			coloringPage.CurrentType = ColoringPageTypes.ColoredLoadedMandala;
	}

	/// <summary>
	/// Renders the canvas twice into one large texture. The first render hides stamps and texts and
	/// is written to _clean.png. The second shows them and is written to _share.png. _total.png is
	/// a thumbnail sampled from the second render. Helper lines are hidden so that they stay out of
	/// every image.
	/// </summary>
	bool SaveDrawing(string directoryFileName)
	{
        Singleton<MandalaCreator>.Instance.ShowHelperLines(false);

        var thumbWidth = Mathf.FloorToInt(canvasSizeX / ThumbScaleFactor);
		var thumbHeight = Mathf.FloorToInt(canvasSizeY / ThumbScaleFactor);
	
		var texture2DLarge = new Texture2D(canvasSizeX, canvasSizeY, TextureFormat.RGB24, false);
		var texture2DSmall = new Texture2D(thumbWidth, thumbHeight, TextureFormat.RGB24, false);

		RenderTexture.active = renderTexture;
		savingCamera.gameObject.SetActive(true);
        
		// clean.png (without stamps and texts)
		Singleton<StampManager>.Instance.StampContainerParent.gameObject.SetActive(false);
		Singleton<TextManager>.Instance.TextContainerParent.gameObject.SetActive(false);
		savingCamera.Render();
		// Copies the canvas rectangle from the active render texture into the texture's origin.
		// Apply uploads it before encoding.
		texture2DLarge.ReadPixels(CanvasRectangle, 0, 0, false);
		texture2DLarge.Apply();
		try
		{
			UnifiedIO.File.WriteBytes(directoryFileName + "_clean.png", ImageConversion.EncodeToPNG(texture2DLarge));
		}
		catch (Exception)
		{
			// failedSaveWrite shows the containers again, turns the camera off, frees both
			// textures and returns false. The current mask is passed in, so the mask is not
			// changed.
			return failedSaveWrite(texture2DLarge, texture2DSmall, savingCamera.cullingMask);
		}		

		//share.png (with stamps and texts)
		Singleton<StampManager>.Instance.StampContainerParent.gameObject.SetActive(true);
		Singleton<TextManager>.Instance.TextContainerParent.gameObject.SetActive(true);
		savingCamera.Render();
		texture2DLarge.ReadPixels(CanvasRectangle, 0, 0, false);
		texture2DLarge.Apply();
		try 
		{
			UnifiedIO.File.WriteBytes(directoryFileName + "_share.png", ImageConversion.EncodeToPNG(texture2DLarge));
		}
		catch (Exception)
		{
			return failedSaveWrite(texture2DLarge, texture2DSmall, savingCamera.cullingMask);
		}

		// total.png
		savingCamera.gameObject.SetActive(false);
		// Nearest-neighbour downsampling. Thumbnail pixel (i, j) takes source row i*3, column j*3.
		// With a 1080-wide canvas, (2, 5) reads index 2*1080*3 + 15 = 6495. GetPixels32 rows start
		// at the bottom, so the orientation is kept.
		var pixels = texture2DLarge.GetPixels32();
		var thumbPixels = new Color32[thumbWidth * thumbHeight];
		for (var i = 0; i < thumbHeight; i++)
		{
			for (var j = 0; j < thumbWidth; j++)
			{
				thumbPixels[i * thumbWidth + j] = pixels[i * canvasSizeX * ThumbScaleFactor + j * ThumbScaleFactor];
			}

		}
	
		texture2DSmall.SetPixels32(thumbPixels);
		texture2DSmall.Apply();
		try 
		{
			UnifiedIO.File.WriteBytes(directoryFileName + "_total.png", ImageConversion.EncodeToPNG(texture2DSmall));
		}
		catch (Exception)
		{
			return failedSaveWrite(texture2DLarge, texture2DSmall, savingCamera.cullingMask);
		}
		
		// Both textures are destroyed at once and a collection is forced, so that the canvas-size
		// buffers do not build up across saves.
		DestroyImmediate(texture2DLarge);
		DestroyImmediate(texture2DSmall);
		GC.Collect();

		if (WindowManager.instance.ActivePage == "mandalacreator")
            Singleton<MandalaCreator>.Instance.ShowHelperLines(true);

		return true;
	}

	// After a failed write the canvas is left as before the save: stamps and texts shown, the
	// saving camera off with its culling mask, the helper lines back in the creator.
	bool failedSaveWrite(Texture2D texture2DLarge, Texture2D texture2DSmall, int cullingMask)
	{
		Singleton<StampManager>.Instance.StampContainerParent.gameObject.SetActive(true);
		Singleton<TextManager>.Instance.TextContainerParent.gameObject.SetActive(true);
		savingCamera.gameObject.SetActive(false);
		savingCamera.cullingMask = cullingMask;
		// Both textures are freed on every failing path. The false result makes the caller skip
		// the later files and start the cleanup.
		DestroyImmediate(texture2DLarge);
		DestroyImmediate(texture2DSmall);
		if (WindowManager.instance.ActivePage == "mandalacreator")
            Singleton<MandalaCreator>.Instance.ShowHelperLines(true);
		return false;
	}

	/// <summary>
	/// Writes the clean mandala under a new random name. The success result is not passed on.
	/// </summary>
	public void SaveCreatedMandala()
	{
		SaveCreatedMandala(subDirectoryCreatedMandalaCleanPage + "/" + getNameForCreatedMandala());
	}

	private string getNameForCreatedMandala()
	{
		// Random.value is scaled to 0..1000000000 and rounded, so a value of 0.5 gives
		// "mandala_500000000".
		var randomNumber = Mathf.RoundToInt(UnityEngine.Random.value * 1000000000).ToString();
		return "mandala_" + randomNumber;
	}

	public bool SaveCreatedMandala(string naam)
	{
		// In subscription mode without premium, nothing is written but success is reported, so the
		// caller goes on as if the save had worked.
		if (Singleton<ColoringPageStore>.Instance.ActiveStoreMode == StoreMode.Subscription && !Singleton<ColoringPageStore>.Instance.IsPremiumBought)
		{
			return true;
		}
        // On screens lower than 1200 pixels the thumbnail takes every second pixel, which makes it
        // larger than the usual one-in-three.
        var mandalaThumbScale = 3;
        if (Screen.height < 1200) {
            mandalaThumbScale = 2;
        }

        Singleton<ZoomContainer>.Instance.ResetZoom();
        
		var thumbWidth = Mathf.FloorToInt(canvasSizeX / mandalaThumbScale);
		var thumbHeight = Mathf.FloorToInt(canvasSizeY / mandalaThumbScale);
	
		// ARGB32 keeps transparency in the full-size .png. The camera renders only the
		// CreatedColoringPage layer, so everything else is left transparent.
		var texture2DLarge = new Texture2D(canvasSizeX, canvasSizeY, TextureFormat.ARGB32, false);
		var texture2DSmall = new Texture2D(thumbWidth, thumbHeight, TextureFormat.RGB24, false);
		// The original mask is restored at the end, or by failedSaveWrite if a write fails.
		var culMask = savingCamera.cullingMask;
		RenderTexture.active = renderTexture;
		savingCamera.gameObject.SetActive(true);
		savingCamera.cullingMask = 1 << LayerMask.NameToLayer("CreatedColoringPage");

		// clean.png
		savingCamera.Render();
		texture2DLarge.ReadPixels(CanvasRectangle, 0, 0, false);
		texture2DLarge.Apply();
		try 
		{
			UnifiedIO.File.WriteBytes(naam + ".png", ImageConversion.EncodeToPNG(texture2DLarge));
		}
		catch (Exception)
		{
			return failedSaveWrite(texture2DLarge, texture2DSmall, culMask);
		}
		savingCamera.gameObject.SetActive(false);
		var pixels = texture2DLarge.GetPixels32();
		var thumbPixels = new Color32[thumbWidth * thumbHeight];
		for (var i = 0; i < thumbHeight; i++)
		{
			for (var j = 0; j < thumbWidth; j++)
			{
				var thumbIndex = i * thumbWidth + j;
				thumbPixels[thumbIndex] = pixels[i * canvasSizeX * mandalaThumbScale + j * mandalaThumbScale];
                // The thumbnail is RGB24, which has no alpha channel, so fully transparent pixels
                // are set to white instead of keeping whatever color they hold under the alpha.
                if (thumbPixels[thumbIndex].a == 0) thumbPixels[thumbIndex] = Color.white;
			}
		}
		texture2DSmall.SetPixels32(thumbPixels);
		texture2DSmall.Apply();

		try 
		{
			UnifiedIO.File.WriteBytes(naam + "_thumb.png", ImageConversion.EncodeToPNG(texture2DSmall));
		}
		catch (Exception)
		{
			return failedSaveWrite(texture2DLarge, texture2DSmall, culMask);
		}
		
		DestroyImmediate(texture2DLarge);
		DestroyImmediate(texture2DSmall);
		GC.Collect();

		// The mandala is added to the index only after both files are written.
		InitColoringpageIndex.instance.AddCreatedMandalaToIndex(naam);
		savingCamera.cullingMask = culMask;
		return true;
	}

	/// <summary>
	/// Each delete has its own try, so a file that is missing or cannot be deleted does not stop
	/// the others.
	/// </summary>
	void cleanupFailedSave(string name, string mandalaname)
	{
		try
		{
			UnifiedIO.File.Delete(name + ".xml");
		}
		catch (Exception)
		{
		}
		try
		{
			UnifiedIO.File.Delete(name + "_text.xml");
		}
		catch (Exception)
		{
		}
		try
		{
			UnifiedIO.File.Delete(name + "_clean.png");
		}
		catch (Exception)
		{
		}
		try
		{
			UnifiedIO.File.Delete(name + "_share.png");
		}
		catch (Exception)
		{
		}
		try
		{
			UnifiedIO.File.Delete(name + "_total.png");
		}
		catch (Exception)
		{
		}
		try
		{
			UnifiedIO.File.Delete(mandalaname + ".png");
		}
		catch (Exception)
		{
		}
		try
		{
			UnifiedIO.File.Delete(mandalaname + "_thumb.png");
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Renders the whole scene with the camera's current mask into savingTextureClean. Stamps and
	/// texts are not hidden, unlike in SaveDrawing.
	/// </summary>
	public void fetchTextureClean()
	{
		savingCamera.gameObject.SetActive(true);
		RenderTexture.active = renderTexture;
		savingCamera.Render();
		savingTextureClean.ReadPixels(CanvasRectangle, 0, 0, false);
		savingTextureClean.Apply();
		savingCamera.gameObject.SetActive(false);
	}

	/// <summary>
	/// The same capture, read from the share rectangle into sharingTexture. The texture was sized
	/// to that rectangle in handleCanvasSizeChange.
	/// </summary>
	public void fetchTextureFullShare()
	{
		savingCamera.gameObject.SetActive(true);
		RenderTexture.active = renderTexture;
		savingCamera.Render();
		sharingTexture.ReadPixels(CanvasShareRectangle, 0, 0, false);
		sharingTexture.Apply();
		savingCamera.gameObject.SetActive(false);
	}

	/// <summary>
	/// The same capture for the puzzle rectangle. puzzleTexture matches its size.
	/// </summary>
	public void fetchTextureFullPuzzle()
	{
		savingCamera.gameObject.SetActive(true);
		RenderTexture.active = renderTexture;
		savingCamera.Render();
		puzzleTexture.ReadPixels(CanvasPuzzleRectangle, 0, 0, false);
		puzzleTexture.Apply();

		savingCamera.gameObject.SetActive(false);
	}

	public Texture2D GetTextureFromDisk(string FileNaam)
	{
		// The 1x1 size is only an initial size. LoadImage resizes the texture to match the decoded
		// image.
		var texture2D = new Texture2D(1, 1, TextureFormat.ARGB32, false);
		ImageConversion.LoadImage(texture2D, UnifiedIO.File.ReadBytes(FileNaam));

		return texture2D;
	}

	/// <summary>
	/// Loading into loadingTextureClean updates the backgroundImage sprite, which is then shown by
	/// the renderer. Stamps and texts are rebuilt on top of it. An exception at any step is
	/// swallowed, and whatever was done before it is kept.
	/// </summary>
	public void DrawDrawingOnCanvas(string naam)
	{
		try
		{
			ImageConversion.LoadImage(loadingTextureClean, UnifiedIO.File.ReadBytes(naam + "_clean.png"));
			loadedDrawingRenderer.sprite = backgroundImage;

			LoadStamps(naam);
			LoadTexts(naam);
			DrawLoadedObjects();
		}
		catch (Exception)
		{
		}
	}

	public bool DrawingExists(string naam)
	{
		// The thumbnail is the last file SaveDrawing writes, so it exists only when the whole set
		// was written.
		return UnifiedIO.File.Exists(naam + "_total.png");
	}

	public void ShareOnNextFrame(string mode)
	{
		Singleton<ZoomContainer>.Instance.ResetZoom();
		// The capture is delayed by one frame, so that the zoom reset, the closed popups and the
		// wait panel take effect before the render.
		StartCoroutine(shareOnNextFrame(mode));
	}

	IEnumerator shareOnNextFrame(string mode)
	{
		PopupManager.instance.CloseAllPopups();
		
		waitPanel.SetActive(true);

		yield return null;

		ShareDrawing(mode);
	}

	/// <summary>
	/// Puzzle mode captures the puzzle rectangle, and every other mode captures the share
	/// rectangle. A mode that matches none of the names below captures without sharing.
	/// </summary>
	void ShareDrawing(string mode)
	{
		waitPanel.SetActive(true);
        if (mode == "puzzle") {
			fetchTextureFullPuzzle();
        } else {
			fetchTextureFullShare();
		}

		if (mode == "all") {
			Sharing.ShareImageTextureOnAndroidWithMethod(SettingsLocale.ShareMessage + SettingsTheme.AppHttpUrl, sharingTexture, sharingMethods.General);
		} else if (mode == "face") {
			// This mode sends only the app link, without the localized share message.
			Sharing.ShareImageTextureOnAndroidWithMethod(SettingsTheme.AppHttpUrl, sharingTexture, sharingMethods.Facebook);
		} else if(mode == "mail") {
			Sharing.ShareImageTextureOnAndroidWithMethod(SettingsLocale.ShareMessage + SettingsTheme.AppHttpUrl, sharingTexture, sharingMethods.Email);
		} else if(mode == "twit") {
			Sharing.ShareImageTextureOnAndroidWithMethod(SettingsLocale.ShareMessage + SettingsTheme.AppHttpUrl, sharingTexture, sharingMethods.Twitter);
		} else if(mode == "whatsapp") {
			Sharing.ShareImageTextureOnAndroidWithMethod(SettingsLocale.ShareMessage + SettingsTheme.AppHttpUrl, sharingTexture, sharingMethods.Whatsapp);
		} else if (mode == "puzzle") {
            Sharing.ShareImageTextureOnAndroidWithMethod(SettingsLocale.ShareMessage + SettingsTheme.AppHttpUrl, puzzleTexture, sharingMethods.Puzzle);
        }
	}

    public void ShareOniOS()
    {
        StartCoroutine(shareOniOS());
    }

    /// <summary>
    /// Only captures the share image into the public sharingTexture and then hides the wait panel.
    /// No share call is made here.
    /// </summary>
    IEnumerator shareOniOS()
    {
        PopupManager.instance.CloseAllPopups();
        waitPanel.SetActive(true);

        yield return null;
        
		fetchTextureFullShare();

        waitPanel.SetActive(false);
    }
	
	/// <summary>
	/// Maps each saved drawing's _total file path to its last write time, across four listings.
	/// Each listing has its own try, so an exception, including a duplicate key from Add, ends only
	/// that listing and keeps the entries already added.
	/// </summary>
	public Dictionary<string, DateTime> getSavedDrawingFileNames()
	{
		var drawings = new Dictionary<string, DateTime>();

		try
		{
			var filePaths = UnifiedIO.Directory.EnumerateFiles(SubDirectoryClear + "/");
			foreach (var fileName in filePaths)
			{
				// Only thumbnails are listed, so each drawing appears once even though it has
				// several files.
				if (!fileName.Contains("total")) continue;

				drawings.Add(SubDirectoryClear + "/" + fileName, System.IO.File.GetLastWriteTime(UnifiedIO.SystemIO.Path.GetFullPath(SubDirectoryClear + "/" + fileName)));
			}
		}
		catch (Exception)
		{
		}

		try
		{
            var filePaths = UnifiedIO.Directory.EnumerateFiles(SubDirectoryCreatedMandalaColoredPage + "/");
			foreach (var fileName in filePaths)
			{
				if (!fileName.Contains("total")) continue;

                drawings.Add(SubDirectoryCreatedMandalaColoredPage + "/" + fileName, System.IO.File.GetLastWriteTime(UnifiedIO.SystemIO.Path.GetFullPath(SubDirectoryCreatedMandalaColoredPage + "/" + fileName)));
			}
		}
		catch (Exception)
		{
		}

		try
		{
			var filePaths = UnifiedIO.Directory.EnumerateFiles(string.Empty);
			foreach (var fileName in filePaths)
			{
				if (!fileName.Contains("total")) continue;

				// In this listing the key is the returned name with any leading '/' removed, and
				// the full path is taken from the name as returned.
				drawings.Add(fileName.TrimStart("/".ToCharArray()), System.IO.File.GetLastWriteTime(UnifiedIO.SystemIO.Path.GetFullPath(fileName)));
			}
		}
		catch (Exception)
		{
		}

		try
		{
			var filePaths = UnifiedIO.Directory.EnumerateFiles(SubDirectoryMystery + "/");
			foreach (var fileName in filePaths)
			{
				if (!fileName.Contains("total")) continue;

				drawings.Add(SubDirectoryMystery + "/" + fileName, System.IO.File.GetLastWriteTime(UnifiedIO.SystemIO.Path.GetFullPath(SubDirectoryMystery + "/" + fileName)));
			}
		}
		catch (Exception)
		{
		}

		return drawings;

	}

    /// <summary>
    /// Lists the clean created mandalas. Every file containing "mandala_" is included, so both the
    /// image and its _thumb file appear as keys.
    /// </summary>
    public Dictionary<string, DateTime> getCreatedColoringpageFileNames()
    {
        var drawings = new Dictionary<string, DateTime>();

		try
		{
			var filePaths = UnifiedIO.Directory.EnumerateFiles(SubDirectoryCreatedMandalaCleanPage + "/");
			foreach (var fileName in filePaths)
			{
				if (!fileName.Contains("mandala_"))
					continue;

				drawings.Add(SubDirectoryCreatedMandalaCleanPage + "/" + fileName, System.IO.File.GetLastWriteTime(UnifiedIO.SystemIO.Path.GetFullPath(SubDirectoryCreatedMandalaCleanPage + "/" + fileName)));
			}
		}
		catch (Exception)
		{
		}

        return drawings;
    }

    /// <summary>
    /// Pairs child i of the stamp container with child i of the text container whenever the stamp
    /// child is active. One order counter runs across both kinds, so stamps and texts share a
    /// single sorting sequence. For example, a stamp-only child then a child with both gives stamp
    /// 0, stamp 1, text 2. Returns false if any write fails.
    /// </summary>
    public bool SaveStampsAndTexts(string DirFileName)
	{
		StampList.Clear();
		TextList.Clear();

		StampObject stampObject = null;
		TextObject textObject = null;

		var order = 0;
		for (var i = 0; i < Singleton<StampManager>.Instance.StampContainerParent.childCount; i++)
		{
			if (Singleton<StampManager>.Instance.StampContainerParent.GetChild(i).gameObject.activeInHierarchy)
			{
				stampObject = Singleton<StampManager>.Instance.StampContainerParent.GetChild(i).GetComponent<StampObject>();
				textObject = Singleton<TextManager>.Instance.TextContainerParent.GetChild(i).GetComponent<TextObject>();
                if (stampObject != null)
				{
					StampList.Add(new StampSaveObject(stampObject.ContainerRectPositionX, stampObject.ContainerRectPositionY, stampObject.ContainerRectSizeDeltaX, stampObject.ContainerRectSizeDeltaY, stampObject.ContainerRectRotationZ, stampObject.FlipX, stampObject.FlipY, stampObject.SpriteName, order));
					stampObject = null;
					order++;
				}

				if (textObject != null)
				{
					TextList.Add(new TextSaveObject(textObject.ContainerRectPositionX, textObject.ContainerRectPositionY, textObject.ContainerRectSizeDeltaX, textObject.ContainerRectSizeDeltaY, textObject.ContainerRectRotationZ, textObject.TextColor, textObject.Font, textObject.FontStyle, textObject.ParsedText, textObject.IsNonLatin, order));
					textObject = null;
					order++;
				}

			}
		}

		#region serialize and write

		Stream stream = null;
		try
		{
			// Each file is created empty before its write stream is opened. The stamps go to .xml
			// and the texts to _text.xml.
			UnifiedIO.File.CreateEmpty(DirFileName + ".xml");
			stream = UnifiedIO.File.GetWriteStream(DirFileName + ".xml");
			var serializer = new XmlSerializer(StampList.GetType());
			serializer.Serialize(stream, StampList);
			stream.Close();
			UnifiedIO.File.CreateEmpty(DirFileName + "_text.xml");
			stream = UnifiedIO.File.GetWriteStream(DirFileName + "_text.xml");
			serializer = new XmlSerializer(TextList.GetType());
			serializer.Serialize(stream, TextList);
			stream.Close();
		}
		catch (Exception)
		{
			// The stream is closed on failure too. The false result makes the caller skip the PNGs
			// and remove what was written.
			if (stream != null)
				stream.Close();
			return false;
		}
		return true;

		#endregion
	}

	/// <summary>
	/// Prefers the .xml file and falls back to .csl, which BinaryFormatter reads. With neither file
	/// present, the list stays empty. The using statement covers the whole if chain that follows
	/// it.
	/// </summary>
	public void LoadStamps(string filenaam)
	{
		StampList.Clear();

		string saveType = null;
		if (UnifiedIO.File.Exists(filenaam + ".xml"))
		{
			saveType = ".xml";
		} else if (UnifiedIO.File.Exists(filenaam + ".csl"))
		{
			saveType = ".csl";
		}

		if (saveType != null)
		{	
			using (var stream = UnifiedIO.File.GetReadStream(filenaam + saveType))
			if (saveType == ".xml")
			{
				var serializer = new XmlSerializer(StampList.GetType());
				StampList = serializer.Deserialize(stream) as List<StampSaveObject>;
			} else if (saveType == ".csl")
			{
				var bf = new BinaryFormatter();
				StampList = bf.Deserialize(stream) as List<StampSaveObject>;
			}
		}
	}

	/// <summary>
	/// Only the XML text format is read. If the file is missing, TextList stays empty.
	/// </summary>
	public void LoadTexts(string filenaam)
	{
		TextList.Clear();

		string saveType = null;
		if (UnifiedIO.File.Exists(filenaam + "_text.xml"))
		{
			saveType = "_text.xml";
		}

		if (saveType != null)
		{
			using (var stream = UnifiedIO.File.GetReadStream(filenaam + saveType))
			if (saveType == "_text.xml")
			{
				var serializer = new XmlSerializer(TextList.GetType());
				TextList = serializer.Deserialize(stream) as List<TextSaveObject>;
			}
		}
	}

	/// <summary>
	/// Chooses how stamps and texts are redrawn. Without texts, one stamp, or several stamps that
	/// all have order 0, are drawn in list order. Otherwise orders 0 to count-1 are walked, drawing
	/// the stamp and then the text for each order. For example, stamp 0, text 1, stamp 2 are drawn
	/// in that sequence.
	/// </summary>
	public void DrawLoadedObjects()
	{
		var textcount = TextList.Count;
		var stampcount = StampList.Count;
		if (stampcount + textcount == 0)
			return;

		var simple = true;
		if (textcount == 0) 
		{
			if (stampcount == 1) 
			{
				simple = true;
			} else if (stampcount > 1) 
			{
				foreach (var stamp in StampList) 
				{
					if (stamp.sortingOrder != 0) 
					{
						simple = false;
						break;
					}
				}
			}
		} else if (textcount > 0)
		{
			simple = false;
		}
        
        if (simple) // sortingorders in stamp and text seperate in simplestack, no text over stamps or stamps over texts
        {
			ToggleStampBar(true);
            foreach (var stampObject in StampList)
			{
				if (stampObject != null) 
				{
					stampDrawer.DrawFromObject(stampObject);
				}
			}
			ToggleStampBar(false);
        }
		else // sortingorders in stamp and text mixed, texts and stamps can be in any order
		{
			ToggleStampBar(true);
			var totalCount = StampList.Count + TextList.Count;
            StampSaveObject joinStamp = null;
			TextSaveObject joinText = null;
			for (var currentIndex = 0; currentIndex < totalCount; currentIndex++) 
			{
				try
				{
					// First throws when no stamp has this order. The catch skips that order, so
					// gaps in the numbering are drawn as nothing.
					joinStamp = StampList.Where(s => s.sortingOrder == currentIndex).First();
					if (joinStamp != null) 
					{
						stampDrawer.DrawFromObject(joinStamp);
                        joinStamp = null;
					}
				}
				catch (Exception)
				{
				}

                try {
					// The same lookup for texts. Orders at or above the total count are never
					// reached.
					joinText = TextList.Where(s => s.sortingOrder == currentIndex).First();
					if (joinText != null) 
					{
						textDrawer.DrawFromObject(joinText);
                        joinText = null;
					}
				}
				catch
				{
				}
			}
			ToggleStampBar(false);
        }
    }

	/// <summary>
	/// The stamp bar is switched on or off. In the simple theme the coloring GUI canvas is switched
	/// with it, as DrawLoadedObjects does around redrawing.
	/// </summary>
	public void ToggleStampBar(bool pActive) 
	{
		if (SettingsTheme.IsSimpleTheme) 
		{
			coloringGUICanvas.SetActive(pActive);
		}
		stampBar.SetActive(pActive);


	}
		

}
