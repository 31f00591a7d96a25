using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//This is the central class for coloring page. At Clear the page we can create floodfill, the main tool in the app,
//here the page is build up, floodfill initiated, imediately color loaded at after user acttion, e.g. load drawing, or clear canvas
public class Coloring : Singleton<Coloring> {

	[SerializeField]
	GameObject loadedDrawingGameObject;
	[SerializeField]
	Camera mainCam;
	public FillDrawer fillDrawer;
	[SerializeField]
	SpriteRenderer kleurplaatRenderer;
	public string currentKleurplaat;

	Color32[] readingColors; 

	//boolReadingColor is used for fast floodfill checking. We are not flooding real texts, but our array of booleans. 
	public bool[] boolReadingColor; 

	bool doReadCanvas = false;

	AfterClearDelegate afterClearDelegate;

	delegate void AfterClearDelegate ();

	GameObject srcObject;

	[SerializeField]
	string name;
	public string Name {
		get {
			return name;
		}
		set {
			name = value;
		}
	}

	//this  holds the thumbnail of a coloringpage. We use it for highlighting the 'aktueller Fortschritt'
	[SerializeField]
	GameObject currentThumbnailObject;
	public GameObject CurrentThumbnailObject {
		get {
			return currentThumbnailObject;
		}
		set {
			currentThumbnailObject = value;
		}
	}

	[SerializeField]
	ColoringPageTypes currentType;
	public ColoringPageTypes CurrentType {
		get {
			return currentType;
		}
		set {
			currentType = value;
		}
	}

	public InitColoringpageIndex initColoringPageIndex;

	public SpriteRenderer kleurplaatOffset1;
	public SpriteRenderer kleurplaatOffset2;

	System.Random random = new System.Random();

	[SerializeField]
	SpriteSwap mysteryButtonSpriteSwap;

	public void handleCanvasSizeChange(){
		// Both buffers must hold exactly width × CanvasHeight entries. scanForFloodFillPhase2
		// indexes boolReadingColor over the whole clean texture, so that texture has to be this
		// size.
		boolReadingColor = new bool[Screen.width * CanvasBackground.Instance.CanvasHeight];
		readingColors = new Color32[CanvasBackground.Instance.CanvasHeight * Screen.width];
	}
		

	/// <summary>
	/// Runs the pending after-clear action at most once, then drops it.
	/// </summary>
	public void ProcessClearDelegate(){
		if (afterClearDelegate != null) {
			afterClearDelegate ();
		}
		afterClearDelegate = null;
	}

	public void ResetClearDelegate(){
		afterClearDelegate = null;
	}

	ColoringPageThumbnail activeColoringpageThumbnail;

