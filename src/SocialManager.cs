/*
 * Holds the share buttons of the main screen and the gallery and sends their presses to Sharing.
 * On Awake it initializes Sharing, then checks whether Facebook, Twitter and WhatsApp are
 * installed and activates the matching buttons. The Facebook check is also stored in PlayerPrefs
 * and drives the app promotion popup and the index promo buttons. Gallery shares send the active
 * coloring page's share image, with a message built from locale and theme settings.
 */
using UnityEngine;
using UnityEngine.UI;

public class SocialManager : MonoBehaviour
{
	/// <summary>
	/// Found lazily with FindObjectOfType on first access; it stays null if the scene has no
	/// SocialManager.
	/// </summary>
	private static SocialManager _instance;

	[SerializeField]
	public GameObject facebookButton;
	
	[SerializeField]
	public GameObject twitterButton;
	
	[SerializeField]
	public GameObject whatsappButton;

	[SerializeField]
	public GameObject galleryFacebookButton;
	
	[SerializeField]
	public GameObject galleryTwitterButton;
	
	[SerializeField]
	public GameObject galleryWhatsappButton;
	
	/// <summary>
	/// Becomes true once Facebook is seen installed, in this run or an earlier one; nothing here
	/// sets it back to false.
	/// </summary>
	private bool facebookInstalled;

	[SerializeField]
	private SpriteSwap galleryFacebookButtonSwap;

	[SerializeField]
	private SpriteSwap galleryTwitterButtonSwap;
	
	[SerializeField]
	private SpriteSwap galleryWhatsappButtonSwap;
	
	[SerializeField]
	private SpriteSwap galleryEmailButtonSwap;
	
	[SerializeField]
	private SpriteSwap galleryOtherButtonSwap;
	
	public static SocialManager instance
	{
		get {
			if (_instance == null)
			{
				_instance = FindObjectOfType<SocialManager>();
			}
			
			return _instance;
		}
	}
	
	public bool FacebookInstalled
	{
		get {
			return facebookInstalled;
		}
	}

	void Awake () {
		// A stored FBInstalled of 1 sets the flag even if the check below no longer finds
		// Facebook.
		if(PlayerPrefs.GetInt("FBInstalled") == 1){
			facebookInstalled = true;
		}
		// Sharing must be initialized before initSharePopup queries installed packages through it.
		Sharing.Initialize();
		initSharePopup();
	}


	void Start () {
		
	}

	public void ShareAppOnFacebook(){

		PopupManager.instance.SetDontAsk(PopupType.FacebookShareApp);
		if(facebookInstalled){
			
			// Example: with language code nl, the text is AppHttpUrl followed by
			// &lang=nl&method=facebook.
			Sharing.ShareTextOnAndroidWithMethod(SettingsTheme.AppHttpUrl+"&lang="+SettingsLocale.LanguageCode+"&method=facebook", sharingMethods.Facebook);
			
			Tracking.Instance.logShareEvent("Facebook: app promotion sharing opened");
			
			WindowManager.instance.SetIndexPromoButtons();
		}else {
			// Without Facebook installed, the user is sent to the Facebook page instead; the popup
			// closes in both branches.
			OpenFacebookPage();
			Tracking.Instance.logShareEvent("Facebook: directed to Facebook page");
		}
		PopupManager.instance.ClosePopup(PopupType.FacebookShareApp);
	}
	
	private void initSharePopup(){
		if(Sharing.IsPackageInstalledOnAndroid(sharingMethods.Facebook)){
			facebookButton.SetActive(true);
			galleryFacebookButton.SetActive(true);
			facebookInstalled = true;
			WindowManager.instance.SetIndexPromoButtons();
			PlayerPrefs.SetInt("FBInstalled",1);
		}else{
			// Without Facebook, the app promotion popup is removed from the promo list so it is
			// not offered.
			PopupManager.instance.RemovePromoFromAvailableList( PopupType.FacebookShareApp);
		}
		
		if(Sharing.IsPackageInstalledOnAndroid(sharingMethods.Twitter)){
			twitterButton.SetActive(true);
			galleryTwitterButton.SetActive(true);
		}
		
		if(Sharing.IsPackageInstalledOnAndroid(sharingMethods.Whatsapp)){
			whatsappButton.SetActive(true);
			galleryWhatsappButton.SetActive(true);
		}
		
	}
	
	public void OpenFacebookPage(){
	
		if(Application.platform == RuntimePlatform.IPhonePlayer){
			Application.OpenURL("http://facebook.com/examplepage");
		}else{
			Application.OpenURL("http://www.facebook.com/examplepage");
		}
	}
	
	/// <summary>
	/// mode comes from the pressed button, and an unmatched value does nothing. Each case shows its
	/// swap sprite on the simple theme and shares the file named after the active page; for
	/// example, page Owl gives Owl_share.png.
	/// </summary>
	public void ShareImageFromGallery(string mode){
		switch(mode){
			case "all": 
				if(SettingsTheme.IsSimpleTheme){
					galleryOtherButtonSwap.SetActive(true);
				}
				Sharing.ShareImageFileOnAndroidWithMethod(SettingsLocale.ShareMessage+SettingsTheme.AppHttpUrl,ColoringPageThumbnail.activeThumbnail.ColoringPageName+"_share.png", sharingMethods.General);
				break;
			case "face":
				if(SettingsTheme.IsSimpleTheme){
					galleryFacebookButtonSwap.SetActive(true);
				}
				Sharing.ShareImageFileOnAndroidWithMethod(SettingsLocale.ShareMessage+SettingsTheme.AppHttpUrl,ColoringPageThumbnail.activeThumbnail.ColoringPageName+"_share.png", sharingMethods.Facebook);
				break;
			
			case "mail": 
				if(SettingsTheme.IsSimpleTheme){
					galleryEmailButtonSwap.SetActive(true);
				}
				Sharing.ShareImageFileOnAndroidWithMethod(SettingsLocale.ShareMessage+SettingsTheme.AppHttpUrl,ColoringPageThumbnail.activeThumbnail.ColoringPageName+"_share.png", sharingMethods.Email);
				break;
			
			case "twit":
				if(SettingsTheme.IsSimpleTheme){
					galleryTwitterButtonSwap.SetActive(true);
				}
				Sharing.ShareImageFileOnAndroidWithMethod(SettingsLocale.ShareMessage+SettingsTheme.AppHttpUrl,ColoringPageThumbnail.activeThumbnail.ColoringPageName+"_share.png", sharingMethods.Twitter);
				break;

			case "whatsapp":
				if(SettingsTheme.IsSimpleTheme){
					galleryWhatsappButtonSwap.SetActive(true);
				}
				Sharing.ShareImageFileOnAndroidWithMethod(SettingsLocale.ShareMessage+SettingsTheme.AppHttpUrl,ColoringPageThumbnail.activeThumbnail.ColoringPageName+"_share.png", sharingMethods.Whatsapp);
				break;
	
		}
	}
}
