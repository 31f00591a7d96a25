using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>Lines, eraser, stamps and texts on the canvas, and their undo.</summary>
public class CanvasToolsTests
{
    const string Undo = "press UI/CanvasGUI/FunctionBarColoringTools/Undo";
    const string Items = "Canvas/ZoomContainer/StampsAndTexts/";
    const string TextButtons = "/Toolset/ButtonBar/Buttons/";

    /// <summary>A page without lines opened with the given tool, its popup closed.</summary>
    static Game Open(string tool, string resources = null, params string[] args) =>
        Game.Start(null, resources == null ? args : new[] { "--resources", resources }.Concat(args).ToArray()).Do("frames 3",
            "press UI/IndexScreen/Pages", "frames 2",
            "press UI/PagesScreen/ClearColoringPagesContainer/CleanColoringpagePanel/ClearColoringpageLayoutGroup/0", "frames 5",
            "press Popups/ZoomExplain/OK", "frames 2", "press UI/CanvasGUI/Bottom/Tools/" + tool);

    static string At(Vector3 p) => string.Create(CultureInfo.InvariantCulture, $"{p.x} {p.y}");
    static string Drag(Vector3 from, Vector3 to) => "drag " + At(from) + " " + At(to);

    /// <summary>The stamps or the texts, in their order under the one Transform that holds both.</summary>
    static T[] All<T>(Game game) => game.Host.Scene.StampsAndTexts.Cast<Transform>().Select(t => t.GetComponent<T>()).Where(c => c != null).ToArray();
    static StampObject[] Stamps(Game game) => All<StampObject>(game);
    static TextObject[] Texts(Game game) => All<TextObject>(game);

    static Vector3 BarItem(Game game, int i) => game.Host.Scene.StampBarContent.transform.GetChild(i).position;

    static Vector3 Handle(Component item) => item.transform.Find("Toolset/RotateResize").position;

    static void Near(float expected, float actual, float tolerance = 0.5f) =>
        Assert.True(Mathf.Abs(expected - actual) <= tolerance, $"expected {expected}, got {actual}");

    static void At(Vector3 expected, Component item)
    {
        Near(expected.x, item.transform.position.x);
        Near(expected.y, item.transform.position.y);
    }

    static Color32 Pixel(string png, int x, int y)
    {
        Texture2D texture = Game.Image(png);
        return texture.GetPixels32()[y * texture.width + x];
    }

    [Fact] public void LinesAndEraserWithUndo() => Fresh.Run(LinesBody);
    static void LinesBody()
    {
        Game game = Open("Line").AnalyticsReady();
        string drawn = Path.Combine(game.Data, "drawn.png"), undone = Path.Combine(game.Data, "undone.png");
        game.Do("press UI/CanvasGUI/Bottom/SelectBars/colorbar/Palette/2", "press UI/CanvasGUI/Bottom/Tools/Extend",
            "press UI/CanvasGUI/ExtendBarHolder/ExtendBar/Size25", "drag 150 800 550 800",
            "press UI/CanvasGUI/Bottom/Tools/Eraser", "drag 350 600 350 1000", "shot " + drawn, Undo, "shot " + undone);
        game.AssertNoException();

        // Size25: a quarter of the thickest line, 3 % of the screen height.
        LineRenderer stroke = game.Host.Scene.Lines.GetChild(0).GetComponent<LineRenderer>();
        Assert.Equal(new Color(0.9f, 0.1f, 0.1f), stroke.startColor);
        Near(1280 * 0.03f * 0.25f, stroke.startWidth, 0.01f);
        Assert.Equal(11, stroke.positionCount);
        Assert.Equal(new Color32(230, 26, 26, 255), Pixel(drawn, 250, 800));
        Assert.Equal(new Color32(255, 255, 255, 255), Pixel(drawn, 350, 800));
        Assert.Equal(new Color32(255, 255, 255, 255), Pixel(drawn, 250, 830));

        // The eraser's stroke was white and undo removed all of it.
        Assert.Contains("analytics: Remove_Pencil Action=Eraser was chosen", game.Output);
        Assert.Equal(1, game.Host.Scene.Lines.childCount);
        Assert.Equal(new Color32(230, 26, 26, 255), Pixel(undone, 350, 800));
    }