	// create clear canvas 
	public void loadKleurplaatFromImage(ColoringPageThumbnail kleurplaatThumbnail){
		
		// Kept so loadKleurplaat can reset the thumbnail's click state once its coroutine
		// finishes.
		activeColoringpageThumbnail = kleurplaatThumbnail;
		kleurplaatThumbnail.ShowClick ();
		WindowManager.instance.ShowColoringCanvasBackground (true);

		// Must come before SwitchToPage("canvas"), because the size check does nothing while the
		// canvas page is active.
		CanvasBackground.Instance.checkChangedScreenHeight();
		DrawerMain.Instance.ClearCanvas();

		kleurplaatOffset1.gameObject.SetActive (false);
		kleurplaatOffset2.gameObject.SetActive (false);

		PushNotifier.ScheduleNotificationFinishColoringPage ();

		currentThumbnailObject = kleurplaatThumbnail.gameObject;
		name = kleurplaatThumbnail.ColoringPageName;

		// create templated coloring page from clear canvas + save drawing
		if (kleurplaatThumbnail.IsColoringPage && kleurplaatThumbnail.IsSavedDrawing) {											// coloring page and saved drawing
			
			WindowManager.instance.SwitchToPage("canvas");

			if (kleurplaatThumbnail.IsCreatedMandala) {																			//created mandala
				currentType = ColoringPageTypes.ColoredLoadedMandala;
			} else {
				currentType = ColoringPageTypes.LoadedColoringPage;
			}
			StartCoroutine (loadKleurplaat (name, kleurplaatThumbnail.IsMysteryColoringPage, true, kleurplaatThumbnail.IsCreatedMandala));

			// StartCoroutine runs loadKleurplaat only up to its first yield. These flags are set
			// before the page and drawing are actually loaded.
			DrawerMain.Instance.BoolCanvasClear = false;										
			DrawerMain.Instance.BoolSaveNecessary = false;
			MainColorBarController.Instance.LoadColorHistory (name);

			Tracking.Instance.logScreen("Canvas: Colored Coloring Page");

		} 
		// create clear drawing page with still there drawing
		else if (!kleurplaatThumbnail.IsColoringPage && kleurplaatThumbnail.IsSavedDrawing) {										// not coloring page and saved drawing

			WindowManager.instance.SwitchToPage("canvas");

			currentType = ColoringPageTypes.LoadedClearPage;

			kleurplaatRenderer.sprite = null;
			DrawerMain.Instance.SetFloodfillEnabled(false);
			DrawerMain.Instance.DrawingEnabled = true;
			SaveLoad.Instance.DrawDrawingOnCanvas(name);
			DrawerMain.Instance.DrawingEnabled = true;
			DrawerMain.Instance.SetFloodfillEnabled(false);
			WindowManager.instance.ActivateDrawingToolButton("Line", false);
			MainColorBarController.Instance.ResetColorBar();
			DrawerMain.Instance.BoolCanvasClear = false;										
			DrawerMain.Instance.BoolSaveNecessary = false;
			MainColorBarController.Instance.ShowColorScrollExample();

			Tracking.Instance.logScreen("Canvas: Colored Blank Page");

			loadedDrawingGameObject.SetActive(true);
			// This branch starts no coroutine, so the click state is reset here instead of in
			// loadKleurplaat.
			kleurplaatThumbnail.ResetClick ();

		} 
		// create clear coloring page
		else {																													// not coloring page and not saved drawing

			WindowManager.instance.SwitchToPage("canvas");

			loadedDrawingGameObject.SetActive (false);
	
			if (kleurplaatThumbnail.IsCreatedMandala) {																			//created mandala
				currentType = ColoringPageTypes.CleanLoadedMandala;
			} else {
				currentType = ColoringPageTypes.CleanColoringPage;
			}

			StartCoroutine (loadKleurplaat (name, false, false, kleurplaatThumbnail.IsCreatedMandala));

			DrawerMain.Instance.BoolCanvasClear = true;											
			DrawerMain.Instance.BoolSaveNecessary = false;

			Tracking.Instance.logScreen("Canvas: Clear Coloring Page: " + name);
			Tracking.Instance.logSelectColoringPageEvent (name);
		}
	}
		

	// remove the timestamp from savefile name
	private string removeTimestampFromFilename(string filename) {
		// most recent version
		if(System.Text.RegularExpressions.Regex.IsMatch (filename, "_[0-9][0-9]_[0-9][0-9]_[0-9][0-9]_[0-9][0-9]_[0-9][0-9]_[0-9][0-9]")) {
			// Each "_dd" group is 3 characters, so six groups strip 18. The patterns are checked
			// longest first because the shorter ones also match longer stamps. The match is not
			// anchored, so the stamp is assumed to end the name.
			filename = filename.Substring(0, filename.Length - 18);
		// version where minute was not leading 0
		} else if(System.Text.RegularExpressions.Regex.IsMatch (filename, "[0-9][0-9]_[0-9][0-9]_[0-9][0-9]_[0-9][0-9]_[0-9][0-9]_[0-9][0-9]")) {
			// Six digit pairs joined by five underscores are 17 characters.
			filename = filename.Substring(0, filename.Length - 17);
		// version where year was 2 digits
		} else if(System.Text.RegularExpressions.Regex.IsMatch (filename, "[0-9][0-9]_[0-9][0-9]_[0-9][0-9]_[0-9][0-9]_[0-9][0-9]")) {
			// Five digit pairs joined by four underscores are 14 characters.
			filename = filename.Substring(0, filename.Length - 14);
		}
		return filename;
	}

