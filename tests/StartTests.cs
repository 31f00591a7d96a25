using Xunit;

public class StartTests
{
    [Fact]
    public void FirstAndSecondStart()
    {
        string data = Game.NewFolder();
        Fresh.Run(FirstStart, data);
        Fresh.Run(SecondStart, data);
    }

    static void FirstStart(string data)
    {
        Game game = Game.Start(data).Do("frames 5");
        game.AssertNoException();
        Assert.Contains("This is FirstAppstart", game.Output);
        Assert.Contains("Unity IAP: Storemode AddsOnly", game.Output);
        Assert.Contains("Unity IAP: Store Init Done", game.Output);
        Assert.Equal("index", WindowManager.instance.ActivePage);
        Assert.True(game.Host.Scene.Index.activeInHierarchy);
    }

    static void SecondStart(string data)
    {
        Game game = Game.Start(data).Do("frames 2");
        game.AssertNoException();
        Assert.Contains("This is Not FirstAppstart", game.Output);
        Assert.DoesNotContain("notification:", game.Output);
    }
}
