/*
 * Drives the mandala creator through host commands and checks the results: line children under the
 * canvas, pixels of camera shots, popups, the active page and the files written to the data
 * folder. Each test body runs through Fresh.Run, so its game starts with new static state.
 * ColorItBody and ReopenBody share one data folder and must run in that order. The second start
 * can then only see the design and coloured page through what the first one saved, as after a
 * restart of the app.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The mandala creator on the default 720x1280 screen: the rotation centre is the canvas middle
/// (360, 796); a stroke is copied 8 times around it, 16 times with the mirror pencil.
/// </summary>
public class MandalaCreatorTests
{
    const string Creator = "press UI/IndexScreen/Creator", ZoomOk = "press Popups/ZoomExplain/OK";
    const string Home = "press UI/CanvasGUI/FunctionBarCreatorTools/Home";
    const string PageList = "UI/PagesScreen/ClearColoringPagesContainer/CleanColoringpagePanel/ClearColoringpageLayoutGroup/0";
    /// <summary>
    /// Exact 32-bit colours, compared pixel for pixel with shots and saved images; Red is palette
    /// entry 2, the entry these tests fill with.
    /// </summary>
    static readonly Color32 White = new Color32(255, 255, 255, 255), Black = new Color32(0, 0, 0, 255);
    static readonly Color32 Grey = new Color32(204, 204, 204, 255), Red = new Color32(230, 26, 26, 255);

    /// <summary>The main camera's render, bottom row first.</summary>
    static Color32[] Shot(Game game) => game.Shot().GetPixels32();

    /// <summary>
    /// Reads a shot row-major, bottom row first, so it holds only while the shot has the screen's
    /// width: (360, 796) on 720 pixels is index 796 * 720 + 360 = 573480.
    /// </summary>
    static Color32 At(Color32[] shot, int x, int y) => shot[y * Screen.width + x];

    /// <summary>
    /// Turns v about the origin by segment eighths of a full turn, anticlockwise with y up: segment
    /// 2 maps (40, 104) to (-104, 40).
    /// </summary>
    static Vector3 Turn(Vector3 v, int segment)
    {
        float a = Mathf.PI / 4 * segment;
        return new Vector3(v.x * Mathf.Cos(a) - v.y * Mathf.Sin(a), v.x * Mathf.Sin(a) + v.y * Mathf.Cos(a), 0);
    }

    /// <summary>
    /// Ordinal order puts '.' before '_', so "mandala_N.png" comes before "mandala_N_thumb.png";
    /// SaveBody depends on this for files[0] and files[1].
    /// </summary>
    static string[] Files(Game game, string folder) =>
        Directory.GetFiles(Path.Combine(game.Data, folder)).Select(Path.GetFileName).OrderBy(f => f, System.StringComparer.Ordinal).ToArray();

    [Fact] public void OpeningTheCreatorShowsItsHelperLinesOnAClearCanvasAndNoColourBar() => Fresh.Run(OpeningBody);
    static void OpeningBody()
    {
        // A stroke is drawn on a blank page first, and the checks below show that the creator
        // still opens with no lines.
        Game game = Game.Start().Do("frames 3", "press UI/IndexScreen/Blank", "drag 200 600 300 700",
            "press UI/CanvasGUI/FunctionBarColoringTools/Home", Game.AdClosed, Creator, "frames 2");
        game.AssertNoException();
        Assert.Equal("mandalacreator", WindowManager.instance.ActivePage);
        // The pencil draws in black: no colour bar.
        Assert.False(Host.Find("UI/CanvasGUI/Bottom/SelectBars/colorbar").activeInHierarchy);
        Assert.Equal(0, game.Host.Scene.Lines.childCount);
        Assert.Equal(8, Host.Find("Canvas/ZoomContainer/RotationCenter/HelperLines").transform.childCount);
        Color32[] shot = Shot(game);
        Assert.Equal(White, At(shot, 250, 650));
        // These two points lie on helper lines, straight above the centre and straight to its
        // left; the two white points lie between helper lines.
        Assert.Equal(Grey, At(shot, 360, 1100));
        Assert.Equal(Grey, At(shot, 100, 796));
        Assert.Equal(White, At(shot, 300, 1000));
    }

    [Fact] public void AStrokeIsDrawnInRotatedAndMirroredCopiesThatUndoRemoves() => Fresh.Run(DrawingBody);
    static void DrawingBody()
    {
        Game game = Game.Start().Do("frames 3", Creator, "frames 2", ZoomOk, "drag 400 900 500 1000");
        Transform lines = game.Host.Scene.Lines;
        Vector3 center = Singleton<RotationCenter>.Instance.transform.position;
        Assert.Equal(new Vector3(360, 796, 0), center);
        // With the default pencil one stroke gives 16 lines: Line1_0 to Line1_7 are the turned
        // copies and Line1_8 to Line1_15 the mirrored ones, as the loop below pairs them.
        Assert.Equal(16, lines.childCount);
        // The first point relative to the centre is (400, 900) - (360, 796) = (40, 104); the
        // mirror flips x, giving (-40, 104).
        Vector3 start = new Vector3(400, 900, 0) - center, mirrored = new Vector3(-start.x, start.y, 0);
        for (int i = 0; i < 8; i++)
        {
            foreach ((int index, Vector3 expected) in new[] { (i, center + Turn(start, i)), (8 + i, center + Turn(mirrored, i)) })
            {
                Transform line = lines.Find("Line1_" + index);
                Assert.Equal(LayerMask.NameToLayer("CreatedColoringPage"), line.gameObject.layer);
                // The line's first point is taken through the Lines transform into world space and
                // must be within 0.01 of the expected point.
                Vector3 first = lines.TransformPoint(line.GetComponent<LineRenderer>().GetPosition(0));
                Assert.True((first - expected).magnitude < 0.01f, index + ": " + first + " is not " + expected);
            }
        }
        // The stroke's middle (450, 950) turned by 90 degrees, and mirrored.
        Color32[] shot = Shot(game);
        // The middle (450, 950) is (90, 154) from the centre; turned by segment 2 it becomes
        // (-154, 90), which is screen (206, 886). Mirrored and unturned it is (270, 950).
        Assert.Equal(Black, At(shot, 206, 886));
        Assert.Equal(Black, At(shot, 270, 950));

        // The Pencil button changes the pencil, and the next stroke gives 8 copies, named Line2_0
        // to Line2_7.
        game.Do("press UI/CanvasGUI/Bottom/CreatorTools/Pencil", "drag 400 700 360 600");
        Assert.Equal(24, lines.childCount);
        Assert.NotNull(lines.Find("Line2_7"));
        Assert.Null(lines.Find("Line2_8"));

        // One undo removes every copy of the last stroke at once, and the next undo removes the
        // first stroke's 16.
        game.Do("press UI/CanvasGUI/FunctionBarCreatorTools/Undo");
        Assert.Equal(16, lines.childCount);
        Assert.All(lines.Cast<Transform>(), l => Assert.StartsWith("Line1_", l.name));
        game.Do("press UI/CanvasGUI/FunctionBarCreatorTools/Undo");
        game.AssertNoException();
        Assert.Equal(0, lines.childCount);
        Assert.False(Singleton<MandalaCreator>.Instance.IsMandalaAvailableForColoring);
        shot = Shot(game);
        Assert.Equal(White, At(shot, 206, 886));
        Assert.Equal(White, At(shot, 270, 950));
    }

    [Fact] public void LeavingWithADesignAsksAndYesSavesItFirstInTheIndex() => Fresh.Run(SaveBody);
    static void SaveBody()
    {
        // Home with strokes on the canvas opens a popup and stays on the creator page.
        Game game = Game.Start().AnalyticsReady().Do("frames 3", Creator, "frames 2", ZoomOk, "drag 400 900 500 1000", Home);
        Assert.Equal(PopupType.SaveMandalaGoingHome, PopupScreen.CurrentlyOpenPopup);
        Assert.Equal("mandalacreator", WindowManager.instance.ActivePage);

        game.Do("press Popups/SaveMandalaGoingHome/FreeContent/Yes", "frames 2");
        game.AssertNoException();
        Assert.Contains("analytics: Create_Mandala Action=Mandala was saved", game.Output);
        Assert.Equal("index", WindowManager.instance.ActivePage);
        Assert.Equal(PopupType.none, PopupScreen.CurrentlyOpenPopup);
        Assert.Equal(0, game.Host.Scene.Lines.childCount);
        string[] files = Files(game, "createdMandala");
        Assert.Equal(2, files.Length);
        // The first file is the design, named mandala_ and digits; the second is its thumbnail
        // with the same stem.
        Assert.Matches(@"^mandala_\d+\.png$", files[0]);
        string name = Path.GetFileNameWithoutExtension(files[0]);
        Assert.Equal(name + "_thumb.png", files[1]);
        var first = Host.Find(PageList).GetComponent<ColoringPageThumbnail>();
        Assert.Equal("createdMandala/" + name, first.ColoringPageName);
        Assert.True(first.IsCreatedMandala);

        // The design holds the strokes (canvas y = screen y - 312), not the helper lines.
        Texture2D design = Game.Image(Path.Combine(game.Data, "createdMandala", files[0]));
        // Row 950 - 312 = 638 of the 720-wide design, column 270, is where the mirrored stroke
        // crosses.
        Assert.Equal(Black, design.GetPixels32()[(950 - 312) * 720 + 270]);
        // Where the screen shows a grey helper line, the design is transparent.
        Assert.Equal(0, design.GetPixels32()[(1100 - 312) * 720 + 360].a);
    }

    [Fact] public void NoDiscardsTheDesignAndAnEmptyCreatorLeavesAtOnce() => Fresh.Run(DiscardBody);
    static void DiscardBody()
    {
        // With no strokes, Home leaves at once and opens no popup.
        Game game = Game.Start().AnalyticsReady().Do("frames 3", Creator, "frames 2", ZoomOk, Home);
        Assert.Equal("index", WindowManager.instance.ActivePage);
        Assert.Equal(PopupType.none, PopupScreen.CurrentlyOpenPopup);

        // The back command is checked here to ask the same question as Home.
        game.Do(Creator, "frames 2", "drag 400 900 500 1000", "back");
        Assert.Equal(PopupType.SaveMandalaGoingHome, PopupScreen.CurrentlyOpenPopup);
        game.Do("press Popups/SaveMandalaGoingHome/FreeContent/No", "frames 2");
        game.AssertNoException();
        Assert.Equal("index", WindowManager.instance.ActivePage);
        Assert.Equal(PopupType.none, PopupScreen.CurrentlyOpenPopup);
        Assert.Empty(Files(game, "createdMandala"));
        Assert.Equal(0, game.Host.Scene.Lines.childCount);
        Assert.Contains("analytics: Create_Mandala Action=Mandala was discarded", game.Output);
    }

    /// <summary>
    /// A design becomes a page whose fills stay inside its lines: an octagon of mirrored strokes
    /// (inner edge x 170 at y 796), filled red inside.
    /// </summary>
    static void ColorItBody(string data)
    {
        // A horizontal stroke 200 px above the centre; its 16 copies close around the middle, so
        // the tap at the centre fills only the inside.
        Game game = Game.Start(data).Do("frames 3", Creator, "frames 2", ZoomOk, "drag 250 996 470 996",
            "press UI/CanvasGUI/FunctionBarCreatorTools/ColorIt");
        Assert.Equal(PopupType.MakeColoringpageOfMandala, PopupScreen.CurrentlyOpenPopup);

        game.Do("press Popups/MakeColoringpageOfMandala/FreeContent/Make", "frames 5",
            "press UI/CanvasGUI/Bottom/SelectBars/colorbar/Palette/2", "tap 360 796", "frames 2");
        Assert.Equal("canvas", WindowManager.instance.ActivePage);
        Assert.Equal(ColoringPageTypes.CleanCreatedMandala, Singleton<Coloring>.Instance.CurrentType);
        Color32[] shot = Shot(game);
        Assert.Equal(Red, At(shot, 360, 796));
        // Across the inner edge at x 170: red just inside, the black line just outside it, white
        // beyond.
        Assert.Equal(Red, At(shot, 172, 796));
        Assert.Equal(Black, At(shot, 168, 796));
        Assert.Equal(White, At(shot, 140, 796));
        Assert.Equal(White, At(shot, 360, 1150));

        // Going home with the coloured page writes a file ending in _total.png under
        // coloredMandala, and its key appears in the saved drawings list.
        game.Do("press UI/CanvasGUI/FunctionBarColoringTools/Home", Game.AdClosed);
        game.AssertNoException();
        Assert.Equal("index", WindowManager.instance.ActivePage);
        string design = Path.GetFileNameWithoutExtension(Files(game, "createdMandala")[0]);
        string[] colored = Files(game, "coloredMandala");
        Assert.Contains(colored, f => f.StartsWith(design + "_") && f.EndsWith("_total.png"));
        Assert.Contains(Singleton<SaveLoad>.Instance.getSavedDrawingFileNames().Keys, k => k.StartsWith("coloredMandala/" + design + "_"));
    }

    [Fact]
    public void ASavedDesignOpensCleanFromTheIndexColouredFromTheGalleryAndIsDeleted()
    {
        string data = Game.NewFolder();
        // Both bodies get the same folder, so the second starts with the first one's design and
        // coloured page.
        Fresh.Run(ColorItBody, data);
        Fresh.Run(ReopenBody, data);
    }

    static void ReopenBody(string data)
    {
        // The saved design is the first thumbnail in the page list, and its Delete child is
        // active.
        Game game = Game.Start(data).Do("frames 3", "press UI/IndexScreen/Pages", "frames 2");
        var thumb = Host.Find(PageList).GetComponent<ColoringPageThumbnail>();
        string name = thumb.ColoringPageName;
        Assert.StartsWith("createdMandala/mandala_", name);
        Assert.True(thumb.transform.Find("Delete").gameObject.activeSelf);

        game.Do("press " + PageList, "frames 5");
        Assert.Equal(ColoringPageTypes.CleanLoadedMandala, Singleton<Coloring>.Instance.CurrentType);
        Color32[] shot = Shot(game);
        // Opened from the page list it is clean: white inside, its lines black.
        Assert.Equal(White, At(shot, 360, 796));
        Assert.Equal(Black, At(shot, 160, 796));

        // Opening from the gallery brings back the fill saved by ColorItBody.
        game.Do("press UI/CanvasGUI/FunctionBarColoringTools/Home", Game.AdClosed, "press UI/IndexScreen/Gallery", "frames 80",
            "press UI/PagesScreen/PanelSavedDrawings/SavedDrawingsScrollBox/SavedDrawingsLayoutGroup/0", "frames 5");
        Assert.Equal(ColoringPageTypes.ColoredLoadedMandala, Singleton<Coloring>.Instance.CurrentType);
        shot = Shot(game);
        Assert.Equal(Red, At(shot, 360, 796));
        Assert.Equal(Black, At(shot, 160, 796));

        game.Do("press UI/CanvasGUI/FunctionBarColoringTools/Home", Game.AdClosed, "press UI/IndexScreen/Pages", "frames 2",
            "press " + PageList + "/Delete");
        Assert.Equal(PopupType.DeleteCreatedMandala, PopupScreen.CurrentlyOpenPopup);
        // Confirming the delete hides the thumbnail and removes the thumbnail file and its entry
        // from the created page names.
        game.Do("press Popups/DeleteCreatedMandala/Yes");
        game.AssertNoException();
        Assert.False(thumb.gameObject.activeSelf);
        Assert.False(File.Exists(Path.Combine(data, name + "_thumb.png")));
        Assert.DoesNotContain(name + "_thumb.png", Singleton<SaveLoad>.Instance.getCreatedColoringpageFileNames().Keys);
    }
}