	IEnumerator loadKleurplaat (string naam, bool doMystery, bool doLoadSavedDrawing, bool isCreatedMandala)
	{	
		//kleurplaat setting - size, sprite,  offset
		ZoomContainer.Instance.ResetZoom ();
		// Waits one frame so the zoom reset has taken effect before the sizes and positions below
		// are computed.
		yield return 1;
		DrawerMain.Instance.DrawingEnabled = false;
		// The tint stays black unless the mystery branch below switches it to white.
		kleurplaatRenderer.color = Color.black;
		Texture2D kleurplaatTexture;
		float scaleFactor;

		if (isCreatedMandala) {																			// created mandala
			if (doLoadSavedDrawing) {																	// saved created page
				string pureFilename = removeTimestampFromFilename(naam);
				// The first 14 characters of the name are dropped before the clean-page folder is
				// prefixed. A name shorter than 14 throws ArgumentOutOfRangeException.
				kleurplaatTexture = SaveLoad.Instance.GetTextureFromDisk (SaveLoad.Instance.SubDirectoryCreatedMandalaCleanPage + pureFilename.Substring(14) + ".png");
			} else {																					//clear created page
				kleurplaatTexture = SaveLoad.Instance.GetTextureFromDisk(naam + ".png");
			}
			scaleFactor = 1f;
		} else {																						//gereleased page
			kleurplaatTexture = GetTextureOfDeliveredColoringPage(naam, doMystery, doLoadSavedDrawing);	//coloring pages can have more of a padding around them
			// Fits the page into 90% of the limiting dimension. A 1024×1024 page on a 1080 wide,
			// 1805 tall canvas gives min(1.763, 1.055) * 0.9 ≈ 0.949.
			scaleFactor = Mathf.Min(CanvasBackground.Instance.CanvasHeight / (float)kleurplaatTexture.height, Screen.width / (float)kleurplaatTexture.width) * 0.9f;
		}

		// handling rest of scaling to round pixel to make better offset visibility and less oddities in sprites
		float prospectedPixelsHeight = kleurplaatTexture.height * scaleFactor;
		// Snaps the scale so the page height is a whole number of pixels; the scale becomes
		// floor(h·s) / h. 1024 * 0.949 ≈ 971.9, so the scale becomes 971 / 1024.
		scaleFactor /= (prospectedPixelsHeight / Mathf.FloorToInt(prospectedPixelsHeight));

		// caculation offeset of pageRendering to move it to screen center
		int offsetLeft = Mathf.RoundToInt((Screen.width - kleurplaatTexture.width * scaleFactor) / 2);
		// Centres the page in the canvas. For (1080 - 971) / 2 = 54.5, RoundToInt gives 54 because
		// halves round to even. The bottom offset is (1805 - 971) / 2 = 417.
		int offsetBottom = Mathf.RoundToInt ((CanvasBackground.Instance.CanvasHeight - kleurplaatTexture.height * scaleFactor) / 2);

		if (kleurplaatRenderer.sprite != null)
			Destroy(kleurplaatRenderer.sprite.texture);
		// The previous sprite and its texture are destroyed so repeated page loads do not keep old
		// textures alive.
		Destroy(kleurplaatRenderer.sprite);
		// The pivot is bottom-left and pixels-per-unit is 1 / scale, so each texture pixel covers
		// scaleFactor world units (screen pixels).
		kleurplaatRenderer.sprite = Sprite.Create (kleurplaatTexture, new Rect (0, 0, kleurplaatTexture.width, kleurplaatTexture.height), new Vector2 (0, 0), 1f / scaleFactor);
		// The zoom container's local position is subtracted so the page ends up at the centring
		// offset, wherever the container currently sits.
		kleurplaatRenderer.transform.localPosition = new Vector3 (offsetLeft - ZoomContainer.Instance.transform.localPosition.x, offsetBottom - ZoomContainer.Instance.transform.localPosition.y, 0);

		if (Screen.height< 1200 && Screen.height > SettingsTheme.smallScreenHeight) {
			if (doMystery) {	//text mystery page has more padding arund the picure that, so slightly more offset need
				kleurplaatOffset1.transform.localPosition = new Vector3 (0.15f, 0.15f, 0.1f);
				kleurplaatOffset2.transform.localPosition = new Vector3 (-0.15f, 0.15f, 0.1f);
			} else {
				kleurplaatOffset1.transform.localPosition = new Vector3 (0.08f, 0.0f, 0f);
				kleurplaatOffset2.transform.localPosition = new Vector3 (0.0f, -0.08f, 0f);		
			}
			kleurplaatOffset1.sprite = kleurplaatRenderer.sprite;
			kleurplaatOffset2.sprite = kleurplaatRenderer.sprite;

			kleurplaatOffset1.gameObject.SetActive (true);
			kleurplaatOffset2.gameObject.SetActive (true);
		}
		

		// Runs after the sprite is placed and before the filter mode changes below.
		ScanForFloodfill();																				//Set Floodfilling environment

		// Non-mystery pages get outline copies: two on screens taller than smallScreenHeight, one
		// otherwise. These positions replace the ones set above.
		if (!doMystery) {																				//mystery page is not offseted
			if (Screen.height > SettingsTheme.smallScreenHeight) {
				kleurplaatOffset1.transform.localPosition = new Vector3 (0.4f, 0.4f, 0f);
				kleurplaatOffset2.transform.localPosition = new Vector3 (-0.4f, 0.4f, 0f);	
				kleurplaatOffset1.sprite = kleurplaatRenderer.sprite;
				kleurplaatOffset1.gameObject.SetActive (true);
				kleurplaatOffset2.sprite = kleurplaatRenderer.sprite;
				kleurplaatOffset2.gameObject.SetActive (true);
			} else {
				kleurplaatOffset1.transform.localPosition = new Vector3 (0.3f, 0.3f, 0f);	
				kleurplaatOffset1.sprite = kleurplaatRenderer.sprite;
				kleurplaatOffset1.gameObject.SetActive (true);			
			}
		}

		// Mystery pages hide both copies and switch to a white tint. Resetting doMystery only
		// affects this local copy.
		if (doMystery) {	
			kleurplaatOffset1.gameObject.SetActive (false);
			kleurplaatOffset2.gameObject.SetActive (false);
			doMystery = false;
			kleurplaatRenderer.color = Color.white;
			PopupManager.instance.CloseAllPopups();
		}
		// Delivered pages are decoded with point filtering; bilinear is switched on only after the
		// floodfill scan.
		kleurplaatTexture.filterMode = FilterMode.Bilinear;
		kleurplaatTexture.wrapMode = TextureWrapMode.Clamp;

		if(doLoadSavedDrawing) {
			SaveLoad.Instance.DrawDrawingOnCanvas(naam);
			loadedDrawingGameObject.SetActive(true);
			// Waits a frame after drawing the saved image before the colour history is reloaded.
			yield return 2;
			MainColorBarController.Instance.LoadColorHistory (naam);									//load color , where it were used for some reasons reset when loading drawing
		}
		// A Unity object tests false when it is null or destroyed.
		if (activeColoringpageThumbnail) {
			activeColoringpageThumbnail.ResetClick ();
		}
	}

