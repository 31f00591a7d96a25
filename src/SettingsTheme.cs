using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Static settings for this theme, read through the read-only properties below. Apart from the
/// localized app name, the values are fixed at compile time. The only per-instance settings are the
/// vanes/boy scene objects.
/// </summary>
public class SettingsTheme : MonoBehaviour
{
    #region Party coloring SPECIAL SETTINGS
    //Is this a simple theme?
    static bool isSimpleTheme = false;

    //The package name
    static string packageName = "com.party.coloring";
    #region Party collor vanes and boy
    /// <summary>
    /// When true, both vanes and boy must be assigned in the Inspector, because Start activates
    /// them without a null check.
    /// </summary>
    public bool useVanesBoy = false;
    public GameObject vanes;
    public GameObject boy;
    #endregion
    //The ID of the ebook on ebookshelf
    static int ebookID = 1;
    //Is the Ebook appward to this app available?
    static bool isEbookAvailable = false;

    //Should the complex colorbar be used?
    static bool useComplexColorbar = false;
    #region PMColoring
    //After how much time should the premium coloring pages be shown
    static float premiumAfterDay = 38000f;

    //How should the app be used (if the app communicates with a central store)
    static StoreMode usedStoreMode = StoreMode.AddsOnly;

    //Languages that will show the premiumfolder.
    static List<SystemLanguage> premiumLanguageFilter = new List<SystemLanguage>() { SystemLanguage.English, SystemLanguage.Dutch };
    #endregion
    #region AdinCube
    //The AdinCube banner and interstialid
    static string adinCubeID = "YOUR_ADINCUBE_ID";
    #endregion
    #region Admob
    //The links to the market and http for this app
    static string appMarketUrl = "market://details?id=" + packageName;
    /// <summary>
    /// Static initializers run in textual order, so packageName must stay declared above the URL
    /// fields or they would be built from null.
    /// </summary>
    static string appHttpUrl = "http://appstore.apphub.example/?app=" + packageName;

    //The fancy name that people get to see.
    static string appName = string.Empty; // Optional. Will be autofilled based on system language.

    //Show the banner at the bottom
    static bool showBanner = true;

    //The Admob banner and interstitial IDs
    public static string AdmobBannerID = "YOUR_ADMOB_BANNER_ID";
    public static string AdmobInterstitialID = "YOUR_ADMOB_INTERSTITIAL_ID";
    #endregion
    #region SuperAwesome
    //Use SuperAwesome as a mediator?
    static bool useSuperAwesome = true; // If you don't use super awesome the below ids don't matter

    static int superAwesomeSmallBannerID = 0;
    static int superAwesomeLargeBannerID = 0;
    static int superAwesomeSmallInterstitialID = 0;
    static int superAwesomeLargeInterstitialID = 0;
    static int superAwesomeVideoID = 0;
    #endregion

    //Set if the zoomwheel explan is required
    static bool doShowZoomExplain = true;

    //Is analytics for google play required in this theme?
    static bool doCollectAnalytics = true;
    #region Subcoloringpages
    //For full screen on small displays only show a few options. Set the screen height where the list should shorten here.
    public static int smallScreenHeight = 900;
    //How many coloringpages should be shown if the screen is small?
    public static int maxColoringPagesOnSmallScreenHeight = 59; // optional

    //This will override the order in which the coloringpages will appear
    public static string[] sortedColoringPages =
     {
        "Beach-party_s_2",
        "Birthday-Cakes_cupcakes_s_2",
        "Carnaval_5",
        "People-partying_c_10",
        "People-partying_c_5",
        "Party-presents_c_3",
        "Beach-party_c_4",
        "Birthday-Cakes_cupcakes_s_5",
        "Birthday-Cakes_cupcakes_c_2",
        "Carnaval_4",
        "Carnaval_9",
        "fireworks_fire-crackers_s_1",
        "fireworks_fire-crackers_s_5",
        "People-partying_c_2",
        "People-partying_c_4",
        "People-partying_c_8",
        "Party-Heads_balloons_s_3",
        "Party-Heads_balloons_s_1",
        "Party-presents_c_2",
        "Party-presents_c_5"
    };

    #region Category related 
    //Enable the use of categories.
    static bool useCategories = false;

    // optional link between coloring page and btn_category selection
    public static Dictionary<string, string> ColoringPagesInCategory = new Dictionary<string, string>();
    #endregion

    //These pages are not suited for small screens.
    public static string[] notSuitedForSmallScreensColoringPages =
    {
        "Beach-party_c_1",
        "Beach-party_c_2",
        "Beach-party_c_3",
        "Beach-party_c_5",
        "Beach-party_s_1",
        "Beach-party_s_4",
        "Birthday-Cakes_cupcakes_c_1",
        "Birthday-Cakes_cupcakes_c_4",
        "Birthday-Cakes_cupcakes_c_5",
        "Carnaval_1",
        "Carnaval_2",
        "Carnaval_3",
        "Carnaval_6",
        "fireworks_fire-crackers_s_2",
        "fireworks_fire-crackers_s_3",
        "fireworks_fire-crackers_s_4",
        "Party-clowns_c_1",
        "Party-clowns_c_2",
        "Party-clowns_c_3",
        "Party-clowns_c_4",
        "Party-clowns_c_5"
    };
    //All coloringpages that should be available for all users when Downloading and iAP is implemented.
    public static string[] unlockedColoringPages =
    {

    };

