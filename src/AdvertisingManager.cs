using UnityEngine;

/// <summary>
/// The ads: a banner below the canvas, an interstitial on the way back to the index and rewarded
/// videos that unlock premium actions. ShowAds is kept in PlayerPrefs, so ads stay off once bought.
/// </summary>
public class AdvertisingManager : Singleton<AdvertisingManager>
{
    /// <summary>
    /// The canvas GUI, whose bottom is raised by the banner's height.
    /// </summary>
    [SerializeField]
    private RectTransform guiContainer;

    /// <summary>
    /// A phone banner is 50 dp high.
    /// </summary>
    private const float bannerHeightDp = 50f;

    private bool busyWithInterstitial;

    public bool ShowAds
    {
        get { return PlayerPrefs.GetInt("noAds") != 1; }
        set
        {
            if (value)
            {
                PlayerPrefs.DeleteKey("noAds");
            }
            else
            {
                PlayerPrefs.SetInt("noAds", 1);
            }
        }
    }

    public bool BusyWithInterstitial
    {
        get { return busyWithInterstitial; }
    }

    void Awake()
    {
        AdinCube.SetAndroidAppKey(SettingsTheme.AdinCubeID);
        AdinCube.Interstitial.OnAdHidden += handleInterstitialClosed;
        AdinCube.Rewarded.OnAdCompleted += handleRewardedVideoCompleted;
        if (ShowAds)
        {
            AdinCube.Interstitial.Init();
            AdinCube.Rewarded.Fetch();
        }
        showBanner(true);
    }

    /// <summary>
    /// The banner's height in thousandths of the screen height; 0 without ads.
    /// </summary>
    public int GetBannerHeight()
    {
        if (!ShowAds || !SettingsTheme.ShowBanner)
        {
            return 0;
        }
        return Mathf.RoundToInt(bannerHeightDp * Screen.dpi / 160f * 1000f / Screen.height);
    }

    public void setGUIContainerForBannerHeight()
    {
        guiContainer.offsetMin = new Vector2(guiContainer.offsetMin.x, Singleton<CanvasBackground>.Instance.BannerHeightPixels);
    }

    public void showBanner(bool show)
    {
        if (show && ShowAds && SettingsTheme.ShowBanner)
        {
            AdinCube.Banner.Show();
        }
        else
        {
            AdinCube.Banner.Hide();
        }
    }

    /// <summary>
    /// Hides the banner; off the canvas the canvas takes the banner's room at once, on the canvas
    /// or in the creator at the next page switch.
    /// </summary>
    public void RemoveAllAds()
    {
        showBanner(false);
        string page = WindowManager.instance.ActivePage;
        if (page != "canvas" && page != "mandalacreator")
        {
            Singleton<CanvasBackground>.Instance.setCanvasSizes();
        }
    }

    /// <summary>
    /// Ends the way back to the index: after the interstitial closes, or at once when none shows.
    /// </summary>
    public void ShowInterstitial()
    {
        if (ShowAds && AdinCube.Interstitial.IsReady())
        {
            busyWithInterstitial = true;
            AdinCube.Interstitial.Show();
        }
        else
        {
            WindowManager.instance.CanvasToIndexPhase2();
        }
    }

    /// <summary>
    /// The back key closes the interstitial.
    /// </summary>
    public void HandleBackButton()
    {
        handleInterstitialClosed();
    }

    public void ShowRewardedVideo()
    {
        AdinCube.Rewarded.Show();
    }

    private void handleInterstitialClosed()
    {
        busyWithInterstitial = false;
        WindowManager.instance.CanvasToIndexPhase2();
    }

    private void handleRewardedVideoCompleted()
    {
        Singleton<ColoringPageStore>.Instance.onRewardedVideoCompleted();
    }
}
