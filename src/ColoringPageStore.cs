/*
 * Decides and remembers how the app makes money (ads only, a one-off premium purchase, or a
 * subscription), and gates locked coloring pages and the mandala create and save actions behind
 * that choice. Purchase, persisted mode and price state come from PlayerPrefs and the shared
 * IapStore. The three busy flags and activeThumb record which action was interrupted by a paywall.
 * When a rewarded video completes, or setPremiumBought reports a purchase, that pending action is
 * resumed. The flags are checked in a fixed order (opening, then creating, then saving), and every
 * resume path ends by clearing them all.
 */
using UnityEngine;
using UnityEngine.UI;
using System;


/// <summary>
/// Persisted by name in PlayerPrefs, so renaming a member breaks parsing of values already saved on
/// devices.
/// </summary>
public enum StoreMode
{
    AddsOnly,
    BuyPremium,
    Subscription
}
public class ColoringPageStore : Singleton<ColoringPageStore>
{
    private bool isPremiumEnabled;

    private bool isPremiumBought;

    private StoreMode activeStoreMode;

    /// <summary>
    /// The three busy flags name the action to resume after an ad or purchase. The Try and
    /// buy/subscribe methods clear all of them before setting one. The ShowRewarde methods set
    /// theirs without clearing the others, so resume handlers fall back on their check order.
    /// </summary>
    private bool busyWithOpeningColoringPage;

    private bool busyWithCreateColoringPageFromMandala;

    private bool busyWithSavingCreatedMandala;

    /// <summary>
    /// Thumbnail whose opening was blocked by the paywall. It is kept so a later reward or purchase
    /// can load it, and it is never cleared here.
    /// </summary>
    private ColoringPageThumbnail activeThumb;

    [SerializeField]
    private GameObject popupCreateColoringFromMandalaPremiumContent;

    [SerializeField]
    private GameObject popupCreateColoringFromMandalaFreeContent;
   
    [SerializeField]
    private GameObject popupCreateColoringFromMandalaSubscribeContent;
  


    [SerializeField]
    private GameObject popupSaveColoringFromMandalaPremiumContent;

    [SerializeField]
    private GameObject popupSaveColoringFromMandalaFreeContent;

    [SerializeField]
    private GameObject popupSaveColoringFromMandalaSubscriptionContent;

   

    [SerializeField]
    private GameObject popupPromoPopupNoAdsContent;

    [SerializeField]
    private GameObject popupPromoPopupSubscribeContent;

    [SerializeField]
    private GameObject popupPremiumPopupNoAdsContent;

    [SerializeField]
    private GameObject popupPremiumPopupSubscribeContent;
  


    [SerializeField]
    private GameObject popupOpenColoringPagePremiumContent;

    [SerializeField]
    private GameObject popupOpenColoringPageSubscribeContent;

 

    [SerializeField]
    private Text priceMonthlyOnOpenColoringPage;
    [SerializeField]
    private Text priceYearlyOnOpenColoringPage;

    [SerializeField]
    private Text priceMonthlyOnCreateFromMandala;
    [SerializeField]
    private Text priceYearlyOnCreateFromMandala;

    [SerializeField]
    private Text priceMonthlyOnSaveMandala;
    [SerializeField]
    private Text priceYearlyOnSaveFromMandala;


    [SerializeField]
    private Text priceMonthlyOnPremiumPopup;
    [SerializeField]
    private Text priceYearlyOnPremiumPopup;

    [SerializeField]
    private Text priceMonthlyOnPromoPopup;
    [SerializeField]
    private Text priceYearlyOnPromoPopup;
  

    public bool IsPremiumEnabled
    {
        get
        {
          // Read-only from outside. The mode is set through DecideActiveStoreMode and the
          // persisted value restored in Awake.
          return isPremiumEnabled;
        }
    

    }

    public bool IsPremiumBought
    {
        get
        {
            return isPremiumBought;
        }
        // Setting true writes the flag to PlayerPrefs; setting false deletes the key. Awake only
        // checks that the key exists, so the stored value itself is never read.
        set
        {
            isPremiumBought = value;
            if (value)
            {
                PlayerPrefs.SetInt("isPremiumBought", 1);
            }
            else
            {
                PlayerPrefs.DeleteKey("isPremiumBought");
            }

        }
    }