    [Fact] public void StampBarOrderAndSpawnGrid() => Fresh.Run(StampBarBody);
    static void StampBarBody()
    {
        string resources = Pages.WithLines();
        var blank = new Texture2D(4, 4);
        foreach (string file in new[] { "Theme/zzz_extra", "Common/aaa_extra", "Common/General stamps_hearts_1" })
            File.WriteAllBytes(Path.Combine(resources, "Stampsheet", file + ".png"), blank.EncodeToPNG());
        Game game = Open("Stamp", resources);
        Transform bar = game.Host.Scene.StampBarContent.transform;
        // Stamporder's names first, in its order; then the others, Theme's before Common's.
        Assert.Equal(new[] { "General stamps_flowers_1", "General stamps_hearts_1", "common_sheet_0", "common_sheet_1", "zzz_extra", "aaa_extra" },
            bar.Cast<Transform>().Skip(1).Select(t => t.name));

        // Ten taps: a grid of 3 columns of 128 px (a tenth of the height) and 3 rows, then again from its start.
        for (int i = 0; i < 10; i++) game.Do("tap " + At(BarItem(game, 2)));
        game.AssertNoException();
        StampObject[] stamps = Stamps(game);
        for (int i = 0; i < 10; i++) At(new Vector3(232 + 128 * (i % 3), 980 - 128 * (i / 3 % 3)), stamps[i]);
        Assert.Equal("General stamps_hearts_1", stamps[0].SpriteName);
        Assert.Same(stamps[9], StampManager.Instance.StampInEditMode);
        Assert.False(stamps[8].Toolset.activeSelf);
    }

    [Fact] public void StampsMadeMovedLeftDeletedAndUndone() => Fresh.Run(StampsBody);
    static void StampsBody()
    {
        Game game = Open("Stamp");
        game.Do("tap " + At(BarItem(game, 1)), Drag(BarItem(game, 2), new Vector3(300, 700)));
        StampObject a = Stamps(game)[0], b = Stamps(game)[1];
        At(new Vector3(232, 980), a);
        At(new Vector3(300, 700), b);
        Assert.Equal("common_sheet_0", b.SpriteName);
        Assert.Same(b, StampManager.Instance.StampInEditMode);
        Assert.True(b.Toolset.activeSelf && !a.Toolset.activeSelf);

        // Dragged in edit mode it follows the finger, but not past the page's lower border.
        game.Do("drag 300 700 400 800");
        At(new Vector3(400, 800), b);
        game.Do("drag 400 800 400 100");
        float border = ZoomContainer.Instance.transform.position.y - 1280 * 0.33f;
        Near(400, b.transform.position.x);
        Assert.InRange(b.transform.position.y - 64, border, border + 70);

        game.Do("tap 600 400", "frames 30");
        Assert.Null(StampManager.Instance.StampInEditMode);
        Assert.False(b.Toolset.activeSelf);

        game.Do("tap " + At(b.transform.position), "press " + Items + "1/Toolset/Delete");
        Assert.False(b.gameObject.activeSelf);
        game.Do(Undo);
        Assert.True(b.gameObject.activeSelf);
        game.Do(Undo);
        At(new Vector3(300, 700), b);
        game.Do(Undo, "frames 1");
        Assert.Single(Stamps(game));
        game.Do(Undo, "frames 1");
        game.AssertNoException();
        Assert.Empty(Stamps(game));
    }

    [Fact] public void StampRotatedResizedFlippedAndUndone() => Fresh.Run(StampEditBody);
    static void StampEditBody()
    {
        Game game = Open("Stamp");
        game.Do("tap " + At(BarItem(game, 1)), "tap " + At(BarItem(game, 1)), "frames 30", "tap 232 980", "drag 232 980 300 800");
        StampObject a = Stamps(game)[1];
        Assert.Same(a, StampManager.Instance.StampInEditMode);
        Vector3 c = new Vector3(300, 800);
        At(c, a);

        // The handle sits at 45 degrees: pulled straight up it turns the stamp by 45 degrees and
        // scales it by the ratio of the distances.
        game.Do(Drag(Handle(a), c + new Vector3(0, 200)));
        Near(45, a.ContainerRectRotationZ);
        Near(128 * 200 / (94 * Mathf.Sqrt(2)), a.ContainerRectSizeDeltaX);
        // Half the screen height at most, a twentieth at least.
        game.Do(Drag(Handle(a), c + new Vector3(850, 850)));
        Near(0, a.ContainerRectRotationZ);
        Near(640, a.ContainerRectSizeDeltaX);
        game.Do(Drag(Handle(a), c + new Vector3(-48, 0)));
        Near(64, a.ContainerRectSizeDeltaY);
        Near(135, a.ContainerRectRotationZ);

        game.Do("press " + Items + "1/Toolset/FlipX", "press " + Items + "1/Toolset/FlipY");
        Assert.Equal(-1, a.FlipX);
        Assert.Equal(-1, a.FlipY);
        // The green button leaves edit mode; undo brings back place, size, angle, flips and order.
        game.Do("press " + Items + "1/Toolset/OK", "frames 30", Undo, "frames 30");
        game.AssertNoException();
        Assert.Null(StampManager.Instance.StampInEditMode);
        Assert.Same(a, Stamps(game)[0]);
        At(new Vector3(232, 980), a);
        Near(128, a.ContainerRectSizeDeltaX);
        Near(0, a.ContainerRectRotationZ);
        Assert.Equal(1, a.FlipX);
        Assert.Equal(1, a.FlipY);
    }