	private Texture2D GetTextureOfDeliveredColoringPage(string filenameColoringPage, bool doMystery, bool doLoadSavedDrawing) {
		string coloringpageFolder = "ColoringPages";
		string deliveredScalefolder;
		string deprecatedPath = "DeprecatedColoringPages";

		if(doMystery && doLoadSavedDrawing) {
			// Saved mystery names lose their first 8 characters here. A shorter name throws
			// ArgumentOutOfRangeException.
			filenameColoringPage = filenameColoringPage.Substring(8, filenameColoringPage.Length-8);
		}

		// workaround: cut off the timestamp from old saved mystery files
		filenameColoringPage = removeTimestampFromFilename(filenameColoringPage);

		// A height exactly equal to smallScreenHeight uses the 1024 set.
		if (Screen.height < SettingsTheme.smallScreenHeight) {				// choose from phone-fitting or larger images
			deliveredScalefolder = "/480/";
		} else {
			deliveredScalefolder = "/1024/";
		}

		// Pages are stored as binary TextAssets. LoadImage resizes the 1×1 placeholder to the
		// decoded image.
		TextAsset bindata = Resources.Load(coloringpageFolder + deliveredScalefolder + filenameColoringPage) as TextAsset;	// specify coloringpage name
		if (bindata == null) {											// this coloring page is deprecated and has to be searched for elsewhere
			bindata = Resources.Load(deprecatedPath + deliveredScalefolder + filenameColoringPage) as TextAsset;			
			Texture2D deprecatedTexture = new Texture2D(1,1,TextureFormat.Alpha8, false);

			// When neither folder has the page, a 1×1 texture is returned instead of null, so the
			// caller's size calculations still run.
			if (bindata == null)
				return deprecatedTexture;

			deprecatedTexture.filterMode = FilterMode.Point;
			deprecatedTexture.LoadImage(bindata.bytes);

			return deprecatedTexture;

		}

		Texture2D kleurplaatTexture = new Texture2D(1,1,TextureFormat.Alpha8, false);
		kleurplaatTexture.filterMode = FilterMode.Point;
		kleurplaatTexture.LoadImage(bindata.bytes);
		return kleurplaatTexture;
	}

