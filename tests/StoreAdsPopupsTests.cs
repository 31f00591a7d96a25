/*
 * Tests the store, ads, premium gates, promos and index buttons by reading the "purchase:",
 * "ads:", "notification:" and "analytics:" lines the game prints, together with the state of its
 * singletons. `Prefs` writes a playerprefs.txt into a new folder so that a start begins with
 * chosen preferences. `Premium` uses it to pick a store mode and to skip the zoom explanation
 * popup. `Bought` marks a product bought and then hands it to `IapStore.ProcessPurchase`, with the
 * store controller read through reflection from IapStore's private "controller" field. Banner and
 * canvas checks compare the values with the banner (height 100, canvas min Y 312) against those
 * without it (0 and 230).
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class StoreAdsPopupsTests
{
    /// <summary>
    /// The list of coloring pages; a page index is appended to reach its thumbnail.
    /// </summary>
    const string PageList = "UI/PagesScreen/ClearColoringPagesContainer/CleanColoringpagePanel/ClearColoringpageLayoutGroup";
    /// <summary>
    /// Already contains "press ", so a creator button name completes the command.
    /// </summary>
    const string Creator = "press UI/CanvasGUI/FunctionBarCreatorTools/";
    /// <summary>
    /// Draws one stroke in the creator; the mandala gates only appear once something is drawn.
    /// </summary>
    const string Draw = "drag 300 700 400 900";
    /// <summary>
    /// Opens the first page from the index and lets two frames pass.
    /// </summary>
    static readonly string[] OpenPage = { "press UI/IndexScreen/Pages", "press " + PageList + "/0", "frames 2" };

    static string Prefs(params string[] pairs)
    {
        string data = Game.NewFolder();
        // Arguments alternate key and value: ("a", "1", "b", "2") gives the lines "a\t1" and
        // "b\t2". With an odd count, the last key is dropped by the integer division.
        File.WriteAllLines(Path.Combine(data, "playerprefs.txt"), Enumerable.Range(0, pairs.Length / 2).Select(i => pairs[2 * i] + "\t" + pairs[2 * i + 1]));
        return data;
    }

    /// <summary>
    /// "zoomExplainShown" = 1 keeps the zoom explanation popup from opening when a page is opened.
    /// </summary>
    static Game Premium(string mode, params string[] args) => Game.Start(Prefs("activeStoreMode", mode, "zoomExplainShown", "1"), args).Do("frames 3");
    /// <summary>
    /// `activeInHierarchy` is false when any parent is inactive, so content inside a closed popup
    /// counts as off.
    /// </summary>
    static bool On(string path) => Host.Find(path).activeInHierarchy;
    static string Txt(string popupPath) => Host.Find("Popups/" + popupPath).GetComponent<Text>().text;
    static ColoringPageThumbnail Thumb(int i) => Host.Find(PageList + "/" + i).GetComponent<ColoringPageThumbnail>();
    static int Count(Game game, string text) => game.Output.Split('\n').Count(l => l.StartsWith(text));
    /// <summary>
    /// `Last` throws when no "ads:" line has been printed yet.
    /// </summary>
    static string LastAds(Game game) => game.Output.Split('\n').Last(l => l.StartsWith("ads:"));
    static PopupType Open => PopupScreen.CurrentlyOpenPopup;
    static string Page => WindowManager.instance.ActivePage;

    // the store reports a purchase, as the billing service would after a payment
    static void Bought(string id)
    {
        // The product is marked bought first, so the store reports it as bought when
        // `ProcessPurchase` handles it.
        BillingStandIn.MarkBought(id);
        var controller = (IStoreController)typeof(IapStore).GetField("controller", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(IapStore.Instance);
        IapStore.Instance.ProcessPurchase(new PurchaseEventArgs(controller.products.WithID(id)));
    }

    // The store and the banner's room.

    [Fact] public void TheStoreSetsPricesAndDeclinesPurchases() => Fresh.Run(PricesAndDeclined);
    static void PricesAndDeclined()
    {
        // Default start, with the store in "AddsOnly" mode, and the NoAds popup opened from the
        // index.
        Game game = Game.Start().Do("frames 3", "press UI/IndexScreen/NoAds");
        Assert.Equal("$2.99", Txt("IAP/NoAdsContent/Price"));
        // The popup is opened again through `PopupManager` before Buy is pressed; by the end the
        // log must hold exactly two declined lines.
        PopupManager.instance.ShowIAPPopup(true);
        game.Do("press Popups/IAP/NoAdsContent/Buy");
        game.AssertNoException();
        Assert.Equal(2, Count(game, "purchase: noads declined"));
        Assert.False(ColoringPageStore.Instance.IsPremiumBought);
        Assert.True(AdvertisingManager.Instance.ShowAds && On("UI/IndexScreen/NoAds"));
        // With ads shown, the banner takes 100 pixels, the canvas starts at Y 312 and the GUI's
        // bottom offset is 100.
        Assert.Equal(100, CanvasBackground.Instance.BannerHeightPixels);
        Assert.Equal(312, CanvasBackground.Instance.CanvasMinY);
        Assert.Equal(100, ((RectTransform)game.Host.Scene.Gui.transform).offsetMin.y);
    }

    [Fact] public void SubscriptionPricesAndTheRewardedVideo() => Fresh.Run(Subscription);
    static void Subscription()
    {
        Game game = Premium("Subscription").Do("press UI/IndexScreen/NoAds");
        Assert.Equal(PopupType.IAP, Open);
        // In subscription mode the IAP popup shows the subscribe content instead of the one-time
        // NoAds content.
        Assert.True(On("Popups/IAP/SubscribeContent") && !On("Popups/IAP/NoAdsContent"));
        Assert.Equal("$3.99", Txt("IAP/SubscribeContent/PriceMonthly"));
        Assert.Equal("$19.99", Txt("Premium/SubscribeContent/PriceYearly"));
        game.Do("press Popups/IAP/SubscribeContent/Yearly");
        Assert.Contains("purchase: yearly declined", game.Output);
        // the video plays for a second; watched to its end, it opens the locked page, unlocking nothing
        game.Do("press Popups/IAP/Close", "press UI/IndexScreen/Pages", "press " + PageList + "/2", "press Popups/Premium/SubscribeContent/Video", "frames 2");
        // Two frames after the video starts it is still playing and the page list is still active.
        Assert.Equal(("ads: rewarded show", "selectcoloringpage"), (LastAds(game), Page));
        // After 60 more frames the video has completed and the locked page opens, but the pages
        // stay locked.
        game.Do("frames 60");
        game.AssertNoException();
        Assert.Contains("ads: rewarded completed", game.Output);
        Assert.Equal("canvas", Page);
        Assert.Equal(Thumb(2).ColoringPageName, Coloring.Instance.Name);
        Assert.True(Thumb(2).IsLocked && Thumb(0).IsLocked);
        Assert.False(ColoringPageStore.Instance.IsPremiumBought);
    }

    [Fact] public void ABoughtProductIsHandledAtTheNextStart() => Fresh.Run(BoughtAtStart);
    static void BoughtAtStart()
    {
        // The product is marked bought before the start, so the game handles it during startup.
        BillingStandIn.MarkBought("noads");
        Game game = Premium("BuyPremium");
        game.AssertNoException();
        Assert.False(AdvertisingManager.Instance.ShowAds);
        Assert.Equal("ads: banner hide", LastAds(game));
        Assert.True(ColoringPageStore.Instance.IsPremiumBought);
        Assert.False(On("UI/IndexScreen/NoAds") || Thumb(0).IsLocked);
        // The bought product also sets "dontAskNoAdsPromo", so that promo is not offered again.
        Assert.Equal(1, PlayerPrefs.GetInt("dontAskNoAdsPromo"));
        // RemoveAllAds on the index: the canvas takes the banner's room
        Assert.Equal(0, CanvasBackground.Instance.BannerHeightPixels);
        Assert.Equal(230, CanvasBackground.Instance.CanvasMinY);
        Assert.Equal(0, ((RectTransform)game.Host.Scene.Gui.transform).offsetMin.y);
    }

    [Fact] public void AdsRemovedOnTheCanvasLeaveTheBannersRoomToTheCanvasOnceLeft() => Fresh.Run(RemovedOnTheCanvas);
    static void RemovedOnTheCanvas()
    {
        Game game = Game.Start().Do("frames 3").Do(OpenPage).Do("press Popups/ZoomExplain/OK");
        // Bought while the canvas is open: the banner hides at once, but the canvas keeps its
        // start at 312.
        Bought("noads");
        game.Do("frames 2");
        Assert.Equal("ads: banner hide", LastAds(game));
        Assert.Equal(312, CanvasBackground.Instance.CanvasMinY);
        // Only after going home and reopening a page does the canvas take the banner's room.
        game.Do("press UI/CanvasGUI/FunctionBarColoringTools/Home", "frames 3").Do(OpenPage);
        game.AssertNoException();
        Assert.Equal((0, 230), (CanvasBackground.Instance.BannerHeightPixels, CanvasBackground.Instance.CanvasMinY));
        Assert.Equal(0, ((RectTransform)game.Host.Scene.Gui.transform).offsetMin.y);
    }

    [Fact] public void OfflineTheStoreIsClosed() => Fresh.Run(Offline);
    static void Offline()
    {
        // Offline, the index's NoAds button is hidden and premium pages only show a notification.
        Game game = Premium("BuyPremium", "--offline");
        Assert.False(On("UI/IndexScreen/NoAds"));
        game.Do("press UI/IndexScreen/Pages", "press " + PageList + "/0");
        Assert.Equal("This is a premium coloring page. Please connect to internet..", Txt("Notification/Message"));
        // Color It on a drawn mandala also needs the store, so offline it opens a notification as
        // well.
        game.Do("press Popups/Notification/OK", "press UI/PagesScreen/Home", "press UI/IndexScreen/Creator", Draw, Creator + "ColorIt");
        Assert.Equal(PopupType.Notification, Open);
        // saving a design needs the store: offline it is answered "no"
        game.Do("press Popups/Notification/OK", Creator + "Home", "frames 2");
        game.AssertNoException();
        Assert.Equal("index", Page);
        // Going home offline saves no mandala.
        Assert.Empty(Directory.GetFiles(Path.Combine(game.Data, "createdMandala")));
    }

    // Premium pages and the mandala.

    [Fact] public void ABoughtPremiumUnlocksAndOpensThePage() => Fresh.Run(PremiumPage);
    static void PremiumPage()
    {
        Game game = Premium("BuyPremium").Do("press UI/IndexScreen/Pages");
        // In BuyPremium mode the first and third pages are locked and show their lock.
        Assert.True(Thumb(0).IsLocked && On(PageList + "/0/Lock") && Thumb(2).IsLocked);
        game.Do("press " + PageList + "/1");
        Assert.Equal(PopupType.Premium, Open);
        game.Do("press Popups/Premium/PremiumContent/Buy");
        Assert.Contains("purchase: noads declined", game.Output);
        // A declined purchase leaves the page locked.
        Assert.True(Thumb(1).IsLocked);
        Bought("noads");
        game.Do("frames 3");
        game.AssertNoException();
        // After the purchase every page unlocks, and the page that asked for it (index 1) opens on
        // the canvas.
        Assert.False(Thumb(0).IsLocked || On(PageList + "/0/Lock") || Thumb(2).IsLocked);
        Assert.Equal("canvas", Page);
        Assert.Equal(Thumb(1).ColoringPageName, Coloring.Instance.Name);
        Assert.Equal(PopupType.none, Open);
    }

    [Fact]
    public void TheMandalaGatesResumeAfterAPurchase()
    {
        Fresh.Run(MakePageOfMandala);
        Fresh.Run(SaveMandala);
    }

    static void MakePageOfMandala()
    {
        // Color It with nothing drawn opens no popup.
        Game game = Premium("BuyPremium").Do("press UI/IndexScreen/Creator", Creator + "ColorIt");
        Assert.Equal(PopupType.none, Open);
        game.Do(Draw, Creator + "ColorIt");
        // After a stroke, Color It opens the mandala popup with its premium content, not its free
        // content.
        Assert.True(On("Popups/MakeColoringpageOfMandala/PremiumContent") && !On("Popups/MakeColoringpageOfMandala/FreeContent"));
        game.Do("press Popups/MakeColoringpageOfMandala/PremiumContent/Buy");
        // The purchase resumes the pending Color It, which opens the canvas.
        Bought("noads");
        game.Do("frames 2");
        game.AssertNoException();
        Assert.Equal("canvas", Page);
        Assert.Equal(PopupType.none, Open);
    }

    static void SaveMandala()
    {
        // In subscription mode, going home with a drawn mandala opens the save popup's
        // subscription content.
        Game game = Premium("Subscription").Do("press UI/IndexScreen/Creator", Draw, Creator + "Home");
        Assert.True(On("Popups/SaveMandalaGoingHome/SubscriptionContent"));
        game.Do("press Popups/SaveMandalaGoingHome/SubscriptionContent/Monthly");
        Assert.Contains("purchase: monthly declined", game.Output);
        // A declined monthly purchase is followed by a bought one; the save then finishes, home is
        // reached and one mandala thumbnail is written.
        Bought("monthly");
        game.Do("frames 2");
        game.AssertNoException();
        Assert.Equal("index", Page);
        Assert.Single(Directory.GetFiles(Path.Combine(game.Data, "createdMandala"), "mandala_*_thumb.png"));
    }

    // Interstitials, popups and promos.

    [Fact] public void TheIndexShowsWhenTheInterstitialClosesOrAtTheBackKey() => Fresh.Run(Interstitial);
    static void Interstitial()
    {
        // A tap on the page and the back key start an interstitial, which hides the index while it
        // plays.
        Game game = Game.Start().Do("frames 3").Do(OpenPage).Do("press Popups/ZoomExplain/OK", "tap 250 800", "back", "frames 3");
        Assert.Equal(("ads: interstitial show", PopupType.none), (LastAds(game), Open));
        Assert.True(AdvertisingManager.Instance.BusyWithInterstitial);
        Assert.False(game.Host.Scene.Index.activeSelf);
        // Still hidden after 50 frames; after 15 more frames the ad reports hidden, the index
        // shows and the drawing was saved once.
        game.Do("frames 50");
        Assert.False(game.Host.Scene.Index.activeSelf);
        game.Do("frames 15");
        Assert.Equal("ads: interstitial hidden", LastAds(game));
        Assert.True(game.Host.Scene.Index.activeSelf);
        Assert.Single(Directory.GetFiles(game.Data, "*_total.png"));
        // the back key closes the interstitial at once
        game.Do(OpenPage).Do("back", "frames 3");
        Assert.True(AdvertisingManager.Instance.BusyWithInterstitial);
        game.Do("back");
        game.AssertNoException();
        Assert.False(AdvertisingManager.Instance.BusyWithInterstitial);
        Assert.True(game.Host.Scene.Index.activeSelf);
        Assert.Equal("index", Page);
    }

    [Fact] public void APromoShowsAtEveryThirdWayBack() => Fresh.Run(Promos);
    static void Promos()
    {
        // The first way back shows no promo.
        Game game = Game.Start().Do("frames 3").Do(OpenPage).Do("press Popups/ZoomExplain/OK", "back", Game.AdClosed);
        Assert.Equal(PopupType.none, Open);
        // The third way back, here through the Home button, opens the NoAds promo before the
        // index.
        game.Do(OpenPage).Do("back", Game.AdClosed).Do(OpenPage).Do("press UI/CanvasGUI/FunctionBarColoringTools/Home", "frames 2");
        Assert.Equal(PopupType.NoAdsPromo, Open);
        Assert.False(game.Host.Scene.Index.activeSelf);
        // "Don't ask" stores the preference and goes on to the index.
        game.Do("press Popups/NoAdsPromo/DontAsk");
        Assert.Equal(1, PlayerPrefs.GetInt("dontAskNoAdsPromo"));
        Assert.True(game.Host.Scene.Index.activeSelf);
        Assert.Equal("index", Page);
    }

    [Fact]
    public void PromosSkipDontAskRemovedAndUnsuitableOnes()
    {
        Fresh.Run(FacebookAfterDontAsk);
        Fresh.Run(NoPromoLeft);
    }

    static void FacebookAfterDontAsk()
    {
        // With the NoAds promo answered "don't ask" and Facebook installed, the third way back
        // shows the share-app promo instead.
        Game game = Game.Start(Prefs("dontAskNoAdsPromo", "1", "zoomExplainShown", "1"), "--installed", "com.facebook.katana").Do("frames 3");
        for (int i = 0; i < 3; i++) game.Do(OpenPage).Do("back", Game.AdClosed);
        Assert.Equal(PopupType.FacebookShareApp, Open);
    }

    static void NoPromoLeft()
    {
        // Facebook was installed once but is gone: its promo is removed; review was answered "don't ask";
        // more apps needs the internet; offline no interstitial is ready, so the index shows at once
        Game game = Game.Start(Prefs("FBInstalled", "1", "dontAskNoAdsPromo", "1", "dontAskReviewPromo", "1", "zoomExplainShown", "1"), "--offline").Do("frames 3");
        // No `Game.AdClosed` step here, because offline no interstitial is shown.
        for (int i = 0; i < 3; i++) game.Do(OpenPage).Do("back", "frames 2");
        Assert.Equal(PopupType.none, Open);
        Assert.DoesNotContain("ads: interstitial", game.Output);
    }

    [Fact] public void SharingShowsTheWaitPanelUntilTheAppHasTheFocus() => Fresh.Run(WaitPanel);
    static void WaitPanel()
    {
        Game game = Game.Start().Do("frames 3").Do(OpenPage).Do("press Popups/ZoomExplain/OK");
        game.Do("press UI/CanvasGUI/FunctionBarColoringTools/Share", "frames 2");
        Assert.True(On("Popups/WaitPanel"));
        game.Do("focus");
        game.AssertNoException();
        Assert.False(On("Popups/WaitPanel"));
    }

    // The index's promo buttons.

    static string[] Shown() => new[] { "Review", "NoAds", "FacebookShareApp", "MoreApps", "FacebookPage", "Ebook" }.Where(b => On("UI/IndexScreen/" + b)).ToArray();

    [Fact]
    public void TheIndexShowsThreePromoButtons()
    {
        Fresh.Run(ListedThenToppedUp);
        Fresh.Run(WithFacebook);
        Fresh.Run(SlowDevice);
        Fresh.Run(NoEbookInThisTheme);
    }

    static void ListedThenToppedUp()
    {
        Game.Start().Do("frames 3");
        // The default start shows Review and NoAds, topped up with MoreApps.
        Assert.Equal(new[] { "Review", "NoAds", "MoreApps" }, Shown());
    }

    static void WithFacebook()
    {
        Game.Start(null, "--installed", "com.facebook.katana").Do("frames 3");
        // With the Facebook package installed, the share-app button takes the third place.
        Assert.Equal(new[] { "Review", "NoAds", "FacebookShareApp" }, Shown());
    }

    static void SlowDevice()
    {
        // below min_memory_for_review: no review and no Facebook share, so the Facebook page fills in
        SystemInfo.systemMemorySize = 512;
        Game.Start(null, "--installed", "com.facebook.katana").Do("frames 3");
        Assert.Equal(new[] { "NoAds", "MoreApps", "FacebookPage" }, Shown());
    }

    static void NoEbookInThisTheme()
    {
        string resources = Pages.WithLines();
        // Replaces the whole settings file; Ebook is left out in this theme and the list is filled
        // up to three again.
        File.WriteAllText(Path.Combine(resources, "settings.txt"), "buttons_on_index = Ebook, MoreApps\n");
        Game.Start(null, "--resources", resources).Do("frames 3");
        Assert.Equal(new[] { "Review", "NoAds", "MoreApps" }, Shown());
    }

    // The reminder and tracking; the keyboard hides the banner.

    [Fact] public void OpeningAPageMovesTheReminderIsTrackedAndTheKeyboardHidesTheBanner() => Fresh.Run(Reminder);
    static void Reminder()
    {
        // Analytics is made ready before the page opens, so the select event is logged.
        Game game = Game.Start().Do("frames 3").AnalyticsReady().Do(OpenPage);
        string[] lines = game.Output.Split('\n');
        // Opening a page cancels reminder 1 and schedules a new one 3 days ahead on the very next
        // line.
        int cancel = Array.IndexOf(lines, "notification: cancel 1");
        Assert.Equal("notification: Party coloring pages in 3.00:00:00", lines[cancel + 1]);
        Assert.Contains("analytics: Select_Coloringpage Page=" + Thumb(0).ColoringPageName, game.Output);
        // Tapping with the Text tool brings up the keyboard, which hides the banner.
        game.Do("press Popups/ZoomExplain/OK", "press UI/CanvasGUI/Bottom/Tools/Text", "tap 360 800", "frames 2");
        Assert.Equal("ads: banner hide", LastAds(game));
        // Thirty frames after typing and Done the banner is still hidden; it shows again within
        // the next 35 frames.
        game.Do("type Hi", "done", "frames 30");
        Assert.Equal("ads: banner hide", LastAds(game));
        game.Do("frames 35");
        Assert.Equal("ads: banner show", LastAds(game));
        game.AssertNoException();
    }
}