    [Fact] public void TextMadeTypedAndLeft() => Fresh.Run(TextBody);
    static void TextBody()
    {
        Game game = Open("Text").Do("tap 300 800");
        TextObject text = Texts(game).Single();
        Assert.Same(text, TextManager.Instance.TextInEditMode);
        At(new Vector3(300, 800), text);
        Assert.Contains("keyboard: open \"\"", game.Output);

        game.Do("type Hello", "frames 2");
        Assert.Equal("Hello", text.Text);
        game.Do("done", "press " + Items + "0" + TextButtons + "Keyboard");
        Assert.Contains("keyboard: open \"Hello\"", game.Output);
        TouchScreenKeyboard.Current.text = "   ";
        game.Do("frames 1", "done", "frames 2");
        Assert.Equal("..start typing..", text.Text);

        // A tap beside it leaves edit mode; the next one makes another text.
        game.Do("tap 600 400");
        Assert.Null(TextManager.Instance.TextInEditMode);
        Assert.Single(Texts(game));
        game.Do("tap 500 500");
        game.AssertNoException();
        Assert.Equal(2, Texts(game).Length);
    }

    [Fact] public void NonLatinCharactersSwitchTheFont() => Fresh.Run(NonLatinBody);
    static void NonLatinBody()
    {
        Game game = Open("Text").Do("tap 300 800", "done", "press UI/CanvasGUI/Bottom/SelectBars/fontbar/FontPanel/FontsLatin/1");
        TextObject text = Texts(game).Single();
        Assert.Equal("Pacifico SDF", text.Font);
        void Typed(string value)
        {
            game.Do("press " + Items + "0" + TextButtons + "Keyboard");
            TouchScreenKeyboard.Current.text = value;
            game.Do("frames 3", "done", "frames 3");
        }

        Typed("Привет");
        Assert.True(text.IsNonLatin);
        Assert.Equal("arial+noto SDF", text.Font);
        Assert.True(TextManager.Instance.FontPanelContentNonLatin.gameObject.activeSelf);
        Assert.False(TextManager.Instance.FontPanelContentLatin.gameObject.activeSelf);
        // Back to Latin letters: the Latin font chosen before comes back.
        Typed("Hallo");
        Assert.False(text.IsNonLatin);
        Assert.Equal("Pacifico SDF", text.Font);
        Assert.True(TextManager.Instance.FontPanelContentLatin.gameObject.activeSelf);
        // Digits and signs alone are in the Latin set too.
        Typed("Ёж");
        Assert.True(text.IsNonLatin);
        Typed("12 + 3 = 15!");
        Assert.False(text.IsNonLatin);
        Assert.Equal("Pacifico SDF", text.Font);
        // Latin letters beside others, and letters that only the non-Latin font has, keep it.
        Typed("Hi Ёж");
        Assert.True(text.IsNonLatin);
        Typed("Ёжик");
        Assert.True(text.IsNonLatin);
        game.AssertNoException();
    }

