/*
 * Drives the app through scripted commands and checks what a save writes and what the gallery
 * lists, reopens and deletes. Each save is expected to produce five files named from the page and
 * a timestamp, plus a colour history in player prefs. The lined test page is coloured red on its
 * left half and blue on its right, so saved images can be checked by pixel. Screen rows map to
 * image rows minus 312, the canvas's lowest y on the default screen. Tests that need a second
 * start pass one data folder, sometimes joined with a resources path, to several Fresh.Run bodies
 * in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Saving on the way back and on pause, the gallery, reopening and deleting.</summary>
public class SaveGalleryTests
{
    const string Page0 = "press UI/PagesScreen/ClearColoringPagesContainer/CleanColoringpagePanel/ClearColoringpageLayoutGroup/0";
    const string Palette = "press UI/CanvasGUI/Bottom/SelectBars/colorbar/Palette/";
    const string Home = "press UI/CanvasGUI/FunctionBarColoringTools/Home";
    const string Gallery = "UI/PagesScreen/PanelSavedDrawings/SavedDrawingsScrollBox/SavedDrawingsLayoutGroup";
    const string Stamp = "press UI/CanvasGUI/Bottom/SelectBars/stampbar/StampsPanel/1";
    /// <summary>
    /// The pattern matches six two-digit fields joined by underscores, the yy_MM_dd_HH_mm_ss form
    /// that BlockSaves produces.
    /// </summary>
    const string Time = "(?:\\d\\d_){5}\\d\\d";
    /// <summary>
    /// These are the suffixes a save writes after the drawing's name. The first holds the stamps
    /// and the second the texts, both as XML.
    /// </summary>
    static readonly string[] Files = { ".xml", "_text.xml", "_clean.png", "_share.png", "_total.png" };

    /// <summary>Opens the page with lines, fills its left half red and its right half blue.</summary>
    static readonly string[] ColoredPage =
    {
        "frames 3", "press UI/IndexScreen/Pages", Page0, "frames 3", "press Popups/ZoomExplain/OK",
        Palette + "2", "tap 250 800", Palette + "6", "tap 470 800",
    };

    /// <summary>A text made at (x, y), given the styles by the buttons of its toolset (item: its index among the stamps and texts).</summary>
    static string[] Text(string text, int x, int y, int item = 0, params string[] styles) =>
        new[] { "press UI/CanvasGUI/Bottom/Tools/Text", $"tap {x} {y}", "type " + text, "done", "frames 2" }
        .Concat(styles.Select(b => "press Canvas/ZoomContainer/StampsAndTexts/" + item + "/Toolset/ButtonBar/Buttons/" + b))
        .Concat(new[] { "tap 100 400", "frames 2" }).ToArray();

    /// <summary>
    /// GetPixels32 lists rows from the bottom, so the index is y * width + x, and a screen y maps
    /// to y - 312.
    /// </summary>
    static Color32 Pixel(string file, int x, int y, out Texture2D texture)
    {
        texture = Game.Image(file);
        return texture.GetPixels32()[y * texture.width + x];
    }

    /// <summary>
    /// The colour tests use thresholds, not exact values: a channel above 200 counts as on and one
    /// below 60 as off. Blue ignores green.
    /// </summary>
    static bool Red(Color32 c) => c.r > 200 && c.g < 60 && c.b < 60;
    static bool Blue(Color32 c) => c.b > 200 && c.r < 60;
    static bool Yellow(Color32 c) => c.r > 200 && c.g > 200 && c.b < 60;

    static GameObject GalleryButton => Host.Find("UI/IndexScreen/Gallery");

    // The back key saves the five files and the colour history, and ends on the index.
    [Fact] public void BackKeySavesDrawing() => Fresh.Run(BackKeySavesDrawingBody);
    static void BackKeySavesDrawingBody()
    {
        Game game = Game.Start(null, "--resources", Pages.WithLines()).Do(ColoredPage);
        // Before any save the gallery button is disabled.
        Assert.False(GalleryButton.GetComponent<Button>().enabled);
        // A stamp and the text Hello are added, then back saves and leaves.
        game.Do("press UI/CanvasGUI/Bottom/Tools/Stamp", Stamp).Do(Text("Hello", 400, 1000)).Do("back", Game.AdClosed);
        game.AssertNoException();

        Coloring coloring = Singleton<Coloring>.Instance;
        // After the save the name is the page name plus a timestamp, and the type becomes a loaded
        // page.
        Assert.Matches("^" + Pages.Name + Time + "$", coloring.Name);
        Assert.Equal(ColoringPageTypes.LoadedColoringPage, coloring.CurrentType);
        Assert.Equal("index", WindowManager.instance.ActivePage);
        Assert.True(game.Host.Scene.Index.activeInHierarchy);
        Assert.False(Host.Find("Popups/WaitPanel").activeSelf);
        Assert.True(GalleryButton.GetComponent<Button>().enabled);
        Assert.Equal("btn-gallery", GalleryButton.GetComponent<Image>().sprite.name);

        string name = Path.Combine(game.Data, coloring.Name);
        Assert.All(Files, f => Assert.True(File.Exists(name + f), f));
        Assert.Contains("<spriteName>", File.ReadAllText(name + ".xml"));
        Assert.Contains("<text>Hello</text>", File.ReadAllText(name + "_text.xml"));
        // Screen point (250, 800) maps to row 800 - 312 = 488 of the 720x968 clean image, inside
        // the red half.
        Assert.True(Red(Pixel(name + "_clean.png", 250, 800 - 312, out Texture2D clean)));
        Assert.Equal((720, 968), (clean.width, clean.height));
        Pixel(name + "_share.png", 0, 0, out Texture2D share);
        Assert.Equal((720, 968), (share.width, share.height));
        // The total image is a third of the size, 240x322. The blue point (470, 800) maps to (156,
        // 162).
        Assert.True(Blue(Pixel(name + "_total.png", 470 / 3, (800 - 312) / 3, out Texture2D total)));
        Assert.Equal((240, 322), (total.width, total.height));
        // The history lists the latest colour first, blue then red. Slashes separate channels and
        // semicolons separate colours.
        Assert.Equal("0.1/0.4/0.9/1;0.9/0.1/0.1/1", PlayerPrefs.GetString("colorHistory_" + coloring.Name));
    }

    // Pause saves a blank page that is not clear, under clear/.
    [Fact] public void PauseSavesCanvasThatIsNotClear() => Fresh.Run(PauseBody);
    static void PauseBody()
    {
        Game game = Game.Start().Do("frames 3", "press UI/IndexScreen/Blank", "frames 2", "pause", "resume");
        // Pausing an untouched blank page writes nothing and keeps it a clean clear page.
        Assert.Empty(Directory.GetFiles(Path.Combine(game.Data, "clear")));
        Assert.Equal(ColoringPageTypes.CleanClearPage, Singleton<Coloring>.Instance.CurrentType);

        // After a drag, the next pause saves all five files under clear/. The page stays on the
        // canvas and nothing is left to save.
        game.Do("drag 200 600 500 900", "pause", "resume", "frames 2");
        game.AssertNoException();
        Coloring coloring = Singleton<Coloring>.Instance;
        Assert.Matches("^clear/coloring_" + Time + "$", coloring.Name);
        Assert.Equal(ColoringPageTypes.LoadedClearPage, coloring.CurrentType);
        Assert.False(Singleton<DrawerMain>.Instance.BoolSaveNecessary);
        Assert.All(Files, f => Assert.True(File.Exists(Path.Combine(game.Data, coloring.Name + f)), f));
        Assert.Equal("canvas", WindowManager.instance.ActivePage);
    }

    // The mystery page saves under mystery/; a second start lists it and keeps the gallery on.
    [Fact] public void MysteryPageSavesUnderMystery()
    {
        // Both bodies share this folder, so the second start sees the first one's save.
        string data = Game.NewFolder();
        Fresh.Run(MysterySave, data);
        Fresh.Run(MysteryReopen, data);
    }

    static void MysterySave(string data)
    {
        Game game = Game.Start(data).Do("frames 3", "press UI/IndexScreen/Mystery", "frames 3", "tap 250 800", Home, Game.AdClosed);
        game.AssertNoException();
        // The name is mystery/, a page name, an underscore, a number and the timestamp.
        Assert.Matches("^mystery/[A-Za-z_-]+_\\d+_" + Time + "$", Singleton<Coloring>.Instance.Name);
        Assert.Equal(ColoringPageTypes.LoadedMysteryPage, Singleton<Coloring>.Instance.CurrentType);
        Assert.Equal("index", WindowManager.instance.ActivePage);
        // Exactly one set of five files sits in mystery/.
        Assert.Equal(5, Directory.GetFiles(Path.Combine(data, "mystery")).Length);
    }

    static void MysteryReopen(string data)
    {
        Game game = Game.Start(data).Do("frames 2");
        // A saved drawing enables the gallery button on a new start.
        Assert.True(GalleryButton.GetComponent<Button>().enabled);
        game.Do("press UI/IndexScreen/Gallery", "frames 2");
        Assert.True(Host.Find(Gallery + "/0").GetComponent<ColoringPageThumbnail>().IsMysteryColoringPage);
        game.Do("press " + Gallery + "/0", "frames 4");
        game.AssertNoException();
        Assert.Equal("canvas", WindowManager.instance.ActivePage);
        Assert.StartsWith("mystery/", Singleton<Coloring>.Instance.Name);
    }

    // The gallery of a second start, reopening in saved order, saving again.
    [Fact] public void GalleryListsAndReopens()
    {
        // Two paths travel in one string joined by |, because each body takes one argument.
        string data = Game.NewFolder(), resources = Pages.WithLines();
        Fresh.Run(TwoDrawings, data + "|" + resources);
        Fresh.Run(Reopen, data + "|" + resources);
    }

    static void TwoDrawings(string folders)
    {
        string[] f = folders.Split('|');
        // The stamp is item 1, so the second text is item 2. One is bold and italic, and Two is
        // italic and underlined.
        Game game = Game.Start(f[0], "--resources", f[1]).Do(ColoredPage)
            .Do(Text("One", 400, 1000, 0, "Bold", "Italic")).Do("press UI/CanvasGUI/Bottom/Tools/Stamp", Stamp).Do(Text("Two", 300, 600, 2, "Italic", "Underline"))
            .Do("back", Game.AdClosed, "press UI/IndexScreen/Blank", "frames 2", "drag 200 600 500 900", Home, "frames 3");
        game.AssertNoException();
        // The last drawing's share picture is removed, so its gallery entry must hide the share
        // mark.
        File.Delete(Path.Combine(f[0], Singleton<Coloring>.Instance.Name + "_share.png"));
    }

    static void Reopen(string folders)
    {
        string[] f = folders.Split('|');
        Game game = Game.Start(f[0], "--resources", f[1]).Do("frames 2", "press UI/IndexScreen/Gallery", "frames 2");
        Transform list = Host.Find(Gallery).transform;
        // Only active children count, because deletion leaves entries hidden in the list.
        var thumbs = Enumerable.Range(0, list.childCount).Select(i => list.GetChild(i)).Where(t => t.gameObject.activeSelf).ToList();
        Assert.Equal(2, thumbs.Count);
        // The blank drawing, saved last, comes first and has no share mark. The coloured page
        // follows.
        Assert.StartsWith("clear/coloring_", thumbs[0].GetComponent<ColoringPageThumbnail>().ColoringPageName);
        Assert.False(thumbs[0].Find("share").gameObject.activeSelf);
        string name = thumbs[1].GetComponent<ColoringPageThumbnail>().ColoringPageName;
        Assert.StartsWith(Pages.Name, name);
        Assert.True(thumbs[1].Find("share").gameObject.activeSelf);

        // The press uses the entry's sibling index, since hidden children may come before it.
        game.Do("press " + Gallery + "/" + thumbs[1].GetSiblingIndex(), "frames 4");
        Coloring coloring = Singleton<Coloring>.Instance;
        Assert.Equal(ColoringPageTypes.LoadedColoringPage, coloring.CurrentType);
        Assert.Equal(name, coloring.Name);
        Transform objects = game.Host.Scene.StampsAndTexts;
        // Stamps and texts reload in the saved order, with their font styles.
        Assert.Equal(3, objects.childCount);
        Assert.Equal("One", objects.GetChild(0).GetComponent<TextObject>()?.Text);
        Assert.NotNull(objects.GetChild(1).GetComponent<StampObject>());
        Assert.Equal("Two", objects.GetChild(2).GetComponent<TextObject>()?.Text);
        Assert.Equal(FontStyles.Bold | FontStyles.Italic, objects.GetChild(0).GetComponent<TextObject>().TextField.fontStyle);
        Assert.Equal(FontStyles.Italic | FontStyles.Underline, objects.GetChild(2).GetComponent<TextObject>().TextField.fontStyle);
        Texture2D loaded = Host.Find("Canvas/ZoomContainer/LoadedDrawing").GetComponent<SpriteRenderer>().sprite.texture;
        // Row 488, column 250 of the 720-wide loaded drawing is red.
        Assert.True(Red(loaded.GetPixels32()[(800 - 312) * 720 + 250]));
        // The current colour is the latest one in the history, blue.
        Assert.Equal(new Color(0.1f, 0.4f, 0.9f), Singleton<DrawerMain>.Instance.CurColor);
        Assert.Equal(2, Host.Find("UI/CanvasGUI/Bottom/SelectBars/colorbar/History").transform.childCount);

        // Yellow from palette 4 goes on the left half, then back saves under the same name, so
        // only one total image exists.
        game.Do(Palette + "4", "tap 250 800", "back", "frames 3");
        game.AssertNoException();
        Assert.Equal(name, coloring.Name);
        Assert.Single(Directory.GetFiles(f[0], "*_total.png"));
        // (250, 800) maps to (83, 162) in the third-size total image.
        Assert.True(Yellow(Pixel(Path.Combine(f[0], name + "_total.png"), 250 / 3, (800 - 312) / 3, out _)));
        Texture2D thumb = thumbs[1].GetChild(0).GetComponent<Image>().sprite.texture;
        // The gallery thumbnail shows yellow too, without a new start.
        Assert.True(Yellow(thumb.GetPixels32()[(800 - 312) / 3 * thumb.width + 250 / 3]));
        // Yellow now leads the history.
        Assert.StartsWith("1/0.9/0.1/1;", PlayerPrefs.GetString("colorHistory_" + name));
    }

    // Stamps saved in the old binary form (NAME.csl) load.
    [Fact] public void OldBinaryStampsLoad() => Fresh.Run(OldBinaryBody);
    static void OldBinaryBody()
    {
        // The name is the page name plus a fixed stamp in the Time form.
        string data = Game.NewFolder(), name = Pages.Name + "19_05_01_10_00_00";
        // Clean and total images of the saved sizes are written next to the stamps file.
        var white = new Texture2D(720, 968);
        File.WriteAllBytes(Path.Combine(data, name + "_clean.png"), white.EncodeToPNG());
        File.WriteAllBytes(Path.Combine(data, name + "_total.png"), new Texture2D(240, 322).EncodeToPNG());
        var stamps = new List<StampSaveObject>
        {
            new StampSaveObject { posX = 200, posY = 700, width = 100, height = 100, spriteName = "common_sheet_0" },
            new StampSaveObject { posX = 500, posY = 900, width = 120, height = 120, spriteName = "common_sheet_1" },
        };
        using (FileStream stream = File.Create(Path.Combine(data, name + ".csl"))) new BinaryFormatter().Serialize(stream, stamps);
        // The app's scripts are compiled by Unity into Assembly-CSharp, whose name the file keeps.
        Assert.Contains("Assembly-CSharp", File.ReadAllText(Path.Combine(data, name + ".csl")));

        // Reopening the only gallery entry loads the two stamps in order.
        Game game = Game.Start(data).Do("frames 2", "press UI/IndexScreen/Gallery", "frames 2", "press " + Gallery + "/0", "frames 4");
        game.AssertNoException();
        Transform objects = Singleton<StampManager>.Instance.StampContainerParent;
        Assert.Equal(new[] { "common_sheet_0", "common_sheet_1" },
            Enumerable.Range(0, objects.childCount).Select(i => objects.GetChild(i).GetComponent<StampObject>().SpriteName));
        Assert.Equal((200f, 700f), (objects.GetChild(0).position.x, objects.GetChild(0).position.y));
    }

    // Deleting from the gallery; the gallery button greys when no PNG is left.
    [Fact] public void DeleteFromGallery() => Fresh.Run(DeleteBody);
    static void DeleteBody()
    {
        // A blank drawing saved by Home and then a mystery page give two entries.
        Game game = Game.Start().Do("frames 3", "press UI/IndexScreen/Blank", "frames 2", "drag 200 600 500 900", Home, Game.AdClosed,
            "press UI/IndexScreen/Mystery", "frames 3", "tap 250 800", Home, Game.AdClosed, "press UI/IndexScreen/Gallery", "frames 2");
        Transform list = Host.Find(Gallery).transform;
        Assert.Equal(2, list.childCount);
        var names = Enumerable.Range(0, 2).Select(i => list.GetChild(i).GetComponent<ColoringPageThumbnail>().ColoringPageName).ToList();
        // The mystery drawing, saved last, comes first.
        Assert.StartsWith("mystery/", names[0]);

        // Delete on entry 1 asks for confirmation first.
        game.Do("press " + Gallery + "/1/delete");
        Assert.Equal(PopupType.DeleteDrawingFromGallery, PopupScreen.CurrentlyOpenPopup);
        game.Do("press Popups/DeleteDrawingFromGallery/Yes");
        // Yes removes all five of its files and hides the entry.
        Assert.All(Files, f => Assert.False(File.Exists(Path.Combine(game.Data, names[1] + f)), f));
        Assert.False(list.GetChild(1).gameObject.activeSelf);
        Assert.Equal(PopupType.none, PopupScreen.CurrentlyOpenPopup);
        // One drawing remains, so the button stays enabled.
        Assert.True(GalleryButton.GetComponent<Button>().enabled);

        game.Do("press " + Gallery + "/0/delete", "press Popups/DeleteDrawingFromGallery/Yes");
        game.AssertNoException();
        Assert.Empty(Directory.GetFiles(Path.Combine(game.Data, "mystery")));
        Assert.False(list.GetChild(0).gameObject.activeSelf);
        Assert.False(GalleryButton.GetComponent<Button>().enabled);
        Assert.Equal("btn-gallery-grey", GalleryButton.GetComponent<Image>().sprite.name);
    }

    /// <summary>
    /// Saves of the page in the next half minute fail: a folder stands where the share picture of
    /// each timestamped name would go.
    /// </summary>
    static string[] BlockSaves(Game game) => Enumerable.Range(0, 30)
        .Select(i => Path.Combine(game.Data, Pages.Name + DateTime.Now.AddSeconds(i).ToString("yy_MM_dd_HH_mm_ss") + "_share.png"))
        .Select(d => Directory.CreateDirectory(d).FullName).ToArray();

    // A save that cannot be written is cleaned up and reported; no promo replaces the notice, whose
    // OK ends the way back; the page keeps its name, so the next save writes one set of files.
    [Fact] public void FailedSaveIsCleanedUpAndTheNextSaveSucceeds() => Fresh.Run(FailedSaveBody);
    static void FailedSaveBody()
    {
        // These steps go from the index to the open page.
        string[] open = { "press UI/IndexScreen/Pages", Page0, "frames 3", "press Popups/ZoomExplain/OK" };
        // Two visits with nothing drawn come first, then a third with red on the left half.
        Game game = Game.Start(null, "--resources", Pages.WithLines()).Do("frames 3").Do(open).Do("back", Game.AdClosed).Do(open).Do("back", Game.AdClosed)
            .Do(open).Do(Palette + "2", "tap 250 800");
        // A folder blocks each second of the next thirty, so the timestamped save fails whenever
        // it runs.
        string[] blocked = BlockSaves(game);
        // the third way back, when a promo would show
        game.Do("back", "frames 3");
        Assert.Equal(PopupType.Notification, PopupScreen.CurrentlyOpenPopup);
        Assert.Equal("Saving has failed. Is your storage full?", Host.Find("Popups/Notification/Message").GetComponent<Text>().text);
        // No file of the page remains after the failed save.
        Assert.Empty(Directory.GetFiles(game.Data, Pages.Name + "*.*"));
        Assert.True(Singleton<DrawerMain>.Instance.BoolSaveNecessary);
        // The name stays the plain page name, so the next save takes a new timestamp.
        Assert.Equal(Pages.Name, Singleton<Coloring>.Instance.Name);

        game.Do("press Popups/Notification/OK");
        Assert.Equal("index", WindowManager.instance.ActivePage);
        Assert.Equal(PopupType.none, PopupScreen.CurrentlyOpenPopup);
        foreach (string dir in blocked) Directory.Delete(dir);
        // With the folders removed, a pause saves successfully.
        game.Do("pause", "resume", "press UI/IndexScreen/Gallery", "frames 2");
        string name = Singleton<Coloring>.Instance.Name;
        Assert.Matches("^" + Pages.Name + Time + "$", name);
        // Exactly five files exist for the page, so the failed attempt left nothing behind.
        Assert.Equal(Files.Length, Directory.GetFiles(game.Data, Pages.Name + "*.*").Length);
        Assert.All(Files, f => Assert.True(File.Exists(Path.Combine(game.Data, name + f)), f));

        game.Do("press " + Gallery + "/0", "frames 4");
        game.AssertNoException();
        Assert.Equal((name, ColoringPageTypes.LoadedColoringPage), (Singleton<Coloring>.Instance.Name, Singleton<Coloring>.Instance.CurrentType));
        // The reopened page is the 96-pixel-wide test page.
        Assert.Equal(96, game.Host.Scene.Page.sprite.texture.width);
    }
}