    //When was the batch of coloringpages released. Give a day offset from now. Only necessary if you have batches.
    public static Dictionary<int, int> DaysBeforeReleaseBatchOfColoringPages = new Dictionary<int, int> {
            {1, 70},
        };
    //In which batch will the coloringpages become available.
    public static Dictionary<string, int> ColoringPagesInBatch = new Dictionary<string, int>
        {
            {"Beach-party_s_2", 1},
            {"Birthday-Cakes_cupcakes_s_2", 1},
            {"Carnaval_5", 1},
    };
    #endregion
    #region New Notifier
    public static int DaysNewNotifierVisible = 20;
    #endregion
    #region Get and setters
    /// <summary>
    /// The getters below only expose the private statics; nothing outside this class can change
    /// them.
    /// </summary>
    public static bool IsSimpleTheme
    {
        get { return isSimpleTheme; }
    }
    public static string PackageName
    {
        get { return packageName; }
    }
    public static int EbookID
    {
        get { return ebookID; }
    }
    public static bool IsEbookAvailable
    {
        get { return isEbookAvailable; }
    }
    public static bool UseComplexColorbar
    {
        get { return useComplexColorbar; }
    }
    public static float PremiumAfterDay
    {
        get { return premiumAfterDay; }
    }
    public static StoreMode UsedStoreMode
    {
        get { return usedStoreMode; }
    }
    public static List<SystemLanguage> PremiumLanguageFilter
    {
        get { return premiumLanguageFilter; }
    }
    public static string AdinCubeID
    {
        get { return adinCubeID; }
    }
    public static string AppMarketUrl
    {
        get { return appMarketUrl; }
    }
    public static string AppHttpUrl
    {
        get { return appHttpUrl; }
    }
    /// <summary>
    /// Empty until Awake has run on an instance of this component, so read it only after scene
    /// load.
    /// </summary>
    public static string AppName
    {
        get { return appName; }
    }
    public static bool ShowBanner
    {
        get { return showBanner; }
    }
    public static bool UseSuperAwesome
    {
        get { return useSuperAwesome; }
    }
    public static int SuperAwesomeSmallBannerID
    {
        get { return superAwesomeSmallBannerID; }
    }
    public static int SuperAwesomeLargeBannerID
    {
        get { return superAwesomeLargeBannerID; }
    }
    public static int SuperAwesomeSmallInterstitialID
    {
        get { return superAwesomeSmallInterstitialID; }
    }
    public static int SuperAwesomeLargeInterstitialID
    {
        get { return superAwesomeLargeInterstitialID; }
    }
    public static int SuperAwesomeVideoID
    {
        get { return superAwesomeVideoID; }
    }
    public static bool DoShowZoomExplain
    {
        get { return doShowZoomExplain; }
    }
    public static bool DoCollectAnalytics
    {
        get { return doCollectAnalytics; }
    }
    /// <summary>
    /// Recomputed on every read from the current screen height, so the answer can change when the
    /// screen size does.
    /// </summary>
    public static bool UseCategories
    {
        get
        {

            // Small screens never show categories, whatever useCategories says. With
            // smallScreenHeight 900, an 800 px tall screen gets false and a 1200 px screen gets
            // useCategories.
            if (UnityEngine.Screen.height <= smallScreenHeight)
            { // Hide Category buttons on mobile
                return false;
            }
            else
            { // Show category buttons on Ipad
                return useCategories;
            }
        }
    }
    #endregion
    #endregion

    #region Virtual methods

    /// <summary>
    /// Only switches the objects on; when useVanesBoy is false their scene state is left untouched.
    /// </summary>
    void Start()
    {
        if (useVanesBoy)
        {
            vanes.SetActive(true);
            boy.SetActive(true);
        }
    }
    /// <summary>
    /// Sets appName from the device language; any language not listed falls back to the English
    /// name.
    /// </summary>
    void Awake()
    {
        switch (Application.systemLanguage)
        {
            case SystemLanguage.Dutch:
                appName = "Feest kleurplaten";
                break;
            case SystemLanguage.German:
                appName = "Party Malvorlagen";
                break;
            case SystemLanguage.French:
                appName = "Fête pages à colorier";
                break;
            case SystemLanguage.Portuguese:
                appName = "Festa colorir";
                break;
            case SystemLanguage.Spanish:
                appName = "Fiesta colorear";
                break;
            case SystemLanguage.Italian:
                appName = "Party: Disegni da colorare";
                break;
            case SystemLanguage.Russian:
                appName = "вечеринка: Раскраски";
                break;
            case SystemLanguage.Chinese:
                appName = "党的着色页";
                break;
            default:
                appName = "Party coloring pages";
                break;
        }
    }
    #endregion
}