    public StoreMode ActiveStoreMode
    {
        get
        {
            return activeStoreMode;
        }
        // Every assignment is persisted, which makes the first decision in DecideActiveStoreMode
        // stick across launches.
        set
        {
            activeStoreMode = value;
            PlayerPrefs.SetString("activeStoreMode", value.ToString());
        }
    }

    void Awake()
    {
        Debug.Log("Taal: " + Application.systemLanguage.ToString());
        // Without the key the field keeps its default of false.
        if (PlayerPrefs.HasKey("isPremiumBought"))
        {
                isPremiumBought = true;
            
        }

        if(PlayerPrefs.HasKey("activeStoreMode"))
        {
            // Enum.Parse throws if the stored string no longer names a StoreMode member. Without
            // the key the field stays at its default, AddsOnly.
            activeStoreMode = (StoreMode)Enum.Parse(typeof(StoreMode), PlayerPrefs.GetString("activeStoreMode"));
        }

    }

    /// <summary>
    /// Must run after Awake has restored any saved mode. The GUI toggles and the tracking log run
    /// on every call, whether or not a new mode was chosen.
    /// </summary>
    public void DecideActiveStoreMode()
    {

        // A mode is only chosen once. For example, if FirstAppStartDay is still below
        // PremiumAfterDay on the first call, AddsOnly is saved, and later launches keep AddsOnly
        // even after the day threshold is passed.
        if (!PlayerPrefs.HasKey("activeStoreMode"))
        {
            // All three conditions must hold: enough days since first start, a screen taller than
            // the small-screen limit, and a system language in the filter list. Failing any one
            // gives AddsOnly.
            if (Singleton<DayTool>.Instance.FirstAppStartDay >= SettingsTheme.PremiumAfterDay
                && Screen.height > SettingsTheme.smallScreenHeight
                && SettingsTheme.PremiumLanguageFilter.Contains(Application.systemLanguage))
            {
                this.ActiveStoreMode = SettingsTheme.UsedStoreMode;
            }
            else
            {
                this.ActiveStoreMode = StoreMode.AddsOnly;
            }
        }
       
        Debug.Log("Unity IAP: Storemode " + ActiveStoreMode.ToString());
        setGuiForStoreMode();
        Singleton<Tracking>.Instance.logPremiumFunction("Startmode: " + activeStoreMode.ToString());
   
    }

    /// <summary>
    /// Switches each popup between its free, premium and subscribe content. A bought premium is
    /// treated like AddsOnly and shows the free variants, because that check comes first.
    /// </summary>
    private void setGuiForStoreMode()
    {
        if (ActiveStoreMode == StoreMode.AddsOnly || this.IsPremiumBought)
        {
           
            popupCreateColoringFromMandalaFreeContent.SetActive(true);
           
            // The premium content objects are only hidden in the simple theme in this branch and
            // the Subscription branch, so in other themes they keep whatever state they had.
            if (SettingsTheme.IsSimpleTheme) popupCreateColoringFromMandalaPremiumContent.SetActive(false);
            popupCreateColoringFromMandalaSubscribeContent.SetActive(false);

           

            popupSaveColoringFromMandalaFreeContent.SetActive(true);
            
            if (SettingsTheme.IsSimpleTheme) popupSaveColoringFromMandalaPremiumContent.SetActive(false);
            popupSaveColoringFromMandalaSubscriptionContent.SetActive(false);

        

            popupPromoPopupNoAdsContent.SetActive(true);
            popupPromoPopupSubscribeContent.SetActive(false);

            popupPremiumPopupNoAdsContent.SetActive(true);
            popupPremiumPopupSubscribeContent.SetActive(false);

            

        }
        else if (ActiveStoreMode == StoreMode.Subscription)
        {
            // The open-coloring-page content objects are only switched on here and in the
            // BuyPremium branch. Nothing in this method switches them off.
            popupOpenColoringPageSubscribeContent.SetActive(true);
      

            popupCreateColoringFromMandalaFreeContent.SetActive(false);
          
            if (SettingsTheme.IsSimpleTheme) popupCreateColoringFromMandalaPremiumContent.SetActive(false);
            popupCreateColoringFromMandalaSubscribeContent.SetActive(true);
         


            popupSaveColoringFromMandalaFreeContent.SetActive(false);
           
            if (SettingsTheme.IsSimpleTheme) popupSaveColoringFromMandalaPremiumContent.SetActive(false);
            popupSaveColoringFromMandalaSubscriptionContent.SetActive(true);
          

            popupPromoPopupNoAdsContent.SetActive(false);
            popupPromoPopupSubscribeContent.SetActive(true);

            popupPremiumPopupNoAdsContent.SetActive(false);
            popupPremiumPopupSubscribeContent.SetActive(true);

         

        }
        else if (this.activeStoreMode == StoreMode.BuyPremium)
        {
            popupOpenColoringPagePremiumContent.SetActive(true);
          

            popupCreateColoringFromMandalaFreeContent.SetActive(false);
        
            popupCreateColoringFromMandalaPremiumContent.SetActive(true);
            popupCreateColoringFromMandalaSubscribeContent.SetActive(false);
           

            popupSaveColoringFromMandalaFreeContent.SetActive(false);
         
            popupSaveColoringFromMandalaPremiumContent.SetActive(true);
            popupSaveColoringFromMandalaSubscriptionContent.SetActive(false);
          
            popupPromoPopupNoAdsContent.SetActive(true);
            popupPromoPopupSubscribeContent.SetActive(false);

            popupPremiumPopupNoAdsContent.SetActive(true);
            popupPremiumPopupSubscribeContent.SetActive(false);

         
           
        }
    }

