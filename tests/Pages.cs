using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Test pages: a copy of the repository's resources in which a page has lines. On the default
/// 720x1280 screen the page is scaled 6.75 times and lies from (36, 364) to (684, 1228).
/// </summary>
public static class Pages
{
    public const string Name = "People-partying_c_10";
    /// <summary>Screen points in the page's left and right halves, and on the line between them.</summary>
    public static readonly Vector2 Left = new Vector2(250, 800), Right = new Vector2(470, 800), OnLine = new Vector2(366, 800);

    /// <summary>
    /// A 96x128 page: a rectangle outline from (20, 20) to (76, 108) divided by a vertical line at
    /// x 48, all 2 pixels wide, black on transparent.
    /// </summary>
    public static string WithLines(string name = Name)
    {
        string dir = Path.Combine(Game.NewFolder(), "Resources");
        Copy(Path.Combine(AppContext.BaseDirectory, "Resources"), dir);
        var page = new Texture2D(96, 128);
        var pixels = new Color32[96 * 128];
        for (int y = 0; y < 128; y++)
            for (int x = 0; x < 96; x++)
            {
                bool line = (x >= 20 && x <= 76 && (y == 20 || y == 21 || y == 107 || y == 108))
                    || (y >= 20 && y <= 108 && (x == 20 || x == 21 || x == 75 || x == 76 || x == 48 || x == 49));
                pixels[y * 96 + x] = line ? new Color32(0, 0, 0, 255) : new Color32(0, 0, 0, 0);
            }
        page.SetPixels32(pixels);
        byte[] png = page.EncodeToPNG();
        File.WriteAllBytes(Path.Combine(dir, "ColoringPages", "1024", name + ".bytes"), png);
        File.WriteAllBytes(Path.Combine(dir, "ColoringPages", "480", name + ".bytes"), png);
        return dir;
    }

    static void Copy(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (string file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
        foreach (string dir in Directory.GetDirectories(from)) Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
    }
}
