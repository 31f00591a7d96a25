/*
 * Drives the app through scripted commands and checks page switching, the order in which the back
 * key undoes things, the promos on the index, sliding category panels, details of the index and
 * the canvas, gallery thumbnails, and where the canvas buttons lie. Most tests start a game with a
 * copy of the resources that holds a lined page. They send commands through Do, then read the
 * window manager's active page and triggers and the scene's panels. Some tests need a second
 * start, so they pass one data folder to several Fresh.Run bodies in order, and later bodies see
 * what earlier ones saved.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class NavigationTests
{
    /// <summary>
    /// These are two sibling panels of the pages screen. The tests expect List to show after the
    /// Pages button and Gallery to show after the Gallery button, never both at once.
    /// </summary>
    const string List = "UI/PagesScreen/ClearColoringPagesContainer", Gallery = "UI/PagesScreen/PanelSavedDrawings";
    /// <summary>
    /// Saved is the gallery's first thumbnail, the child named 0. Overview sits inside the page
    /// list and is expected hidden on a 720x900 screen.
    /// </summary>
    const string Saved = Gallery + "/SavedDrawingsScrollBox/SavedDrawingsLayoutGroup/0", Overview = List + "/CategoryOverviewPanel";
    /// <summary>
    /// A command is a verb, a space and a scene path, so Ix + "Pages" reads "press
    /// UI/IndexScreen/Pages". Gui and Bars carry no verb because Find and Get also use them.
    /// </summary>
    const string Ix = "press UI/IndexScreen/", Pop = "press Popups/", Gui = "UI/CanvasGUI/", Bars = Gui + "Bottom/SelectBars/", Tool = "press " + Gui + "Bottom/Tools/", Bar = "press " + Gui + "FunctionBarColoringTools/";
    /// <summary>
    /// These are the three steps from the index to an open page: the Pages button, the list's first
    /// page and the OK of the zoom popup. Callers already on the list use Skip(1).
    /// CanvasPartsBody's second visit takes only the first two steps.
    /// </summary>
    static readonly string[] OpenPage = { Ix + "Pages", "press " + List + "/CleanColoringpagePanel/ClearColoringpageLayoutGroup/0", Pop + "ZoomExplain/OK" };

    static WindowManager Wm => WindowManager.instance;
    static GameObject Find(string path) => Host.Find(path);
    static T Get<T>(string path) where T : Component => Find(path).GetComponent<T>();
    static bool On(string path) => Find(path).activeSelf;
    /// <summary>
    /// The lined resources come first and the caller's arguments follow. For example,
    /// Start("--screen", "480x800") sends --resources DIR --screen 480x800. Two frames run before
    /// the caller asserts anything.
    /// </summary>
    static Game Start(params string[] args) => Game.Start(null, new[] { "--resources", Pages.WithLines() }.Concat(args).ToArray()).Do("frames 2");
    /// <summary>
    /// Both parts must hold: the host's Quit flag and an output line that is exactly "quit" after
    /// trimming. Either one alone gives false.
    /// </summary>
    static bool Quitted(Game game) => game.Host.Quit && game.Output.Split('\n').Any(l => l.Trim() == "quit");

    // The page, its trigger (the other two reset) and the panels shown.
    static void AssertPage(Game game, string page, string trigger)
    {
        Assert.Equal(page, Wm.ActivePage);
        foreach (string t in new[] { "trgShowIndex", "trgShowColoringpages", "trgShowCanvas" })
            Assert.Equal(t == trigger, Wm.windowNavigation.IsSet(t));
        Scene s = game.Host.Scene;
        bool canvas = trigger == "trgShowCanvas";
        // The expected panels are compared as a tuple of (Index, Pages, Gui, Canvas). trgShowIndex
        // gives (true, false, false, false). trgShowColoringpages gives (false, true, false,
        // false). trgShowCanvas shows the GUI and the canvas together: (false, false, true, true).
        Assert.Equal((trigger == "trgShowIndex", !canvas && trigger != "trgShowIndex", canvas, canvas), (s.Index.activeSelf, s.Pages.activeSelf, s.Gui.activeSelf, s.Canvas.activeSelf));
    }

    static void AssertIndex(Game game) => AssertPage(game, "index", "trgShowIndex");

    static void AssertCreatorBars(bool creator)
    {
        foreach (string bar in new[] { Gui + "FunctionBarCreatorTools", Gui + "Bottom/CreatorTools", "Canvas/ZoomContainer/RotationCenter/HelperLines" })
            Assert.Equal(creator, On(bar));
        // The creator's bars and helper lines must equal creator, and the coloring bars must equal
        // its negation, so exactly one set is visible.
        Assert.Equal((!creator, !creator), (On(Gui + "FunctionBarColoringTools"), On(Gui + "Bottom/Tools")));
    }

    [Fact] public void SwitchToPageSetsPanelsBarsAndTriggers() => Fresh.Run(SwitchToPageBody);
    static void SwitchToPageBody()
    {
        Game game = Start().Do(Ix + "Pages");
        AssertPage(game, "selectcoloringpage", "trgShowColoringpages");
        Assert.True(On(List) && !On(Gallery));
        // The game is already on the page list, so the Pages press is skipped.
        game.Do(OpenPage.Skip(1).ToArray());
        AssertPage(game, "canvas", "trgShowCanvas");
        AssertCreatorBars(false);
        // The tap at (250, 800) lies in the page's left half, so the page has a fill when back
        // leaves it.
        game.Do("tap 250 800", "back", Game.AdClosed);
        AssertIndex(game);
        // Leaving the canvas must turn drawing off.
        Assert.False(DrawerMain.Instance.DrawingEnabled);
        game.Do(Ix + "Gallery", "frames 2");
        // The gallery shares the coloring-pages trigger with the list, so only the active page
        // name and the panels tell them apart.
        AssertPage(game, "selectsaveddrawingpage", "trgShowColoringpages");
        Assert.True(!On(List) && On(Gallery));
        game.Do("back", Ix + "Creator");
        // The creator shares the canvas trigger with coloring, but it shows the creator bars and
        // switches the drawer to mandala mode.
        AssertPage(game, "mandalacreator", "trgShowCanvas");
        AssertCreatorBars(true);
        Assert.Equal(DrawingModes.mandala, DrawerMain.Instance.ActiveDrawingMode);
        game.AssertNoException();
    }

    [Fact] public void BackKeyOnTheCanvasActsInItsOrder() => Fresh.Run(BackOnCanvasBody);
    static void BackOnCanvasBody()
    {
        // Each back undoes one thing: popup, extend bar, stamp edit mode.
        Game game = Start().Do(OpenPage).Do(Tool + "Extend", Bar + "Puzzle");
        // The order of the arguments is: a popup is open, the extend bar is shown, a stamp is in
        // edit mode.
        void Expect(params bool[] state) => Assert.Equal(state, new[] { PopupScreen.CurrentlyOpenPopup != PopupType.none, ShowExtendBar.Instance.IsShown, StampManager.Instance.IsStampInEditMode });
        Expect(true, true, false);
        game.Do("back");
        Expect(false, true, false);
        // The drag from (180, 184) to (360, 800) with the stamp tool leaves a stamp in edit mode
        // while the bar stays shown.
        game.Do(Tool + "Stamp", "drag 180 184 360 800");
        Expect(false, true, true);
        game.Do("back");
        Expect(false, false, true);
        // The stamp edit mode takes the third back, so the page is still the canvas afterwards.
        game.Do("back");
        Expect(false, false, false);
        Assert.Equal("canvas", Wm.ActivePage);
        // Only a back with nothing left to undo leaves the canvas.
        game.Do("back", Game.AdClosed);
        AssertIndex(game);
        // Exactly one total image exists for the page, so leaving saved once.
        Assert.Single(Directory.GetFiles(game.Data, Pages.Name + "*_total.png"));
        game.AssertNoException();
    }

    [Fact] public void BackKeyOnThePageListAndInTheCreator() => Fresh.Run(BackOnListAndCreatorBody);
    static void BackOnListAndCreatorBody()
    {
        // Back on the page list goes straight to the index.
        Game game = Start().Do(Ix + "Pages", "back");
        AssertIndex(game);
        // A drawn design asks to be saved; the next back closes the question.
        game.Do(Ix + "Creator", Pop + "ZoomExplain/OK", "drag 300 700 420 900", "back");
        // A drawing in the creator makes back raise the save question instead of leaving.
        Assert.Equal(PopupType.SaveMandalaGoingHome, PopupScreen.CurrentlyOpenPopup);
        game.Do("back");
        game.AssertNoException();
        // The second back closes the question and the game stays in the creator.
        Assert.Equal((PopupType.none, "mandalacreator"), (PopupScreen.CurrentlyOpenPopup, Wm.ActivePage));
    }

    /// <summary>
    /// The three bodies share one data folder and run in order. The first start shows the review
    /// promo. The second, with the review rated, shows the more-apps promo. The third runs offline
    /// and quits at once.
    /// </summary>
    [Fact] public void BackKeyOnTheIndexShowsAPromoOrQuits() { string data = Game.NewFolder(); Fresh.Run(PromoThenQuitBody, data); Fresh.Run(QuitOnPromoBody, data); Fresh.Run(QuitAtOnceBody, data); }

    static void PromoThenQuitBody(string data)
    {
        // This start passes no resources argument. The first back on the index opens a promo
        // instead of quitting.
        Game game = Game.Start(data).Do("frames 2", "back");
        Assert.Equal(PopupType.ReviewPromo, PopupScreen.CurrentlyOpenPopup);
        Assert.False(Quitted(game));
        // OpenUrl closes the popups.
        game.Do(Pop + "ReviewPromo/ReviewClean/Rate");
        // The Rate button's address is expected in the output after a "url: " prefix.
        Assert.Contains("url: market://details?id=com.party.coloring", game.Output);
        // After rating, no popup is open or shown and the app has not quit, so it takes one more
        // back to quit.
        Assert.False(PopupScreen.CurrentlyOpenPopup != PopupType.none || On("Popups/ReviewPromo") || Quitted(game));
        game.Do("back");
        Assert.True(Quitted(game));
        game.AssertNoException();
    }

    static void QuitOnPromoBody(string data)
    {
        // Review rated: the next promo; a back on it quits.
        Game game = Game.Start(data).Do("frames 2", "back");
        Assert.Equal(PopupType.MoreAppsPromo, PopupScreen.CurrentlyOpenPopup);
        game.Do("back");
        // A single back on this promo both closes it and quits.
        Assert.True(Quitted(game) && PopupScreen.CurrentlyOpenPopup == PopupType.none);
    }

    static void QuitAtOnceBody(string data)
    {
        // More apps needs the internet: no promo, the first back quits.
        Game game = Game.Start(data, "--offline").Do("frames 2", "back");
        Assert.True(Quitted(game) && PopupScreen.CurrentlyOpenPopup == PopupType.none);
    }

    /// <summary>
    /// One data folder is shared. The first body saves a creator design, so later starts list My
    /// Designs. The third body starts on a small screen.
    /// </summary>
    [Fact] public void CategoriesSlideInAndBackToTheOverview() { string data = Game.NewFolder(); Fresh.Run(DesignInCategoriesBody, data); Fresh.Run(CategoriesBody, data); Fresh.Run(SmallScreenBody, data); }

    // Categories on (test-only) with three pages; first start 75 days ago, so batch 1 (day 70) is new.
    static Game StartWithCategories(string data, params string[] args)
    {
        // useCategories is private and static, so it is set by reflection with a null target.
        typeof(SettingsTheme).GetField("useCategories", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
        SettingsTheme.ColoringPagesInCategory["Beach-party_s_2"] = "Beach";
        SettingsTheme.ColoringPagesInCategory["People-partying_c_10"] = "People";
        SettingsTheme.ColoringPagesInCategory["Party-presents_c_3"] = "Presents";
        Application.persistentDataPath = data;
        // The stored value counts days from a fixed base date. Subtracting 75 dates the first
        // start 75 days back. If today is day 3000, 2925 is stored.
        PlayerPrefs.SetFloat("firstAppStartDay", (float)(DateTime.Now - new DateTime(2016, 3, 31)).TotalDays - 75);
        return Game.Start(data, args).Do("frames 2");
    }

    /// <summary>
    /// These are the category names of the overview's thumbnails, in child order, which is the
    /// order the assertions compare.
    /// </summary>
    static string[] Categories() => Find(Overview + "/CategoryOverviewLayoutGroup").transform
        .Cast<Transform>().Select(t => t.GetComponent<CategoryThumbnail>().CategoryName).ToArray();

    static void DesignInCategoriesBody(string data)
    {
        // An asset of a page's name that is no sprite (the texture beside it) loads first and is passed over.
        string resources = Pages.WithLines();
        File.WriteAllBytes(Path.Combine(resources, "ColoringPagesSheet", Pages.Name + ".bytes"), new byte[1]);
        // A design is drawn in the creator, and Yes on the save question stores it, so My Designs
        // appears.
        Game game = StartWithCategories(data, "--resources", resources).Do(Ix + "Creator", Pop + "ZoomExplain/OK", "drag 300 700 420 900", "back", Pop + "SaveMandalaGoingHome/FreeContent/Yes");
        // The list matches CategoriesBody's, so the one-byte asset neither adds a category nor
        // fails the start.
        Assert.Equal(new[] { "New", "My Designs", "People", "Presents" }, Categories());
        game.AssertNoException();
    }

    static void CategoriesBody(string data)
    {
        Game game = StartWithCategories(data).Do(Ix + "Pages");
        // Beach-party_s_2 has a category too, yet Beach is not expected. New and My Designs lead,
        // then People and Presents.
        Assert.Equal(new[] { "New", "My Designs", "People", "Presents" }, Categories());
        Assert.True(On(Overview) && !On(List + "/CleanColoringpagePanel"));
        var overview = (RectTransform)Find(Overview).transform;
        var panel = (RectTransform)Find(List + "/People").transform;
        // The People panel's child 2 holds the test page's thumbnail, which matches its People
        // mapping above.
        Assert.Equal(Pages.Name, panel.GetChild(2).GetChild(0).GetComponent<ColoringPageThumbnail>().ColoringPageName);
        // The panel slides in for 0.5 s (30 frames), then its back button shows.
        game.Do("press " + Overview + "/CategoryOverviewLayoutGroup/2", "frames 26");
        // After 26 of the 30 frames the panel is still moving, with its left anchor above 0.51,
        // and the back button is still hidden.
        Assert.True(InitColoringpageIndex.instance.IsCategoryOpen && panel.anchorMin.x > 0.51f && !On(List + "/Back"));
        game.Do("frames 0");
        // Once the slide ends, the panel's anchorMin is at the centre, (0.5, 0.5), and the
        // overview's anchorMax is at -1.2, off the left edge.
        Assert.Equal((new Vector2(0.5f, 0.5f), new Vector2(-1.2f, 0.5f)), (panel.anchorMin, overview.anchorMax));
        Assert.True(On(List + "/Back") && !On(Overview + "/CategoryOverviewSlider"));
        // Back: the overview slides back, then its slider shows.
        game.Do("back");
        // Back closes the category at once, hides its back button and keeps the page list, while
        // the return slide still runs.
        Assert.False(InitColoringpageIndex.instance.IsCategoryOpen || On(List + "/Back") || Wm.ActivePage != "selectcoloringpage");
        game.Do("frames 28");
        // After 28 frames the overview is back at the centre and the panel's anchorMax is at 1.7,
        // off the right edge.
        Assert.Equal((new Vector2(0.5f, 0.5f), new Vector2(1.7f, 0.5f)), (overview.anchorMin, panel.anchorMax));
        Assert.True(On(Overview + "/CategoryOverviewSlider"));
        // A second back leaves the list for the index.
        game.Do("back");
        AssertIndex(game);
        game.AssertNoException();
    }

    static void SmallScreenBody(string data)
    {
        StartWithCategories(data, "--screen", "720x900").Do(Ix + "Pages");
        // On a 720x900 screen the flat page list shows instead of the overview, and no category
        // thumbnails exist.
        Assert.True(On(List + "/CleanColoringpagePanel") && !On(Overview) && Categories().Length == 0);
    }

    [Fact] public void SunDpiVanesAppNameAndTheCameraForAnOddHeight() => Fresh.Run(IndexPartsBody);
    static void IndexPartsBody()
    {
        Game game = Game.Start(null, "--language", "Dutch", "--screen", "720x1279").Do("frames 2");
        // The view spans 0 to 1279.
        Transform camera = game.Host.Scene.MainCamera.transform;
        // Half of 1279 is 639.5, so orthographicSize is 639.5. The camera centres at (360, 639.5),
        // half of the 720 width, with z at -10.
        Assert.Equal((639.5f, new Vector3(360, 639.5f, -10)), (camera.GetComponent<Camera>().orthographicSize, camera.position));
        // The notification text is expected in the chosen language.
        Assert.Contains("notification: Feest kleurplaten in", game.Output);
        Assert.True(On("UI/IndexScreen/Vanes") && On("UI/IndexScreen/Boy"));
        Assert.Equal("320 DPI", Get<Text>("UI/IndexScreen/DPI").text);
        Animator sun = Get<Animator>("UI/IndexScreen/Sun"), clouds = Get<Animator>("UI/IndexScreen/Clouds");
        game.Do(Ix + "Sun");
        // The first press speeds up the sun to 10 and the clouds to 15.
        Assert.Equal((10f, 15f), (sun.speed, clouds.speed));
        game.Do(Ix + "Sun");
        // A second press restores both to 1, so the button toggles.
        Assert.Equal((1f, 1f), (sun.speed, clouds.speed));
        game.AssertNoException();
    }

    [Fact] public void CanvasIsRecomputedWhenTheHeightChangedOutsideTheCanvas() => Fresh.Run(CanvasHeightBody);
    static void CanvasHeightBody()
    {
        Game game = Start();
        (int, int, float) Canvas() => (CanvasBackground.Instance.CanvasMinY, CanvasBackground.Instance.CanvasHeight, game.Host.Scene.MainCamera.orthographicSize);
        // The height changes before the page list is opened, outside the canvas.
        Screen.height = 1000;
        game.Do(Ix + "Pages");
        // On a 1000-pixel screen the canvas runs from 262 with height 738, because 262 + 738 =
        // 1000. The size is 500, half of 1000.
        Assert.Equal((262, 738, 500f), Canvas());
        game.Do(OpenPage.Skip(1).ToArray());
        // This change happens while the canvas is showing.
        Screen.height = 1280;
        // Leaving the canvas checks while still on the canvas: no change until the next switch.
        game.Do(Bar + "Home", Game.AdClosed);
        Assert.Equal((262, 738, 500f), Canvas());
        game.Do(Ix + "Pages");
        // The next switch recomputes: 312 + 968 = 1280, and the size is 640, half of 1280.
        Assert.Equal((312, 968, 640f), Canvas());
        game.AssertNoException();
    }

    [Fact] public void ScrollHintsLineSizesWhiteColourAndAlphaRect() => Fresh.Run(CanvasPartsBody);
    static void CanvasPartsBody()
    {
        Game game = Start().Do(OpenPage).Do(Tool + "Stamp");
        ScrollRect stamps = Get<ScrollRect>(Bars + "stampbar"), texts = Get<ScrollRect>(Bars + "fontbar");
        // A first opening of the stamp bar sets it to 0.13 with no velocity.
        Assert.Equal((new Vector2(0.13f, 0), Vector2.zero), (stamps.normalizedPosition, stamps.velocity));
        game.Do("frames 45", Tool + "Text", "frames 45");
        // After 45 frames the stamp bar moves at 8000. The text bar, opened next, sits at its far
        // end, 1, at the same speed.
        Assert.Equal(new Vector2(8000, 0), stamps.velocity);
        Assert.Equal((new Vector2(1, 0), new Vector2(8000, 0)), (texts.normalizedPosition, texts.velocity));
        game.Do(Tool + "Line", Tool + "Extend", "press " + Gui + "ExtendBarHolder/ExtendBar/Size25");
        Image[] lines = Enumerable.Range(0, 4).Select(i => Get<Image>(Gui + "ExtendBarHolder/ExtendBar/" + i + "/LineTexture")).ToArray();
        // Size25 sets the line thickness to 25 percent and scales the first sample to 0.25.
        Assert.Equal(25, UnityEngine.Object.FindObjectOfType<LineDrawer>().LineThicknessRelativePercentage);
        Assert.Equal(new Vector3(0.25f, 0.25f, 1), lines[0].transform.localScale);
        Sprite chalk = Scene.Blank("chalk", Color.black);
        // SetLineTextures gives every line sample the sprite it is passed.
        Wm.SetLineTextures(chalk);
        Assert.All(lines, l => Assert.Same(chalk, l.sprite));
        Image[] backgrounds = { Get<Image>(Bars + "colorbar"), Get<Image>(Gui + "Bottom/SelectBars") };
        game.Do("press " + Bars + "colorbar/Palette/1");
        // Palette colour 1 turns both backgrounds 0.7 grey.
        Assert.All(backgrounds, b => Assert.Equal(new Color(0.7f, 0.7f, 0.7f), b.color));
        game.Do("press " + Bars + "colorbar/Palette/2");
        // Colour 2 turns them white.
        Assert.All(backgrounds, b => Assert.Equal(Color.white, b.color));
        // The picker reports a colour: the alpha rect takes its alpha.
        game.Do("press " + Bars + "colorbar/Rainbow");
        // The picker's change event is invoked directly with alpha 0.25.
        Get<uCP.ColorPicker>(Gui + "RainbowTool").OnChange_HSV.Invoke(new uCP.HSV(0.5f, 1, 1, 0.25f));
        Assert.All(Get<uCP.AlphaRect>(Gui + "RainbowTool/AlphaRect").colors, c => Assert.Equal(0.25f, c.a));
        // Next visit: the stamp hint plays again, the text hint not.
        stamps.normalizedPosition = texts.normalizedPosition = Vector2.zero;
        game.Do("press " + Gui + "RainbowTool/Close", "back", Bar + "Home", Game.AdClosed)
            .Do(OpenPage.Take(2).ToArray()).Do(Tool + "Stamp", Tool + "Text");
        // After the next visit the stamp bar is back at 0.13, and the text bar stays at zero.
        Assert.Equal((new Vector2(0.13f, 0), Vector2.zero), (stamps.normalizedPosition, texts.normalizedPosition));
        game.AssertNoException();
    }

    [Fact] public void ASavedThumbnailIsMarkedFromItsClickUntilTheDrawingIsLoaded() => Fresh.Run(GalleryBody);
    static void GalleryBody()
    {
        // A drawing is saved first so the gallery has a first thumbnail.
        Game game = Start().Do(OpenPage).Do("tap 250 800", "back", Game.AdClosed, Ix + "Gallery", "frames 2");
        var thumb = Get<ColoringPageThumbnail>(Saved);
        // The click is invoked directly so the mark can be read before any frame runs.
        thumb.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(new Color(0.8f, 0.8f, 0.8f), thumb.GetComponent<Image>().color);
        game.Do("frames 3");
        // After three frames the drawing is loaded, the canvas is active and the thumbnail is
        // white again.
        Assert.Equal(("canvas", Color.white), (Wm.ActivePage, thumb.GetComponent<Image>().color));
        game.AssertNoException();
    }

    /// <summary>The top bar's buttons and the palette's colours lie on the screen, apart, and a tap presses each.</summary>
    [Fact] public void CanvasButtonsLieOnTheScreenApartAndATapPressesThem() { Fresh.Run(TapButtonsBody, "720x1280"); Fresh.Run(TapButtonsBody, "480x800"); }
    static void TapButtonsBody(string screen)
    {
        // Three package names are passed to --installed. Five share intents are expected later.
        Game game = Start("--screen", screen, "--installed", "com.facebook.katana,com.twitter.android,com.whatsapp").Do(OpenPage);
        string[] share = { "Share", "ShareFacebook", "ShareTwitter", "ShareWhatsapp", "ShareMail" };
        // This builds 17 rects: five share buttons, Undo and Home on the top bar, and ten palette
        // colours.
        RectTransform[] buttons = share.Append("Undo").Append("Home").Select(b => Gui + "FunctionBarColoringTools/" + b)
            .Concat(Enumerable.Range(0, 10).Select(i => Bars + "colorbar/Palette/" + i)).Select(p => (RectTransform)Find(p).transform).ToArray();
        // Each rect is its position plus or minus half its sizeDelta, which takes the pivot as
        // centred.
        var rects = buttons.Select(b => (min: (Vector2)b.position - b.sizeDelta / 2, max: (Vector2)b.position + b.sizeDelta / 2)).ToArray();
        // Every rect must lie within the screen. The rect itself serves as the failure message.
        Assert.All(rects, r => Assert.True(r.min.x >= 0 && r.min.y >= 0 && r.max.x <= Screen.width && r.max.y <= Screen.height, r.ToString()));
        // Each rect overlaps exactly one rect, itself. The strict comparisons let neighbours touch
        // at an edge without counting as overlap.
        Assert.All(rects, r => Assert.Single(rects, o => o.min.x < r.max.x && r.min.x < o.max.x && o.min.y < r.max.y && r.min.y < o.max.y));
        // Invariant formatting keeps a dot as the decimal separator in any culture.
        string Tap(string path) { Vector3 p = Find(path).transform.position; return FormattableString.Invariant($"tap {p.x} {p.y}"); }

        foreach (int i in new[] { 2, 4, 6 })
        {
            game.Do(Tap(Bars + "colorbar/Palette/" + i));
            // Tapping palette colours 2, 4 and 6 at their centres must make each one the current
            // colour.
            Assert.Equal(Find(Bars + "colorbar/Palette/" + i + "/Color").GetComponent<Image>().color, DrawerMain.Instance.CurColor);
        }
        game.Do("tap 250 600");
        // A tap inside the page adds one fill.
        Assert.Equal(1, game.Host.Scene.Fills.childCount);
        game.Do(Tap(Gui + "FunctionBarColoringTools/Undo"));
        // Undo removes the fill again.
        Assert.Equal(0, game.Host.Scene.Fills.childCount);
        // back from each share, the app has the focus again
        game.Do(share.SelectMany(b => new[] { Tap(Gui + "FunctionBarColoringTools/" + b), "frames 2", "focus" }).ToArray());
        game.AssertNoException();
        string[] intents = game.Output.Split('\n').Where(l => l.StartsWith("intent:")).ToArray();
        Assert.Equal(5, intents.Length);
        // intents[1] comes from the second share button and must name the first installed package.
        Assert.Contains("package=com.facebook.katana", intents[1]);
        // The last intent, from ShareMail, carries the mail MIME type.
        Assert.Contains("type=message/rfc822", intents[4]);
    }
}
