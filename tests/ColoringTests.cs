/*
 * Checks the coloring flow end to end: which pages the index lists and in what order, opening
 * pages, flood fill with undo, and pinch zoom and drag. Each [Fact] hands a static body method to
 * Fresh.Run, which looks that method up by declaring type and name and runs it in a fresh load
 * context with its own static game state. A body starts a Game, drives it with text commands
 * through Do, then checks the scene objects and pixels. The helpers read thumbnails from the page
 * list in sibling order, build press and tap commands, and sample the host's screenshot at screen
 * points.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Coloring a page: the page index, opening a page, flood fill with the colour bar and its undo,
/// zoom and pan.
/// </summary>
public class ColoringTests
{
    /// <summary>
    /// The children of this container are the index thumbnails, in the order the list shows them.
    /// </summary>
    const string List = "UI/PagesScreen/ClearColoringPagesContainer/CleanColoringpagePanel/ClearColoringpageLayoutGroup";
    /// <summary>
    /// Ends in a slash so a palette child index can be appended: PickColor + 2 is the colour the
    /// fills below expect as Red.
    /// </summary>
    const string PickColor = "press UI/CanvasGUI/Bottom/SelectBars/colorbar/Palette/";
    const string Undo = "press UI/CanvasGUI/FunctionBarColoringTools/Undo";
    /// <summary>
    /// Compared exactly against rendered pixels, so the palette colours must convert to these same
    /// bytes.
    /// </summary>
    static readonly Color32 White = new Color32(255, 255, 255, 255), Black = new Color32(0, 0, 0, 255);
    static readonly Color32 Red = new Color(0.9f, 0.1f, 0.1f), Yellow = new Color(1f, 0.9f, 0.1f);

    /// <summary>
    /// Every child must carry a ColoringPageThumbnail, or the select throws.
    /// </summary>
    static string[] Thumbnails() =>
        Host.Find(List).transform.Cast<Transform>().Select(t => t.GetComponent<ColoringPageThumbnail>().ColoringPageName).ToArray();

    /// <summary>
    /// Returns null when no thumbnail has that name, which BatchBody relies on before a page's
    /// release day.
    /// </summary>
    static GameObject Thumbnail(string name) =>
        Host.Find(List).transform.Cast<Transform>().FirstOrDefault(t => t.GetComponent<ColoringPageThumbnail>().ColoringPageName == name)?.gameObject;

    /// <summary>
    /// A missing name gives index -1, so the press targets a child that does not exist.
    /// </summary>
    static string PressPage(string name) => "press " + List + "/" + Array.IndexOf(Thumbnails(), name);

    /// <summary>
    /// Invariant formatting keeps a point as the decimal separator in any culture, so (250, 800)
    /// always becomes "tap 250 800".
    /// </summary>
    static string Tap(Vector2 p) => FormattableString.Invariant($"tap {p.x} {p.y}");

    /// <summary>Opens the page with lines from the index and closes the zoom explanation.</summary>
    static Game OpenPage()
    {
        // Two frames let the index build before its Pages button is pressed.
        Game game = Game.Start(null, "--resources", Pages.WithLines()).Do("frames 2", "press UI/IndexScreen/Pages");
        // The zoom explanation opens on the first page opened in a run, so it is closed here
        // before any tap reaches the canvas.
        return game.Do(PressPage(Pages.Name), "frames 3", "press Popups/ZoomExplain/OK");
    }

    /// <summary>The main camera's render (the host's shot) at the given screen points.</summary>
    static Color32[] Shot(Game game, params Vector2[] points)
    {
        Texture2D shot = game.Shot();
        Color32[] pixels = shot.GetPixels32();
        // Rows run bottom first, so screen y counts up from the bottom and the index is y * width
        // + x, with coordinates truncated: Pages.Left (250, 800) on a 720-wide shot reads pixel
        // 576250.
        return points.Select(p => pixels[(int)p.y * shot.width + (int)p.x]).ToArray();
    }

    static void WritePng(string file, int width, int height)
    {
        var texture = new Texture2D(width, height);
        // Only the file and its size matter to these tests; the pixels stay all default.
        texture.SetPixels32(new Color32[width * height]);
        File.WriteAllBytes(file, texture.EncodeToPNG());
    }

    [Fact] public void IndexListsDesignsThenSortedPagesThenTheRest() => Fresh.Run(IndexOrderBody);
    static void IndexOrderBody()
    {
        // The data folder is made before the start so the created mandalas are already on disk
        // when the index loads.
        string data = Game.NewFolder(), resources = Pages.WithLines();
        Directory.CreateDirectory(Path.Combine(data, "createdMandala"));
        foreach ((string name, int age) in new[] { ("mandala_old", 2), ("mandala_new", 1) })
        {
            string file = Path.Combine(data, "createdMandala", name + "_thumb.png");
            WritePng(file, 8, 8);
            // Backdated by 2 and 1 days, so mandala_new is the newer file and the expected order
            // puts it first.
            File.SetLastWriteTime(file, DateTime.Now.AddDays(-age));
        }
        // A page in no list; small screens leave it out, this one shows it.
        WritePng(Path.Combine(resources, "ColoringPagesSheet", "Carnaval_1.png"), 8, 8);
        // An asset of a page's name that is no sprite (the texture beside it) loads first and is passed over.
        File.WriteAllBytes(Path.Combine(resources, "ColoringPagesSheet", "People-partying_c_10.bytes"), new byte[1]);

        Game game = Game.Start(data, "--resources", resources).Do("frames 2");
        game.AssertNoException();
        // Beach-party_s_2 comes first in sortedColoringPages but its batch is not out on the first day.
        Assert.Equal(new[] { "createdMandala/mandala_new", "createdMandala/mandala_old", "People-partying_c_10", "People-partying_c_5",
                             "Party-presents_c_3", "Carnaval_1" }, Thumbnails());
        Assert.True(Thumbnail("createdMandala/mandala_new").GetComponent<ColoringPageThumbnail>().IsCreatedMandala);
        Assert.False(Thumbnail("People-partying_c_10").GetComponent<ColoringPageThumbnail>().IsCreatedMandala);
    }

    [Fact]
    public void BatchPagesComeOnTheirReleaseDayAndAreNewForTwentyDays()
    {
        // Beach-party_s_2 is in batch 1, out on day 70 and new until day 90.
        Fresh.Run(BatchBody, "69.5");
        Fresh.Run(BatchBody, "70.5");
        Fresh.Run(BatchBody, "90.5");
    }

    static void BatchBody(string days)
    {
        float since = float.Parse(days, CultureInfo.InvariantCulture);
        string data = Game.NewFolder();
        // Days from the same reference day; firstAppStartDay is written as today minus since, so
        // for "70.5" the stored day lies 70.5 days back, and the "R" format keeps the float exact.
        float today = (float)(DateTime.Now - new DateTime(2016, 3, 31)).TotalDays;
        File.WriteAllText(Path.Combine(data, "playerprefs.txt"), "firstAppStartDay\t" + (today - since).ToString("R", CultureInfo.InvariantCulture) + "\n");

        Game game = Game.Start(data).Do("frames 2");
        game.AssertNoException();
        // A stored first-start day makes this start not the first one.
        Assert.Contains("This is Not FirstAppstart", game.Output);
        GameObject beach = Thumbnail("Beach-party_s_2");
        // Before day 70 the batch page is absent, leaving three thumbnails.
        if (since < 70)
        {
            Assert.Null(beach);
            Assert.Equal(3, Thumbnails().Length);
            return;
        }
        Assert.Equal("Beach-party_s_2", Thumbnails()[0]);
        // Child 1 is the new badge: at 70.5 it shows, at 90.5 it does not.
        Assert.Equal(since <= 90, beach.transform.GetChild(1).gameObject.activeSelf);
        // A page in no batch never carries the badge.
        Assert.False(Thumbnail("People-partying_c_10").transform.GetChild(1).gameObject.activeSelf);
    }

    [Fact] public void SmallScreenLeavesOutUnsuitedPagesStopsAtTheCapAndOpensTheSmallPage() => Fresh.Run(SmallScreenBody);
    static void SmallScreenBody()
    {
        string resources = Pages.WithLines();
        foreach (string name in Enumerable.Range(0, 60).Select(i => "Extra_" + i.ToString("00")).Append("Carnaval_1"))
            WritePng(Path.Combine(resources, "ColoringPagesSheet", name + ".png"), 8, 8);
        // The small screen's copy of the page differs in size from the large one.
        WritePng(Path.Combine(resources, "ColoringPages", "480", Pages.Name + ".bytes"), 48, 64);

        Game game = Game.Start(null, "--resources", resources, "--screen", "480x800").Do("frames 2");
        string[] names = Thumbnails();
        Assert.DoesNotContain("Carnaval_1", names);
        // 59 pages in the list, the blocked Beach-party_s_2 among them without a thumbnail.
        Assert.Equal(SettingsTheme.maxColoringPagesOnSmallScreenHeight, InitColoringpageIndex.instance.ListColoringPageResources.Count);
        // One fewer than the list count, because the blocked batch page has no thumbnail.
        Assert.Equal(58, names.Length);
        Assert.Equal("Extra_54", names.Last());

        game.Do("press UI/IndexScreen/Pages", PressPage(Pages.Name), "frames 3");
        game.AssertNoException();
        Assert.Equal(48, game.Host.Scene.Page.sprite.texture.width);
    }

    [Fact] public void PressingAThumbnailOpensThePageCentredWithTheFillTool() => Fresh.Run(OpenBody);
    static void OpenBody()
    {
        Game game = Game.Start(null, "--resources", Pages.WithLines()).Do("frames 2", "press UI/IndexScreen/Pages");
        game.Do(PressPage(Pages.Name), "frames 3");
        Assert.Equal("canvas", WindowManager.instance.ActivePage);
        Assert.Equal(Pages.Name, Coloring.Instance.Name);
        Assert.Equal(ColoringPageTypes.CleanColoringPage, Coloring.Instance.CurrentType);
        Assert.Equal(PopupType.ZoomExplain, PopupScreen.CurrentlyOpenPopup);
        // The 96x128 page scaled 6.75 times: 36 px free left and right, 52 above and below in the
        // canvas (y 312..1280).
        SpriteRenderer page = game.Host.Scene.Page;
        Assert.Equal(96, page.sprite.texture.width);
        // 96 × 6.75 = 648, leaving (720 − 648) / 2 = 36 px on each side; 128 × 6.75 = 864 in a
        // 968-high canvas leaves 52 px above and below, so the page bottom is at 312 + 52 = 364.
        Assert.Equal(6.75f, 1 / page.sprite.pixelsPerUnit, 3);
        Assert.Equal(36f, page.transform.position.x, 3);
        Assert.Equal(364f, page.transform.position.y, 3);
        Assert.Equal(DrawingModes.fill, DrawerMain.Instance.ActiveDrawingMode);
        Assert.True(Host.Find("UI/CanvasGUI/Bottom/Tools/Fill").GetComponent<Toggle>().isOn);

        // Chosen colours go when a page opens again, and so does the page's texture; the zoom
        // explanation does not come back.
        Texture2D first = page.sprite.texture;
        // Game.AdClosed waits out the save and the interstitial before the index is used again.
        game.Do("press Popups/ZoomExplain/OK", PickColor + 2, "press UI/CanvasGUI/FunctionBarColoringTools/Home", Game.AdClosed,
                "press UI/IndexScreen/Pages", PressPage(Pages.Name), "frames 3");
        game.AssertNoException();
        Assert.Equal("canvas", WindowManager.instance.ActivePage);
        Assert.Equal(PopupType.none, PopupScreen.CurrentlyOpenPopup);
        // Unity's == reports a destroyed texture as null, so the first texture was destroyed and a
        // new one loaded.
        Assert.True(first == null && page.sprite.texture != null);
        Assert.Equal((Color32)Color.black, (Color32)DrawerMain.Instance.CurColor);
        Assert.Equal(0, Host.Find("UI/CanvasGUI/Bottom/SelectBars/colorbar/History").transform.childCount);
    }

    [Fact] public void MysteryAndBlankPagesOpen() => Fresh.Run(MysteryAndBlankBody);
    static void MysteryAndBlankBody()
    {
        Game game = Game.Start(null, "--resources", Pages.WithLines()).Do("frames 2", "press UI/IndexScreen/Mystery", "frames 3");
        Assert.Equal("canvas", WindowManager.instance.ActivePage);
        Assert.Equal(ColoringPageTypes.CleanMysteryPage, Coloring.Instance.CurrentType);
        // A mystery page is picked from the sheet files, so its name must be one of them.
        string[] sheets = Directory.GetFiles(Path.Combine(Resources.Root, "ColoringPagesSheet")).Select(Path.GetFileNameWithoutExtension).ToArray();
        Assert.Contains(Coloring.Instance.Name, sheets);
        Assert.NotNull(game.Host.Scene.Page.sprite);
        Assert.Equal(DrawingModes.fill, DrawerMain.Instance.ActiveDrawingMode);
        Assert.True(DrawerMain.Instance.DrawingEnabled);

        // The mystery page closes the zoom explanation it opened: the next page shows it.
        Assert.Equal(PopupType.none, PopupScreen.CurrentlyOpenPopup);
        game.Do("press UI/CanvasGUI/FunctionBarColoringTools/Home", Game.AdClosed, "press UI/IndexScreen/Pages", PressPage(Pages.Name), "frames 3");
        Assert.Equal(PopupType.ZoomExplain, PopupScreen.CurrentlyOpenPopup);
        // A blank page has no sprite, so it opens with the line tool and the fill toggle cannot be
        // switched on.
        game.Do("press Popups/ZoomExplain/OK", "press UI/CanvasGUI/FunctionBarColoringTools/Home", Game.AdClosed, "press UI/IndexScreen/Blank", "frames 2");
        game.AssertNoException();
        Assert.Equal("canvas", WindowManager.instance.ActivePage);
        Assert.Equal(ColoringPageTypes.CleanClearPage, Coloring.Instance.CurrentType);
        Assert.Null(game.Host.Scene.Page.sprite);
        Assert.Equal(DrawingModes.line, DrawerMain.Instance.ActiveDrawingMode);
        Assert.True(Host.Find("UI/CanvasGUI/Bottom/Tools/Line").GetComponent<Toggle>().isOn);
        Assert.False(Host.Find("UI/CanvasGUI/Bottom/Tools/Fill").GetComponent<Toggle>().interactable);
    }

    [Fact] public void FillColoursTheTappedAreaAndUndoRemovesTheLastFillThenTheOneBefore() => Fresh.Run(FillBody);
    static void FillBody()
    {
        Game game = OpenPage().Do(PickColor + 2, Tap(Pages.Left));
        Assert.True(DrawerMain.Instance.BoolSaveNecessary);
        Assert.False(DrawerMain.Instance.BoolCanvasClear);
        // Traced through the 6.75 scale: screen x 250 is page x (250 − 36) / 6.75 ≈ 31.7, inside
        // the left half; 470 gives ≈ 64.3, inside the right half; 366 gives ≈ 48.9, on the divider
        // at x 48–49; and y 800 is page row ≈ 64.6.
        Assert.Equal(new[] { Red, White, Black }, Shot(game, Pages.Left, Pages.Right, Pages.OnLine));

        game.Do(PickColor + 4, Tap(Pages.Right));
        Assert.Equal(new[] { Red, Yellow }, Shot(game, Pages.Left, Pages.Right));
        // Undo removes the most recent fill first, so yellow goes before red.
        game.Do(Undo);
        Assert.Equal(new[] { Red, White }, Shot(game, Pages.Left, Pages.Right));
        game.Do(Undo);
        Assert.Equal(new[] { White, White }, Shot(game, Pages.Left, Pages.Right));
        game.AssertNoException();
    }

    [Fact] public void FillStopsAtLinesAndTheCanvasEdgeAndATapOnALineFillsNothing() => Fresh.Run(FillRulesBody);
    static void FillRulesBody()
    {
        Game game = OpenPage().Do(PickColor + 2, Tap(Pages.OnLine));
        // A tap on a line pixel adds no fill object and leaves nothing to save.
        Assert.Equal(0, game.Host.Scene.Fills.childCount);
        Assert.False(DrawerMain.Instance.BoolSaveNecessary);

        // Outside the rectangle: the whole canvas (720x968 from y 312) but its one-pixel border.
        var outside = new Vector2(100, 400);
        game.Do(Tap(outside));
        SpriteRenderer fill = game.Host.Scene.Fills.GetChild(0).GetComponent<SpriteRenderer>();
        Assert.Equal(new Vector2(718, 966), new Vector2(fill.sprite.rect.width, fill.sprite.rect.height));
        Assert.Equal(1f, fill.transform.position.x, 3);
        Assert.Equal(313f, fill.transform.position.y, 3);
        Assert.Equal(new[] { Red, Red, White, White, Black, White },
                     Shot(game, outside, new Vector2(1, 313), Pages.Left, Pages.Right, Pages.OnLine, new Vector2(360, 311)));
        game.AssertNoException();
    }

    [Fact] public void PinchZoomStaysBetweenOneAndSix() => Fresh.Run(ZoomLimitsBody);
    static void ZoomLimitsBody()
    {
        // Fingers 40 px apart move to 520 apart, a 13-fold spread that is clamped to scale 6.
        Game game = OpenPage().Do("pinch 340 796 380 796 100 796 620 796");
        Transform zoom = ZoomContainer.Instance.transform;
        Assert.Equal(6f, zoom.localScale.x);
        // Off-centre fingers pinching in: back to scale 1, the page where it started.
        game.Do("pinch 100 500 620 500 200 500 220 500");
        game.AssertNoException();
        Assert.Equal(1f, zoom.localScale.x);
        Assert.Equal(360f, zoom.localPosition.x, 3);
        Assert.Equal(484f, zoom.localPosition.y, 3);
        // Pinching adds no fill object.
        Assert.Equal(0, game.Host.Scene.Fills.childCount);
    }

    [Fact] public void DragPansTheZoomedPageInsideTheScreenAndAFillLandsUnderTheFinger() => Fresh.Run(PanBody);
    static void PanBody()
    {
        // Twice the size around the canvas centre (360, 796), then 100 right and 50 down.
        Game game = OpenPage().Do("pinch 300 796 420 796 240 796 480 796", "drag 360 700 460 650");
        Transform zoom = ZoomContainer.Instance.transform;
        Assert.Equal(2f, zoom.localScale.x);
        Assert.Equal(460f, zoom.localPosition.x, 3);
        Assert.Equal(434f, zoom.localPosition.y, 3);
        Assert.Equal(0, game.Host.Scene.Fills.childCount);

        // Screen point p shows page point (360, 796) + (p - (460, 746)) / 2: (240, 754) shows
        // Pages.Left, (680, 754) Pages.Right and (472, 754) Pages.OnLine.
        game.Do(PickColor + 2, "tap 240 754");
        Assert.Equal(new[] { Red, White, Black }, Shot(game, new Vector2(240, 754), new Vector2(680, 754), new Vector2(472, 754)));
        // Pinching back to scale 1 keeps the fill, so it now shows at the page's own screen
        // points.
        game.Do("pinch 240 796 480 796 300 796 420 796");
        Assert.Equal(new[] { Red, White }, Shot(game, Pages.Left, Pages.Right));

        // Dragged far to the right, the page's left edge stops at the screen's left edge.
        game.Do("pinch 300 796 420 796 240 796 480 796", "drag 300 700 700 700");
        game.AssertNoException();
        Assert.Equal(720f, zoom.localPosition.x, 3);
    }
}
