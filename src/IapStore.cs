/*
 * Connects the app to Unity IAP and turns ownership of the no-ads product, or of any of the three
 * subscriptions, into premium mode. Start begins setup only when the device is online. initIAP
 * attaches handlers to the two multicast callbacks and registers the products, and Unity IAP then
 * reports back through this listener. Until the controller is stored, the query and purchase
 * methods return false or an empty string, or do nothing. Premium, whether restored from a receipt
 * at startup or newly bought, ends in HandleNoAdsSuccesfullyBought.
 */
using UnityEngine;
using UnityEngine.Purchasing;

using System.Collections;



public class IapStore : Singleton<IapStore>,
IStoreListener
{
    //The ID's of the products
    public const string NoAdsID = "noads";        // Non consumable item, remove ads
    public const string YearlySubscriptionID = "yearly";
    public const string MonthlySubscriptionID = "monthly";
    public const string WeeklySubscriptionID = "weekly";

    //Store indiefier
    private IStoreController controller;
    private IExtensionProvider extensions;

    /// <summary>
    /// OnStoreInitDone and OnPurchaseFinished get their handlers in initIAP before the store
    /// starts, so both listener callbacks find subscribers.
    /// </summary>
    public delegate void onStoreInitDoneDelegate(bool isSuccess);
    public onStoreInitDoneDelegate OnStoreInitDone;

    public delegate void onPurchaseFinishedDelegate(string productID, bool isSuccess);
    public onPurchaseFinishedDelegate OnPurchaseFinished;


    [SerializeField]
    private GameObject noAdsButton;

    /// <summary>
    /// When offline, the store is never initialized, so the controller stays null for the whole
    /// session.
    /// </summary>
    private void Start()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            this.noAdsButton.SetActive(false);
        }
        else
        {
            StartCoroutine(initIAP());
        }
    }

    public IEnumerator initIAP()
    {
        yield return 1;

        // Handlers are appended on every call, so running initIAP twice would make each event
        // reach each handler twice.
        OnPurchaseFinished += handlePremiumPurchaseDone;
        OnPurchaseFinished += Ebook.Instance.OnPurchaseFinished;

        OnStoreInitDone += handlePremiumStoreInitDone;
        OnStoreInitDone += Ebook.Instance.OnConnectFinished;
        //Configuration
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        //Register products
        builder.AddProduct(NoAdsID, ProductType.NonConsumable);
        builder.AddProduct(YearlySubscriptionID, ProductType.NonConsumable);
        builder.AddProduct(MonthlySubscriptionID, ProductType.NonConsumable);
        builder.AddProduct(WeeklySubscriptionID, ProductType.NonConsumable);

        // The ebook product exists only when the theme enables it.
        if (SettingsTheme.IsEbookAvailable)
        {
            builder.AddProduct("ebook1", ProductType.NonConsumable);
        }

        //Init IAP module
        UnityPurchasing.Initialize(this, builder);
    }


    /// <summary>
    /// Once stored, the controller enables IsProductPurchased, GetLocalizedPrice and
    /// PurchaseProduct.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {                            
        this.controller = controller;
        this.extensions = extensions;

        OnStoreInitDone(true);
        Debug.Log("Unity IAP: Store Init Done ");
    }


    public void OnInitializeFailed(InitializationFailureReason error)
    {
        OnStoreInitDone(false);
    }


    /// <summary>
    /// Every processed purchase is reported as a success and completed at once; each handler
    /// filters by product id.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        this.OnPurchaseFinished(e.purchasedProduct.definition.id, true);

        return PurchaseProcessingResult.Complete;
    }


    public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
    }


    public bool IsProductPurchased(string productID)
    {
        if (controller == null)
            return false;
        else
        {
            // True only when the product is known and has a receipt.
            bool result = controller.products.WithID(productID) != null && controller.products.WithID(productID).receipt != null && controller.products.WithID(productID).hasReceipt;
            return result;
        }
    }


    public bool IsStoreAvailable()
    {
        // Requires both an initialized store and current connectivity.
        return (controller != null && Application.internetReachability != NetworkReachability.NotReachable);
    }

    public string GetLocalizedPrice(string productID)
    {
        if (controller != null && controller.products.WithID(productID) != null)
        {
            return controller.products.WithID(productID).metadata.localizedPriceString;
        }
        else
        {
            return string.Empty;
        }
    }

    //Public function to allow you to buy each product.
    public void PurchaseProduct(string id)
    {
        // Purchases requested before initialization are ignored.
        if (this.controller != null)
            this.controller.InitiatePurchase(id);
    }

    //onclick noads button index
    public void IndexNoAdsClicked()
    {
        // On iPhone, in the simple theme, or in subscription store mode, the popup offers the
        // choice; otherwise no-ads is bought directly.
        if (Application.platform == RuntimePlatform.IPhonePlayer || SettingsTheme.IsSimpleTheme || ColoringPageStore.Instance.ActiveStoreMode == StoreMode.Subscription)
        {
            PopupManager.instance.ShowIAPPopup(true);
        }
        else
        {
            PurchaseProduct(NoAdsID);
        }
    }

    //onclick purchase it button 
    public void PurchaseNoAds()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // On iPhone, a waiting popup is shown until the store answers.
            PopupManager.instance.WaitForIAP(true);
        }
        PurchaseProduct(NoAdsID);
    }

    private void handlePremiumPurchaseDone(string productID, bool isSuccess)
    { 
        // Any of the four premium ids unlocks ad removal; other ids, such as the ebook, are
        // ignored here.
        if (productID == NoAdsID || productID == WeeklySubscriptionID || productID == YearlySubscriptionID || productID == MonthlySubscriptionID)
        {
            if (isSuccess) HandleNoAdsSuccesfullyBought();
        }
    }

    private void handlePremiumStoreInitDone(bool isSuccess)
    {
        if (isSuccess)
        {
            // Restores premium at startup from existing receipts; otherwise it shows prices and
            // marks the user as not premium.
            if (IsProductPurchased(NoAdsID) || IsProductPurchased(WeeklySubscriptionID) || IsProductPurchased(YearlySubscriptionID) || IsProductPurchased(MonthlySubscriptionID))
            {
                HandleNoAdsSuccesfullyBought();
            }
            else
            {
                ColoringPageStore.Instance.SetPricesInGui();
                ColoringPageStore.Instance.setPremiumBought(false);
            }
        }
        else
        {
            // If initialization failed, the no-ads button is hidden.
            noAdsButton.SetActive(false);
        }
    }

    public void HandleNoAdsSuccesfullyBought()
    {
        // Turns ads off, removes the current ads, records premium, hides the button and closes the
        // IAP popup.
        AdvertisingManager.Instance.ShowAds = false;
        AdvertisingManager.Instance.RemoveAllAds();
        ColoringPageStore.Instance.setPremiumBought(true);
        noAdsButton.SetActive(false);
        PopupManager.instance.ShowIAPPopup(false);
    }
    
    public void testSetNoAds()
    {
        HandleNoAdsSuccesfullyBought();
    }

    public void testDeleteNoadsPlayerPrefs()
    {
        // Deletes every stored preference, not only the ad-related ones.
        PlayerPrefs.DeleteAll();
    }
}