    /// <summary>
    /// AddsOnly and BuyPremium both pass the single noads price to the locale settings.
    /// Subscription writes the monthly and yearly prices into each of the five popups' text fields.
    /// IapStore must already know these product ids for the lookups to give a usable price.
    /// </summary>
    public void SetPricesInGui()
    {
        if(this.ActiveStoreMode == StoreMode.AddsOnly || this.ActiveStoreMode == StoreMode.BuyPremium)
        {
            SettingsLocale.instance.setLocalizedPrice(Singleton<IapStore>.Instance.GetLocalizedPrice("noads"));
        }
        else if (this.ActiveStoreMode == StoreMode.Subscription)
        {
            priceMonthlyOnOpenColoringPage.text = Singleton<IapStore>.Instance.GetLocalizedPrice("monthly");
            priceYearlyOnOpenColoringPage.text = Singleton<IapStore>.Instance.GetLocalizedPrice("yearly");

            priceMonthlyOnCreateFromMandala.text = Singleton<IapStore>.Instance.GetLocalizedPrice("monthly") ;
            priceYearlyOnCreateFromMandala.text = Singleton<IapStore>.Instance.GetLocalizedPrice("yearly");

            priceMonthlyOnSaveMandala.text = Singleton<IapStore>.Instance.GetLocalizedPrice("monthly");
            priceYearlyOnSaveFromMandala.text = Singleton<IapStore>.Instance.GetLocalizedPrice("yearly");

            priceMonthlyOnPremiumPopup.text = Singleton<IapStore>.Instance.GetLocalizedPrice("monthly");
            priceYearlyOnPremiumPopup.text = Singleton<IapStore>.Instance.GetLocalizedPrice("yearly");

            priceMonthlyOnPromoPopup.text = Singleton<IapStore>.Instance.GetLocalizedPrice("monthly");
            priceYearlyOnPromoPopup.text = Singleton<IapStore>.Instance.GetLocalizedPrice("yearly");

        }
    }


