/*
 * Drives the app's top-level screen navigation and the shared toolbar state. SwitchToPage stores
 * the page name in activePage, shows or hides the backgrounds and tool bars, and sets one of three
 * Animator triggers. handleBackButton reads that same activePage string to decide what Escape
 * does. Leaving the canvas starts in CanvasToIndex, which may save through BackAndSave, and
 * finishes in CanvasToIndexPhase2 while busyWithBackToIndex is set; Start hooks that method to
 * PopupManager's afterClosePopup event. Start also picks the index promo buttons, and the other
 * methods set tool toggles, line previews, button tints and the gallery button's state.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using DG.Tweening;

public class WindowManager : MonoBehaviour {

	private static WindowManager _instance;
	/// <summary>
	/// The first read while _instance is null searches the scene with FindObjectOfType and caches
	/// the result. If no WindowManager exists, the getter returns null and searches again on the
	/// next read.
	/// </summary>
	public static WindowManager instance{
		get{ 
			if (_instance == null) {
				_instance = FindObjectOfType<WindowManager>();
			}
			return _instance;
		}
	}

	// initialise variables
	public Animator windowNavigation;

	// gui background to display
	[SerializeField] GameObject shareButton;
	[SerializeField] GameObject indexScreen;
	[SerializeField] GameObject galleryButton;
	[SerializeField] GameObject galleryButtonSelected;
	[SerializeField] GameObject ColoringCanvasBackground;
	[SerializeField] GameObject WasteBasketBackground;
	[SerializeField] GameObject ColoringGUICanvas;
	[SerializeField] GameObject containerClearColoringPages;
	[SerializeField] GameObject panelSavedDrawings;
	[SerializeField] GameObject sliderSavedDrawings;
	[SerializeField] Coloring coloringPage;
	/// <summary>
	/// Expected values are "index", "selectcoloringpage", "selectsaveddrawingpage", "canvas" or
	/// "mandalacreator". SwitchToPage stores even an unknown name, and then no switch case runs for
	/// it.
	/// </summary>
	public string activePage = "index";
	public string ActivePage{ get{ return activePage; } }

	// drawing tools
	[SerializeField] GameObject LineButton;
	[SerializeField] GameObject FillButton;
	[SerializeField] GameObject StampButton;
	[SerializeField] GameObject EraserButton;
	[SerializeField] GameObject TextButton;
	[SerializeField] GameObject FunctionBarCreatorTools;
	[SerializeField] GameObject FunctionBarColoringTools;
	[SerializeField] GameObject SelectBarCreatorTools;
	[SerializeField] GameObject SelectBarColoringTools;
	[SerializeField] GameObject MandalaCreationHelperLines;
	[SerializeField] ShowExtendBar showExtendBar;
	/// <summary>
	/// SetLineTextures and SetLineSizePercentage skip null slots, so some of the five entries may
	/// be left unassigned.
	/// </summary>
	[SerializeField] Image[] GuiLineTextures = new Image[5];

	// stamp scroll
	[SerializeField] ScrollRect StampScrollRect;
	/// <summary>
	/// Set once the stamp hint has played. SwitchToPage("canvas") clears it, so the hint plays
	/// again on each visit to the canvas.
	/// </summary>
	bool StampScrollShown = false;

	// text scroll
	[SerializeField] ScrollRect TextScrollRect;
	/// <summary>
	/// Unlike StampScrollShown, this private flag is never cleared in this class, so the text hint
	/// plays at most once per instance.
	/// </summary>
	bool TextScrollShown = false;

	// line thickness
	[SerializeField] LineDrawer lineDrawer;

	// overschot bij verwijdering uit rainbow
	public float verspringingScrollrectBijVerwijderingRainbow = 0f;

	// promotion
	[SerializeField] GameObject MoreAppsButton;
	[SerializeField] GameObject ReviewButton;
	[SerializeField] GameObject FacebookShareAppButton;
	[SerializeField] GameObject NoAdsButton;
	[SerializeField] GameObject FacebookOpenPageButton;
	[SerializeField] GameObject EbookIndexButton;

	[SerializeField] GameObject popupReview;
	[SerializeField] GameObject popupRevieClean;
	[SerializeField] GameObject popupSpecificApp;
	[SerializeField] GameObject popupOtherApps;

	// backgrounds
	[SerializeField] Image indexBackgroundImage;
	[SerializeField] Image[] BackgroundsWhiteColorOverride = new Image[12];

	[SerializeField] Toggle homeButtonToggle;
	[SerializeField] Toggle galleryButtonToggle;

	/// <summary>
	/// Records the state last applied by MakeGalleryButtonActive, which returns early when asked
	/// for that same state. It starts as true, so a first call with true changes nothing.
	/// </summary>
	bool isGalleryButtonActive = true;

	// before close
	bool CloseByBackButtonTried = false;


	// Use this for initialization
	void Start () {
		
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			shareButton.SetActive (false);
		}
		if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.WP8Player) {
			MoreAppsButton.SetActive (false);
		}
		SetIndexPromoButtons ();

		if (!SettingsTheme.IsSimpleTheme) {
			setIndexBackgroundImage ();
		}

		// This makes every popup close run CanvasToIndexPhase2. That method only acts while a
		// return from the canvas is pending.
		PopupManager.instance.afterClosePopup += CanvasToIndexPhase2;
	}
	
	// Update is called once per frame
	void Update () {
		// Unity reports the Android back button as KeyCode.Escape, so hardware back presses end up
		// here too.
		if(Input.GetKeyDown(KeyCode.Escape)){
			handleBackButton ();
		}
	}
		

	/// <summary>
	/// All three triggers are reset first, so a trigger set earlier but not yet used by the
	/// Animator cannot fire after the one set below.
	/// </summary>
	public void SwitchToPage(string page){
		windowNavigation.ResetTrigger ("trgShowCanvas");
		windowNavigation.ResetTrigger ("trgShowColoringpages");
		windowNavigation.ResetTrigger ("trgShowIndex");

		Singleton<CanvasBackground>.Instance.checkChangedScreenHeight ();

		// With categories on, entering the index or the page list goes back to the category
		// overview, so a category that was open is not shown again.
		if (SettingsTheme.UseCategories) {
			if (page == "index" || page == "selectcoloringpage") {
				InitColoringpageIndex.instance.GoToCategoryOverview ();
			}
		}

		// oldpage is kept so the case below can tell when the user is leaving the mandala creator
		// for the index.
		string oldpage = activePage;
		activePage = page;

		switch (page) {
		case "index":
			ShowColoringCanvasBackground (false);
			Singleton<DrawerMain>.Instance.DrawingEnabled = false;
			windowNavigation.SetTrigger ("trgShowIndex");
			Singleton<Tracking>.Instance.logScreen ("Index");
			if (SettingsTheme.IsSimpleTheme && oldpage == "mandalacreator") {
				StartCoroutine(ActivateColoringpageHomeScreenForSimpleThemeAfterFrame());
			}
			break;		
		case "selectcoloringpage":
			ShowColoringCanvasBackground (false);
			containerClearColoringPages.SetActive (true);
			panelSavedDrawings.SetActive (false);
			windowNavigation.SetTrigger ("trgShowColoringpages");
			Singleton<Tracking>.Instance.logScreen ("selectPage");
			break;
		// Uses the same screen and trigger as selectcoloringpage. The only difference is which of
		// the two containers is active.
		case "selectsaveddrawingpage":
			ShowColoringCanvasBackground (false);
			containerClearColoringPages.SetActive (false);
			panelSavedDrawings.SetActive (true);
			windowNavigation.SetTrigger ("trgShowColoringpages");
			Singleton<Tracking>.Instance.logScreen ("gallery");
			break;
		case "canvas":
			ShowColoringCanvasBackground (true);
			SetGuiForMandalaCreation(false);
			StampScrollShown = false;
			ColoringGUICanvas.SetActive (true);
			windowNavigation.SetTrigger ("trgShowCanvas");
			break;
		case "mandalacreator":
			ShowColoringCanvasBackground (true);
			SetGuiForMandalaCreation(true);
			ColoringGUICanvas.SetActive (true);
			windowNavigation.SetTrigger ("trgShowCanvas");
			Singleton<Tracking>.Instance.logScreen ("Mandala Creator");
			Singleton<DrawerMain>.Instance.ChangeDrawingModeToMandalaCreator (true);
			break;
		}
	}
	/// <summary>
	/// The creator and coloring bars are mutually exclusive. true shows the creator bars and helper
	/// lines and hides the coloring bars; false does the reverse.
	/// </summary>
	public void SetGuiForMandalaCreation(bool MandalaCreationEnabled){
		FunctionBarCreatorTools.SetActive (MandalaCreationEnabled);
		SelectBarCreatorTools.SetActive (MandalaCreationEnabled);

		FunctionBarColoringTools.SetActive (!MandalaCreationEnabled);
		SelectBarColoringTools.SetActive (!MandalaCreationEnabled);

		MandalaCreationHelperLines.SetActive (MandalaCreationEnabled);
	}
	public void ShowColoringCanvasBackground(bool PaintingCanvasEnabled){
		ColoringCanvasBackground.SetActive (PaintingCanvasEnabled);
	}

	/// <summary>
	/// One-time hint: sets the stamp list to normalized x 0.13, waits 0.75 s, then gives it a
	/// horizontal velocity of 8000 so its inertia scrolls it visibly. It must be started with
	/// StartCoroutine.
	/// </summary>
	public IEnumerator ShowStampScrollExample(){
		if(!StampScrollShown){
			StampScrollRect.normalizedPosition=new Vector2(0.13f,0);
			yield return new WaitForSeconds(0.75f);
			StampScrollRect.velocity=new Vector2(8000,0);
			StampScrollShown = true;
		}
	}

	public IEnumerator ShowTextScrollExample(){
		if(!TextScrollShown){
			// The text list starts at its far end (normalized x = 1) before the same fling as the
			// stamp hint.
			TextScrollRect.normalizedPosition=new Vector2(1,0);
			yield return new WaitForSeconds(0.75f);
			TextScrollRect.velocity=new Vector2(8000,0);
			TextScrollShown = true;
		}
	}

	public IEnumerator ActivateColoringpageHomeScreenForSimpleThemeAfterFrame(){
		// Yielding a plain value such as 2 waits one frame, not two. After that frame, home is
		// switched on and gallery off.
		yield return 2;
		galleryButtonToggle.isOn = false;
		homeButtonToggle.isOn = true;
	}

	#region toolbars
	// use: WindowManager.instance.ActivateDrawingToolButton("Line", false);
	public void ActivateDrawingToolButton(string ActiveTool, bool boolShowExtendBar){
		// Every tool toggle that is on is switched off first, and then at most one is switched on.
		// After the call only the named tool is on, and an unknown name such as "Brush" leaves all
		// five off.
		if(LineButton.GetComponent<Toggle>().isOn){
			LineButton.GetComponent<Toggle>().isOn = false;
		}
		if(StampButton.GetComponent<Toggle>().isOn){
			StampButton.GetComponent<Toggle>().isOn = false;
		}
		if(FillButton.GetComponent<Toggle>().isOn){
			FillButton.GetComponent<Toggle>().isOn = false;
		}
		if(EraserButton.GetComponent<Toggle>().isOn){
			EraserButton.GetComponent<Toggle>().isOn = false;
		}
		if(TextButton.GetComponent<Toggle>().isOn){
			TextButton.GetComponent<Toggle>().isOn = false;
		}

		switch(ActiveTool){
		case "Line":
			LineButton.GetComponent<Toggle>().isOn = true;
			break;
		case "Stamp":
			StampButton.GetComponent<Toggle>().isOn = true;
			break;
		case "Fill":
			FillButton.GetComponent<Toggle>().isOn = true;
			break;
		case "Eraser":
			EraserButton.GetComponent<Toggle>().isOn = true;
			break;
		case "Text":
			TextButton.GetComponent<Toggle>().isOn = true;
			break;
		default:
			break;
		}
		// The extend bar's visibility is applied after the toggles have changed.
		Singleton<ShowExtendBar>.Instance.SetShown(boolShowExtendBar);
	}

	#endregion
	#region const
	/// <summary>
	/// The branches are checked in priority order and only the first match acts: an ad in progress,
	/// then any open popup, then the canvas states, the list pages, the mandala creator, an open
	/// category, and last the index.
	/// </summary>
	public void handleBackButton(){
		if (Singleton<AdvertisingManager>.Instance.BusyWithInterstitial) {
			Singleton<AdvertisingManager>.Instance.HandleBackButton ();
		} else if (PopupScreen.CurrentlyOpenPopup != PopupType.none) {
			// Once an earlier back press on the index has set CloseByBackButtonTried, a back press
			// while a popup is open quits instead of only closing it.
			if (activePage == "index" && CloseByBackButtonTried) {
				Application.Quit ();
			}
			PopupManager.instance.CloseAllPopups ();
		}else if (activePage == "canvas" && Singleton<ShowExtendBar>.Instance.IsShown) {
			Singleton<ShowExtendBar>.Instance.SetShown (false);
		} else if (activePage == "canvas") {
			if (Singleton<StampManager>.Instance.IsStampInEditMode) {
				Singleton<StampManager>.Instance.DeactivateStampEditMode (false);
			} else {
				CanvasToIndex ();
				// activePage becomes "index" at once, even while the return is still pending, so a
				// further back press is handled as if on the index.
				activePage = "index";
			}
		} else if (activePage == "selectsaveddrawingpage" || (activePage == "selectcoloringpage" && !InitColoringpageIndex.instance.IsCategoryOpen)) {
			SwitchToPage ("index");
			activePage = "index";
		} else if (activePage == "mandalacreator") {
			Singleton<MandalaCreator>.Instance.handleHomeButtonWhenCreating ();
		}  else if (InitColoringpageIndex.instance.IsCategoryOpen) {
			InitColoringpageIndex.instance.GoToCategoryOverview ();
		}else if (activePage == "index") {
			if (CloseByBackButtonTried) {
				Application.Quit ();
			}
			// The AppClose promo moment may open a popup. If none opened, the app quits now;
			// otherwise the flag makes the next back press quit.
			PopupManager.instance.handlePromoPopupMoment (PromoMoment.AppClose);
			if (PopupScreen.CurrentlyOpenPopup == PopupType.none) {
				Application.Quit ();
			} else {
				CloseByBackButtonTried = true;
			}
		}
	}
	#endregion

	#region button pressed
	/// <summary>
	/// First phase of returning to the index: drawing is disabled and busyWithBackToIndex is set.
	/// Then BackAndSave runs if there are unsaved changes or the page is a CleanCreatedMandala;
	/// otherwise the BackToCanvas promo or an interstitial is shown. In both paths the page switch
	/// is left to CanvasToIndexPhase2.
	/// </summary>
	public void CanvasToIndex(){
		Singleton<DrawerMain>.Instance.DrawingEnabled = false;
		busyWithBackToIndex = true; 
		if(Singleton<DrawerMain>.Instance.BoolSaveNecessary || Singleton<Coloring>.Instance.CurrentType == ColoringPageTypes.CleanCreatedMandala){
			StartCoroutine(BackAndSave ());
		}else if(!Singleton<DrawerMain>.Instance.BoolSaveNecessary) { // niet meer opslaan
			PopupManager.instance.handlePromoPopupMoment (PromoMoment.BackToCanvas);
			if (PopupScreen.CurrentlyOpenPopup == PopupType.none) {
				Singleton<AdvertisingManager>.Instance.ShowInterstitial ();
			} 
		}else{
			SwitchToPage("index");
			PopupManager.instance.ShowWait (false);
			busyWithBackToIndex = false;
		}
	}

	/// <summary>
	/// Shows the wait indicator and lets a frame pass before saving, then checks again whether a
	/// save is needed. After one more frame it runs the promo check. The wait indicator stays up
	/// when the interstitial is shown and is hidden here only when a promo popup opened.
	/// </summary>
	IEnumerator BackAndSave(){
		PopupManager.instance.ShowWait (true);
		yield return 1;
		if(Singleton<DrawerMain>.Instance.BoolSaveNecessary || Singleton<Coloring>.Instance.CurrentType == ColoringPageTypes.CleanCreatedMandala){
			Singleton<SaveLoad>.Instance.SaveTotalDrawing();
		}
		yield return 1;
		PopupManager.instance.handlePromoPopupMoment (PromoMoment.BackToCanvas);
		if (PopupScreen.CurrentlyOpenPopup == PopupType.none) {
			Singleton<AdvertisingManager>.Instance.ShowInterstitial ();
		} else {
			PopupManager.instance.ShowWait (false);
		}
	}

	/// <summary>
	/// Runs on every popup close. It only switches to the index while a canvas return is pending,
	/// and clears the flag either way so later popups do not switch pages.
	/// </summary>
	public void CanvasToIndexPhase2(){
		if (busyWithBackToIndex) {
			SwitchToPage ("index");
			PopupManager.instance.ShowWait (false);
			busyWithBackToIndex = false;
		}
		busyWithBackToIndex = false;
	}

	bool busyWithBackToIndex = false;



	/// <summary>
	/// Clears the canvas one frame after the coroutine starts, not immediately. Callers must start
	/// it with StartCoroutine.
	/// </summary>
	public IEnumerator ClearCanvasOnNextFrame(){
		yield return 1;
		Singleton<DrawerMain>.Instance.ClearCanvas();
	}

	/// <summary>
	/// A Screen.height equal to smallScreenHeight takes the large image. If the path is missing,
	/// Resources.Load returns null.
	/// </summary>
	private void setIndexBackgroundImage(){
		if (Screen.height < SettingsTheme.smallScreenHeight) {
			indexBackgroundImage.sprite = Resources.Load<Sprite> ("IndexImage/background-wide-clean-small");
		} else {
			indexBackgroundImage.sprite = Resources.Load<Sprite> ("IndexImage/background-wide-clean-large");
		}
	}

	/// <summary>
	/// All promo buttons are hidden, then shown in two passes. First, each comma-separated
	/// buttons_on_index entry is trimmed, lower-cased and matched. Then fallbacks fill up to three
	/// buttons in this order: review, no-ads, app share, more apps, page. For example, with
	/// "review, iap" both allowed, the count is 2 and FacebookShareAppButton is added if allowed. A
	/// repeated entry counts again while showing the same button, and the first pass has no cap of
	/// three.
	/// </summary>
	public void SetIndexPromoButtons(){
		int numberOfButtonsSet = 0;
		bool reviewIsTooSlow = false;
		bool disableIAP = false;
		bool disableFacebookAppShare = false;


		NoAdsButton.SetActive (false);
		ReviewButton.SetActive (false);
		MoreAppsButton.SetActive (false);
		FacebookShareAppButton.SetActive (false);
		FacebookOpenPageButton.SetActive (false);
		if (!SettingsTheme.IsSimpleTheme) {
			EbookIndexButton.SetActive (false);
		}
		if (!Singleton<AdvertisingManager>.Instance.ShowAds || Application.platform == RuntimePlatform.WP8Player) {
			disableIAP = true;
		}
		// Review is suppressed only on Android, when memory or screen height is below the ini
		// minimums.
		if (Application.platform == RuntimePlatform.Android) {
			if (SystemInfo.systemMemorySize < SettingsIni.iniSettings.min_memory_for_review || Screen.height < SettingsIni.iniSettings.min_screenheight_for_review) {
				reviewIsTooSlow = true;
			}
		}
		// App share needs SocialManager.FacebookInstalled, memory at or above the review minimum,
		// and an available FacebookShareApp promo.
		if (!SocialManager.instance.FacebookInstalled || SystemInfo.systemMemorySize < SettingsIni.iniSettings.min_memory_for_review || !PopupManager.instance.IsPromoAvailable(PopupType.FacebookShareApp)) {
			disableFacebookAppShare = true;
		}

		string[] choiceIndexButtons = SettingsIni.iniSettings.buttons_on_index.Split (',');

		foreach (string menuitem in choiceIndexButtons) {
			if (menuitem.ToLower ().Trim () == "ebook" && Singleton<Ebook>.Instance.EbookAvailableForPurchase && !SettingsTheme.IsSimpleTheme ) {
				EbookIndexButton.SetActive (true);
				numberOfButtonsSet++;
			}
			if (menuitem.ToLower ().Trim () == "facebookappshare" && !disableFacebookAppShare) {
				FacebookShareAppButton.SetActive (true);
				numberOfButtonsSet++;
			}
			if (menuitem.ToLower ().Trim () == "facebookpage") {
				FacebookOpenPageButton.SetActive (true);
				numberOfButtonsSet++;
			}
			if (menuitem.ToLower ().Trim () == "review" && !reviewIsTooSlow) {
				ReviewButton.SetActive (true);
				numberOfButtonsSet++;
			}
			if (menuitem.ToLower ().Trim () == "iap" && !disableIAP) {
				NoAdsButton.SetActive (true);
				numberOfButtonsSet++;
			}
			if(menuitem.ToLower().Trim () == "moreapps" && Application.internetReachability != NetworkReachability.NotReachable){
				MoreAppsButton.SetActive (true);
				numberOfButtonsSet++;
			}
		}

		// The fallback never shows both Facebook buttons, and never a button that is already on
		// screen.
		if (numberOfButtonsSet < 3 && !reviewIsTooSlow && !ReviewButton.activeSelf) {
			ReviewButton.SetActive (true);
			numberOfButtonsSet++;
		}
		if (numberOfButtonsSet < 3 && !disableIAP && !NoAdsButton.activeSelf) {
			NoAdsButton.SetActive (true);
			numberOfButtonsSet++;
		}
		if (numberOfButtonsSet < 3 && !disableFacebookAppShare && !FacebookShareAppButton.activeSelf && !FacebookOpenPageButton.activeSelf) {
			FacebookShareAppButton.SetActive (true);
			numberOfButtonsSet++;
		}
		if (numberOfButtonsSet < 3 && !MoreAppsButton.activeSelf && Application.internetReachability != NetworkReachability.NotReachable) {
			MoreAppsButton.SetActive (true);
			numberOfButtonsSet++;
		}
		if (numberOfButtonsSet < 3 && !FacebookShareAppButton.activeSelf && !FacebookOpenPageButton.activeSelf) {
			FacebookOpenPageButton.SetActive (true);
			numberOfButtonsSet++;
		}
	}


	#endregion

	#region line drawing
	public void SetLineTextures(Sprite sprite){
		foreach (Image Line in GuiLineTextures) {
			if (Line != null) {
				Line.sprite = sprite;
			}
		}
	}

	public void SetLineSizePercentage(int percentage){
		foreach (Image Line in GuiLineTextures) {
			if (Line != null) {
				// The float cast keeps the division exact: 150 gives a scale of 1.5, whereas
				// integer division would turn 50 into 0.
				Line.gameObject.transform.localScale = new Vector3(((float)percentage)/100, ((float)percentage)/100, 1);
			}
		}
		lineDrawer.LineThicknessRelativePercentage = percentage;
	}

	#endregion

	#region button backgrounds
	/// <summary>
	/// When white is selected, every assigned background is tinted grey at 0.7 per channel;
	/// otherwise it is set back to white.
	/// </summary>
	public void SetButtonbackgroundsOnWhiteColor(bool boolWhiteselected){
		Color newColor = new Color (0.7f, 0.7f, 0.7f);
		foreach (Image background in BackgroundsWhiteColorOverride) {
			if (background != null) {
				if (boolWhiteselected) {
					background.color = newColor;
				} else {
					background.color = Color.white;
				}
			}
		}
	}
	#endregion

	#region other apps
	// opens website and closes popup after a while
	public void OpenUrl(string URL){
		// Popups are closed right after OpenURL returns; no delay is applied here.
		Application.OpenURL(URL);

		PopupManager.instance.CloseAllPopups ();

		popupReview.SetActive (false);
		popupRevieClean.SetActive (false);
		popupSpecificApp.SetActive (false);
		popupOtherApps.SetActive (false);
	}
	public void OpenAppStore(string packageName){

		// Builds a store URI from packageName, with a referrer tag ending in
		// SettingsTheme.PackageName. It then closes the same popups as OpenUrl.
		Application.OpenURL("market://details?id=" + packageName + "&referrer=utm_source%3DMoreAppsPopup_" + SettingsTheme.PackageName);
		PopupManager.instance.CloseAllPopups ();

		popupReview.SetActive (false);
		popupRevieClean.SetActive (false);
		popupSpecificApp.SetActive (false);
		popupOtherApps.SetActive (false);

	}
	#endregion

	public void MakeGalleryButtonActive(bool isActive){
		if (isActive == isGalleryButtonActive) {
			return;
		}

		// Outside the simple theme, the method scans the localized sprites for "btn-gallery"
		// (active) or "btn-gallery-grey" (inactive). If neither matches, the old sprite stays, and
		// the Button's enabled state is set to match.
		if (!SettingsTheme.IsSimpleTheme) {
			Sprite sprite;
			foreach (UnityEngine.Object obj in SettingsLocale.instance.LocalizedSprites) {
				if (obj.GetType() == typeof(Sprite)) {
					sprite = obj as Sprite;
					if ((isActive && sprite.name == "btn-gallery") || (!isActive && sprite.name == "btn-gallery-grey")){
						galleryButton.GetComponent<Image> ().sprite = sprite;
					}
				}
			}
			galleryButton.GetComponent<Button> ().enabled = isActive;
		} else {
			// In the simple theme, deactivating fades the button to 0.3 alpha and switches the
			// home toggle on.
			if (!isActive) {
				galleryButton.GetComponent<Image> ().color = new Color (1,1,1,0.3f);
				homeButtonToggle.isOn = true;
			} else {
				galleryButton.GetComponent<Image> ().color = Color.white;
			}
			if (galleryButton.GetComponent<Toggle> ().enabled != isActive) {
				galleryButton.GetComponent<Toggle> ().enabled = isActive;
			}
			galleryButtonSelected.SetActive (isActive);
		}

		// Stored last, so the early return compares against the state that was actually applied.
		isGalleryButtonActive = isActive;

	}
}
