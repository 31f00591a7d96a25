/*
 * Starts the game twice on one data folder. The first start must log the first-launch message,
 * finish store setup, show the index, schedule one reminder 70 days ahead, and store the start day
 * and the "AddsOnly" store mode. The second start must read that day back from playerprefs.txt and
 * schedule no reminder.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void FirstAndSecondStart()
    {
        // The shared folder carries playerprefs.txt from the first start to the second.
        string data = Game.NewFolder();
        Fresh.Run(FirstStart, data);
        Fresh.Run(SecondStart, data);
    }

    static void FirstStart(string data)
    {
        Game game = Game.Start(data).Do("frames 5");
        game.AssertNoException();
        Assert.Contains("This is FirstAppstart", game.Output);
        Assert.Contains("Unity IAP: Store Init Done", game.Output);
        Assert.Equal("index", WindowManager.instance.ActivePage);
        Assert.True(game.Host.Scene.Index.activeInHierarchy);
        // The first start keeps its day and the store mode, and schedules the reminder once.
        Assert.Single(game.Output.Split('\n'), l => l.StartsWith("notification: Party coloring pages in 70.00:00:00"));
        Assert.Equal(DayTool.Instance.CurrentDay, PlayerPrefs.GetFloat("firstAppStartDay"));
        Assert.Equal("AddsOnly", PlayerPrefs.GetString("activeStoreMode"));
    }

    static void SecondStart(string data)
    {
        // playerprefs.txt holds one tab-separated key and value per line; the stored day is read
        // before the second start can change the file.
        string stored = File.ReadAllLines(Path.Combine(data, "playerprefs.txt")).First(l => l.StartsWith("firstAppStartDay\t")).Split('\t')[1];
        Game game = Game.Start(data).Do("frames 2");
        game.AssertNoException();
        Assert.Contains("This is Not FirstAppstart", game.Output);
        Assert.DoesNotContain("notification:", game.Output);
        // Invariant culture makes the parse independent of the machine's decimal separator.
        Assert.Equal(float.Parse(stored, CultureInfo.InvariantCulture), DayTool.Instance.FirstAppStartDay);
    }
}