    [Fact] public void TextStylesFontAndColour() => Fresh.Run(StylesBody);
    static void StylesBody()
    {
        Game game = Open("Text").Do("tap 300 800", "type Hi", "done");
        TextObject text = Texts(game).Single();
        string buttons = "press " + Items + "0" + TextButtons;
        string Sprite(string style) => text.transform.Find("Toolset/ButtonBar/Buttons/" + style).GetComponent<UnityEngine.UI.Image>().sprite.name;

        // Each button flips its own bit of the style and shows it on the button.
        game.Do(buttons + "Bold");
        Assert.Equal(FontStyles.Bold, text.TextField.fontStyle);
        Assert.Equal("bold-active", Sprite("Bold"));
        game.Do(buttons + "Italic", buttons + "Underline");
        Assert.Equal(FontStyles.Bold | FontStyles.Italic | FontStyles.Underline, text.TextField.fontStyle);
        game.Do(buttons + "Bold", buttons + "Underline");
        Assert.Equal(FontStyles.Italic, text.TextField.fontStyle);
        Assert.Equal(new[] { "bold-inactive", "italic-active", "underline-inactive" }, new[] { Sprite("Bold"), Sprite("Italic"), Sprite("Underline") });

        game.Do(buttons + "Font", "press UI/CanvasGUI/Bottom/SelectBars/fontbar/FontPanel/FontsLatin/2", "frames 2");
        Assert.Equal("Shadows into Light SDF", text.Font);
        Assert.Equal("Shadows into Light SDF Outline", text.TextField.fontMaterial.name);

        game.Do(buttons + "Color", "press UI/CanvasGUI/Bottom/SelectBars/colorbar/Palette/6");
        Assert.Equal(new Color(0.1f, 0.4f, 0.9f), text.TextColor);
        // Out of edit mode it keeps its colour and its plain material.
        game.Do("press " + Items + "0/Toolset/OK", "press UI/CanvasGUI/Bottom/Tools/Line", "press UI/CanvasGUI/Bottom/SelectBars/colorbar/Palette/2");
        game.AssertNoException();
        Assert.Equal(new Color(0.1f, 0.4f, 0.9f), text.TextColor);
        Assert.Equal("Shadows into Light SDF Normal", text.TextField.fontMaterial.name);
    }

    [Fact] public void TextDraggedRotatedAndResized() => Fresh.Run(TextMoveBody);
    static void TextMoveBody()
    {
        Game game = Open("Text").Do("tap 300 800", "done", "frames 3");
        TextObject text = Texts(game).Single();
        Near(288, text.ContainerRectSizeDeltaX);
        game.Do("drag 300 800 350 700");
        At(new Vector3(350, 700), text);

        // The handle at the lower right corner; pulled far to the right the text turns by the
        // handle's angle and stops growing at 90 % of the screen width.
        Vector3 c = text.transform.position, handle = Handle(text);
        float angle = -Mathf.Atan2(handle.y - c.y, handle.x - c.x) * 180 / Mathf.PI;
        game.Do(Drag(handle, c + new Vector3(550, 0)));
        Near(angle, text.ContainerRectRotationZ);
        Near(720 * 0.9f, text.ContainerRectSizeDeltaX);
        float height = text.ContainerRectSizeDeltaY;
        // Pulled in, it shrinks until its height is 5 % of the screen's; its width stops with it.
        game.Do(Drag(Handle(text), c + new Vector3(80, 0)));
        Near(1280 * 0.05f, text.ContainerRectSizeDeltaY);
        Assert.InRange(text.ContainerRectSizeDeltaX, 648 * 64 / height - 40, 648 * 64 / height);
        game.AssertNoException();
    }

    /// <summary>On a 480x800 screen, where the text toolset is scaled down.</summary>
    [Fact] public void TextUndoOfCreateChangeAndDelete() => Fresh.Run(TextUndoBody);
    static void TextUndoBody()
    {
        Game game = Open("Text", null, "--screen", "480x800").Do("tap 200 500", "type Hi", "done", "frames 3", "tap 400 300");
        TextObject text = Texts(game).Single();
        Assert.Equal("Hi", text.Text);
        // Chosen and left without a change: no step.
        game.Do("tap 200 500", "tap 400 300", "tap 200 500", "press " + Items + "0/Toolset/Delete");
        Assert.False(text.gameObject.activeSelf);

        game.Do(Undo);
        Assert.True(text.gameObject.activeSelf);
        Assert.Equal("Hi", text.Text);
        game.Do(Undo, "frames 2");
        Assert.Equal("", text.Text);
        Assert.Equal(Color.black, text.TextColor);
        At(new Vector3(200, 500), text);
        game.Do(Undo, "frames 1");
        game.AssertNoException();
        Assert.Empty(Texts(game));
    }
}