	//Initializes floodfill environment -> texture
	private void ScanForFloodfill()
	{
		SaveLoad.Instance.fetchTextureClean ();
		scanForFloodFillPhase2 ();
	}

	IEnumerator ScanForFloodfillInCoroutine(bool useCreatedMandala)
	{
		int oldCullingMask = mainCam.cullingMask;

		if(useCreatedMandala) {
			// Only the Default layer is rendered, with thinner lines, for one frame while the
			// clean texture is captured.
			mainCam.cullingMask = 1 << LayerMask.NameToLayer("Default");													//Only draw Mandalador layer

			MandalaCreator.Instance.setAllLinesToSmallerWidth (); 
			yield return 1;
		} else {
			// Any yielded value, including 0, waits one frame.
			yield return 0;
		}

		SaveLoad.Instance.fetchTextureClean ();

		if(useCreatedMandala) {
			MandalaCreator.Instance.setAllLinesToDefaultWidth ();
			// The camera mask and line width are restored before the scan reads the texture.
			mainCam.cullingMask = oldCullingMask;													//restore drawing layers
			yield return 1;
		}
		scanForFloodFillPhase2 ();
	}

	//floodfillenvironment from taken from saveloader
	private void scanForFloodFillPhase2(){
		// The pixel count must match boolReadingColor's length, which is width × CanvasHeight.
		readingColors = SaveLoad.Instance.SavingTextureClean.GetPixels32 ();
		int lastRowStart = readingColors.Length - Screen.width;
		int lastColumn = Screen.width - 1;
		int size = readingColors.Length;
		byte threshold = 240;
		for (int i = 0; i < size; i++) {
			// Only the red channel is tested. Red 239 or less marks a wall; 240 and above is
			// fillable.
			boolReadingColor [i] = readingColors [i].r < threshold;
		}
		// The first and last rows are forced to walls so a fill can never leave the image. At
		// width 1080 and height 1805, lastRowStart is 1,948,320.
		for (int i = 0; i < Screen.width; i++) {
			boolReadingColor [i] = true;
			boolReadingColor [i + lastRowStart] = true;
		}
		// Stepping by the width visits the start of every row; adding lastColumn reaches that
		// row's end.
		for (int i = 0; i < size; i += Screen.width) {
			boolReadingColor [i] = true;
			boolReadingColor [i + lastColumn] = true;
		}

		// Drawing and fill are enabled only once the wall map is complete.
		fillDrawer.ActivateDrawer ();
		DrawerMain.Instance.DrawingEnabled = true;
		DrawerMain.Instance.SetFloodfillEnabled(true);
		WindowManager.instance.ActivateDrawingToolButton("Fill", false);
		MainColorBarController.Instance.ResetColorBar();
		MainColorBarController.Instance.ShowColorScrollExample();							//only switch colors for floodfillin
		if(SettingsTheme.DoShowZoomExplain) PopupManager.instance.ShowZoomExplain (true);				//bad but working. no time left
	}


	// create clear canvas
	public void ShowClearCanvas(){
		
		WindowManager.instance.ShowColoringCanvasBackground (true);
		DrawerMain.Instance.ClearCanvas();
		WindowManager.instance.SwitchToPage("canvas");
		PushNotifier.ScheduleNotificationFinishColoringPage ();

		kleurplaatOffset1.gameObject.SetActive(false);
		kleurplaatOffset2.gameObject.SetActive(false);
		kleurplaatRenderer.sprite = null;
		DrawerMain.Instance.SetFloodfillEnabled(false);
		WindowManager.instance.ActivateDrawingToolButton("Line", false);
		MainColorBarController.Instance.ResetColorBar();
		MainColorBarController.Instance.ShowColorScrollExample();

		DrawerMain.Instance.DrawingEnabled = true;

		name = "clear";
		currentThumbnailObject = null;
		currentType = ColoringPageTypes.CleanClearPage;

		DrawerMain.Instance.DrawingEnabled = true;
		DrawerMain.Instance.BoolSaveNecessary = false;
		Tracking.Instance.logScreen("Canvas: Clear Blank Page");
	}