    /// <summary>
    /// Any earlier pending action is dropped first. The three log branches only record why access
    /// was granted; the access decision itself is made again in the following if.
    /// </summary>
    public void TryLoadingColoringPage(ColoringPageThumbnail thumb)
    {
        this.setBusyWithNothing();

        if (this.ActiveStoreMode == StoreMode.AddsOnly)
        {
            Singleton<Tracking>.Instance.logPremiumFunction("Try Load Coloringpage Storemode = AddsOnly ");
        }
        else if (this.IsPremiumBought)
        {
            Singleton<Tracking>.Instance.logPremiumFunction("Try Load Coloringpage Premium was bought ");
        }
        else if(thumb.IsLocked == false)
        {
            Singleton<Tracking>.Instance.logPremiumFunction("Try Load Coloringpage Unlocked ");
        }

        // A page opens directly if it is unlocked, premium is owned, or the app is ads-only. Only
        // a locked page in a paid mode reaches the paywall.
        if (thumb.IsLocked ==false || this.IsPremiumBought || this.ActiveStoreMode == StoreMode.AddsOnly)
        {
            Singleton<Coloring>.Instance.loadKleurplaatFromImage(thumb);
        }
        else
        {
            // Stored before the popup opens, so onRewardedVideoCompleted or setPremiumBought can
            // load this page afterwards.
            this.activeThumb = thumb;
           
            // Offline, only a notification is shown and no popup opens, because the store or ad
            // could not be reached.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                PopupManager.instance.ShowNotification("This is a premium coloring page. Please connect to internet..");
                Singleton<Tracking>.Instance.logPremiumFunction("Try Load Coloringpage Locked but internet not available ");
            }
            else
            {
                PopupManager.instance.OpenPopup(PopupType.Premium);
               Singleton<Tracking>.Instance.logPremiumFunction("Try Load Coloringpage  Show Premium Popup");
            }
        
        }
    }

    /// <summary>
    /// Returns silently when the mandala creator reports nothing to color. Owners and ads-only
    /// users, and online users in paid modes, get the same popup; the popup's content was already
    /// chosen by setGuiForStoreMode.
    /// </summary>
    public void TryCreateColoringPageFromMandala()
    {
        this.setBusyWithNothing();

        if (Singleton<MandalaCreator>.Instance.IsMandalaAvailableForColoring == false)
        {
            return;
        }

        if (this.IsPremiumBought || this.ActiveStoreMode == StoreMode.AddsOnly)
        {

            if (this.ActiveStoreMode == StoreMode.AddsOnly)
            {
                Singleton<Tracking>.Instance.logPremiumFunction("Try create Mandala Storemode = AddsOnly ");
            }
            else if (this.IsPremiumBought)
            {
                Singleton<Tracking>.Instance.logPremiumFunction("Try Create Mandala Premium was bought ");
            }

            PopupManager.instance.OpenPopup(PopupType.MakeColoringpageOfMandala);
        }
        else
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                PopupManager.instance.ShowNotification("This is a premium feature. Please connect to internet..");
                Singleton<Tracking>.Instance.logPremiumFunction("Try create Mandala but internet not available ");
            }
            else
            {
                PopupManager.instance.OpenPopup(PopupType.MakeColoringpageOfMandala);
                Singleton<Tracking>.Instance.logPremiumFunction("Try create Mandala Show Premium Popup");
            }

        }

    }


    /// <summary>
    /// Paid-mode users with no connection skip the popup, and the creator's "no" handling of the
    /// save popup runs instead.
    /// </summary>
    public void TrySaveCreatedMandala()
    {
        this.setBusyWithNothing();

        if (this.IsPremiumBought || this.ActiveStoreMode == StoreMode.AddsOnly)
        {

            PopupManager.instance.OpenPopup(PopupType.SaveMandalaGoingHome);
        }
        else
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                Singleton<MandalaCreator>.Instance.handleNoButtonOnSavePopup();
            }
            else
            {
                PopupManager.instance.OpenPopup(PopupType.SaveMandalaGoingHome);
            }

        }
    }


    /// <summary>
    /// The three entry points differ only in which busy flag they raise before ShowRewardedVideo,
    /// so the completion handler knows what to resume.
    /// </summary>
    public void ShowRewardeVideoForLoadingColoringpage()
    {
        this.busyWithOpeningColoringPage = true;
        Singleton<Tracking>.Instance.logPremiumFunction("Show Rewarde Video for loading coloringpage");
        this.ShowRewardedVideo();
        
    }

    public void ShowRewardeVideoForCreateColoringFromMandala()
    {
        Singleton<Tracking>.Instance.logPremiumFunction("Show Rewarde Video for Creating Coloring Page");
        this.busyWithCreateColoringPageFromMandala = true;
        this.ShowRewardedVideo();
    }

    public void ShowRewardeVideoForSaveColoringFromMandala()
    {
        Singleton<Tracking>.Instance.logPremiumFunction("Show Rewarded Video for Saving own Mandala");
        this.busyWithSavingCreatedMandala = true;
        this.ShowRewardedVideo();
    }


    /// <summary>
    /// If an ad is ready, it is shown and the pending action waits for onRewardedVideoCompleted.
    /// Otherwise a new ad is requested, the pending action runs immediately, and the flags are
    /// cleared and all popups closed.
    /// </summary>
    private void ShowRewardedVideo()
    {
        if (AdinCube.Rewarded.IsReady())
        {
            Singleton<AdvertisingManager>.Instance.ShowRewardedVideo();
            return;
        }

        AdinCube.Rewarded.Fetch();

        if (this.busyWithOpeningColoringPage)
        {
            Singleton<Coloring>.Instance.loadKleurplaatFromImage(this.activeThumb);
        }
        else if (this.busyWithCreateColoringPageFromMandala)
        {
            Singleton<MandalaCreator>.Instance.CreateColoringPage();
        }
        else if (this.busyWithSavingCreatedMandala)
        {
            Singleton<MandalaCreator>.Instance.handleYesButtonOnSavePopup();
        }

        this.setBusyWithNothing();
        PopupManager.instance.CloseAllPopups();
    }

    /// <summary>
    /// Popups are closed before the resumed action runs. Loading a page also requires activeThumb
    /// to be set. If it is null while the opening flag is set, control falls through to check the
    /// other flags.
    /// </summary>
    public void onRewardedVideoCompleted()
    {
        Singleton<Tracking>.Instance.logPremiumFunction("Rewarded video completed");
        PopupManager.instance.CloseAllPopups();
        if (this.activeThumb != null && this.busyWithOpeningColoringPage)
        {
            Singleton<Coloring>.Instance.loadKleurplaatFromImage(this.activeThumb);
        }
        else if (this.busyWithCreateColoringPageFromMandala)
        {
            Singleton<MandalaCreator>.Instance.CreateColoringPage();
        }
        else if (this.busyWithSavingCreatedMandala)
        {
            Singleton<MandalaCreator>.Instance.handleYesButtonOnSavePopup();
        }
        this.setBusyWithNothing();


    }

    /// <summary>
    /// The three buy methods mark their action as pending before starting the noads purchase. The
    /// actual resume happens in setPremiumBought, when the store reports the result.
    /// </summary>
    public void buyPremiumFromOpenColoringPage()
    {
        Singleton<Tracking>.Instance.logPremiumFunction("Pushed buy premium for opening coloring page");
        this.setBusyWithNothing();
        this.busyWithOpeningColoringPage = true;
        Singleton<IapStore>.Instance.PurchaseNoAds();
    }

    public void buyPremiumFromCreateColoringPageFromCreator()
    {
        Singleton<Tracking>.Instance.logPremiumFunction("Pushed buy premium for creating own coloring page");
        this.setBusyWithNothing();
        this.busyWithCreateColoringPageFromMandala = true;
       Singleton<IapStore>.Instance.PurchaseNoAds();
    }

    public void buyPremiumFromSaveColoringPageFromCreator()
    {
        Singleton<Tracking>.Instance.logPremiumFunction("Pushed buy premium for saving own coloring page");
        this.setBusyWithNothing();
        this.busyWithSavingCreatedMandala = true;
        Singleton<IapStore>.Instance.PurchaseNoAds();
    }

  

    /// <summary>
    /// Any value other than "yearly" or "monthly", including null, buys the weekly product. The
    /// product id sent to IapStore is the same string as the period.
    /// </summary>
    public void subscribeFromOpenColoringPage(string subscriptionPeriod)
    {
        Singleton<Tracking>.Instance.logPremiumFunction("Pushed subscribe " + subscriptionPeriod + " for opening coloring page");
        this.setBusyWithNothing();
        this.busyWithOpeningColoringPage = true;

        string subscriptionProductType;
        switch (subscriptionPeriod)
        {
            case "yearly":
                subscriptionProductType = "yearly"; 
                break;
            case "monthly":
                subscriptionProductType = "monthly"; 
                break;
            default:
                subscriptionProductType = "weekly"; 
                break;
        }
        Singleton<IapStore>.Instance.PurchaseProduct(subscriptionProductType);
    }

    public void subscribeFromCreateColoringPageFromCreator(string subscriptionPeriod)
    {
        Singleton<Tracking>.Instance.logPremiumFunction("Pushed subscribe " + subscriptionPeriod +"  for creating own coloring page");
        this.setBusyWithNothing();
        this.busyWithCreateColoringPageFromMandala = true;
        string subscriptionProductType;
        switch (subscriptionPeriod)
        {
            case "yearly":
                subscriptionProductType = "yearly";
                break;
            case "monthly":
                subscriptionProductType = "monthly";
                break;
            default:
                subscriptionProductType = "weekly";
                break;
        }
        Singleton<IapStore>.Instance.PurchaseProduct(subscriptionProductType);
    }

    public void subscribeFromSaveColoringPageFromCreator(string subscriptionPeriod)
    {
        Singleton<Tracking>.Instance.logPremiumFunction("Pushed subscribe " + subscriptionPeriod + "  for saving own coloring page");
        this.setBusyWithNothing();
        this.busyWithSavingCreatedMandala = true;
        string subscriptionProductType;
        switch (subscriptionPeriod)
        {
            case "yearly":
                subscriptionProductType = "yearly";
                break;
            case "monthly":
                subscriptionProductType = "monthly";
                break;
            default:
                subscriptionProductType = "weekly";
                break;
        }
        Singleton<IapStore>.Instance.PurchaseProduct(subscriptionProductType);
  
    }

    /// <summary>
    /// No busy flag is set, so a purchase from the promo popup unlocks content but resumes nothing.
    /// </summary>
    public void subscribeFromPromoPopup(string subscriptionPeriod)
    {
        Singleton<Tracking>.Instance.logPremiumFunction("Pushed subscribe " + subscriptionPeriod + " from promo popup");
        this.setBusyWithNothing();

        string subscriptionProductType;
        switch (subscriptionPeriod)
        {
            case "yearly":
                subscriptionProductType = "yearly";
                break;
            case "monthly":
                subscriptionProductType = "monthly";
                break;
            default:
                subscriptionProductType = "weekly";
                break;
        }
        Singleton<IapStore>.Instance.PurchaseProduct(subscriptionProductType);
    }



    /// <summary>
    /// Called at the start of every gated action and after every resume, so a stale flag cannot
    /// trigger an old action later.
    /// </summary>
    public void setBusyWithNothing()
    {
        this.busyWithOpeningColoringPage = false;
        this.busyWithCreateColoringPageFromMandala = false;
        this.busyWithSavingCreatedMandala = false;
    }

    /// <summary>
    /// Does nothing but clear the busy flags when the state is unchanged. For example, a second
    /// report of true after a purchase will not reload the page. A real change persists the flag,
    /// refreshes the popups and, in paid modes, locks or unlocks every page.
    /// </summary>
    public void setPremiumBought(bool bought)
    {
        Debug.Log("Unity IAP: setPremiumBought " + bought);
        if (this.IsPremiumBought != bought)
        {
            this.IsPremiumBought = bought;
            this.setGuiForStoreMode();

            if (this.ActiveStoreMode == StoreMode.BuyPremium || this.ActiveStoreMode == StoreMode.Subscription)
            {
                InitColoringpageIndex.instance.LockAllColoringPages(!bought);
            }

            PopupManager.instance.CloseAllPopups();

            // After a purchase, the no-ads promo is suppressed, and only the first pending action
            // in check order is resumed.
            if (bought)
            {
                PopupManager.instance.SetDontAsk(PopupType.NoAdsPromo);

                if (this.busyWithOpeningColoringPage && this.activeThumb != null)
                {
                    Singleton<Tracking>.Instance.logPremiumFunction(this.ActiveStoreMode.ToString() + " bought while Opening Coloring Page");
                    Singleton<Coloring>.Instance.loadKleurplaatFromImage(this.activeThumb);
                }
                else if (this.busyWithCreateColoringPageFromMandala)
                {
                    Singleton<Tracking>.Instance.logPremiumFunction(this.ActiveStoreMode.ToString() + " bought while Creating coloring page");
                    Singleton<MandalaCreator>.Instance.CreateColoringPage();
                }
                else if (this.busyWithSavingCreatedMandala)
                {
                    Singleton<Tracking>.Instance.logPremiumFunction(this.ActiveStoreMode.ToString() + "Premium bought while Saving own coloring page");
                    Singleton<MandalaCreator>.Instance.handleYesButtonOnSavePopup();
                }

            }
        }
        // Runs whether or not the state changed, so the pending action is dropped even if the
        // purchase was already known.
        this.setBusyWithNothing();
    }

}