	//create clear mystery canvas
	public void ShowMysteryCanvas(){

		// A resource that is not a Sprite yields null. One retry is made, then the popups are
		// closed and nothing loads.
		Sprite mysterySprite = initColoringPageIndex.ColoringPageResources[random.Next(initColoringPageIndex.ColoringPageResources.Length)] as Sprite;
		if (mysterySprite == null) {
			mysterySprite = initColoringPageIndex.ColoringPageResources[random.Next(initColoringPageIndex.ColoringPageResources.Length)] as Sprite;
		}
		if (mysterySprite == null) {
			PopupManager.instance.CloseAllPopups();
			return;
		}

		name = mysterySprite.name;

		WindowManager.instance.ShowColoringCanvasBackground (true);
		DrawerMain.Instance.ClearCanvas();
		WindowManager.instance.SwitchToPage("canvas");
		if (SettingsTheme.IsSimpleTheme) {
			StartCoroutine (mysteryButtonSpriteSwap.SetActiveSomeFrames (4));
		}

		// Drawing stays off until loadKleurplaat's floodfill scan enables it.
		DrawerMain.Instance.DrawingEnabled = false;
		DrawerMain.Instance.BoolSaveNecessary = false;
		StartCoroutine (loadKleurplaat (mysterySprite.name, true, false, false));							//load one from neccessary bin with mystery page flag
		WindowManager.instance.ActivateDrawingToolButton("Fill", false);
		MainColorBarController.Instance.ResetColorBar();

		currentThumbnailObject = null;
		currentType = ColoringPageTypes.CleanMysteryPage;

		Tracking.Instance.logScreen ("Canvas: Mystery Page");
		// These run before the coroutine's later frames, which set the copies' state again.
		kleurplaatOffset1.gameObject.SetActive(false);
		kleurplaatOffset2.gameObject.SetActive(false);
	}

	//create cleaqr blank mandala canvas
	public void ShowCreatorCanvas(){
		
		WindowManager.instance.ShowColoringCanvasBackground (true);
		DrawerMain.Instance.ClearCanvas();
		WindowManager.instance.SwitchToPage("mandalacreator");
		kleurplaatRenderer.sprite = null;
		kleurplaatOffset1.gameObject.SetActive(false);
		kleurplaatOffset2.gameObject.SetActive(false);
		
		DrawerMain.Instance.DrawingEnabled = true;

		name = "creator";
		currentThumbnailObject = null;
		currentType = ColoringPageTypes.CleanCreatedMandala;

		DrawerMain.Instance.BoolSaveNecessary = false;
		Tracking.Instance.logScreen("Canvas: Clear Blank Page");
		if(SettingsTheme.DoShowZoomExplain) PopupManager.instance.ShowZoomExplain (true);
	}

	//create clean clear mandala from  blank mandala
	public void ShowColoringPageFromCreator(){
		WindowManager.instance.ShowColoringCanvasBackground (true);

		ZoomContainer.Instance.ResetZoom ();
		WindowManager.instance.SwitchToPage("canvas");
		PushNotifier.ScheduleNotificationFinishColoringPage ();

		DrawerMain.Instance.SetFloodfillEnabled(true);
		MainColorBarController.Instance.ResetColorBar();
		MainColorBarController.Instance.ShowColorScrollExample();
		// The scan spans several frames, so the fill wall map is ready only after it finishes.
		StartCoroutine(ScanForFloodfillInCoroutine(true));									//this time we have additional Mandala bitmap we have to include in floodfilling
		WindowManager.instance.ActivateDrawingToolButton("Fill", false);

		currentType = ColoringPageTypes.CleanCreatedMandala;
		// Clears the undo history so undo cannot step back into creator edits.
		DrawerMain.Instance.clearUndoStack();

		Tracking.Instance.logScreen("Canvas: Created Mandala");

	}
}
