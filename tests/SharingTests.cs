/*
 * Drives the coloring game through `Game.Start` with command-line options, such as the installed
 * packages and the Android API level, and through scripted commands ("press", "tap", "frames",
 * "focus", "install"), then checks the "intent:" and "url:" lines it prints and the files it
 * writes. `Canvas` opens a page with its left half filled and `Gallery` saves it and opens the
 * gallery. `Intents` collects the printed intents, and `Shares` builds the expected ones. Each
 * share writes the next numbered temp file, my-artwork-1, my-artwork-2 and so on, so the expected
 * lines depend on the order of the presses. Two-phase tests pass one data folder to both
 * `Fresh.Run` calls, so that preferences saved by the first start are read by the second.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Sharing, the puzzle app and the social buttons, through the Android device stand-in: the
/// installed packages come from --installed and `install`, each started activity prints "intent:".
/// </summary>
public class SharingTests
{
    /// <summary>
    /// Package names for the --installed list, and the package= values expected in the intents.
    /// </summary>
    const string Facebook = "com.facebook.katana", Twitter = "com.twitter.android", Whatsapp = "com.whatsapp";
    /// <summary>
    /// Path prefixes of the canvas tool bar and of the gallery share popup; a button name is
    /// appended to each.
    /// </summary>
    const string Tools = "UI/CanvasGUI/FunctionBarColoringTools/", SharePopup = "Popups/ShareFromGallery/";
    /// <summary>
    /// The first saved drawing (index 0) in the gallery list; "share" or "puzzle" is appended to
    /// press its buttons.
    /// </summary>
    const string Thumb = "UI/PagesScreen/PanelSavedDrawings/SavedDrawingsScrollBox/SavedDrawingsLayoutGroup/0/";
    /// <summary>
    /// The text of the share intents: app shares carry Message, while the Facebook package share
    /// from the canvas carries Url alone.
    /// </summary>
    const string Url = "http://appstore.apphub.example/?app=com.party.coloring", Message = "Look what I colored! " + Url;

    /// <summary>A page with lines opened on the canvas, its left half filled.</summary>
    static Game Canvas(string resources, params string[] args) =>
        Game.Start(null, new[] { "--resources", resources }.Concat(args).ToArray()).Do("frames 3", "press UI/IndexScreen/Pages",
            "press UI/PagesScreen/ClearColoringPagesContainer/CleanColoringpagePanel/ClearColoringpageLayoutGroup/0",
            "frames 5", "press Popups/ZoomExplain/OK", "tap 250 800", "frames 2");

    /// <summary>The drawing saved by going back to the index, shown in the gallery.</summary>
    static Game Gallery(Game game) => game.Do("press " + Tools + "Home", Game.AdClosed, "press UI/IndexScreen/Gallery", "frames 80");

    /// <summary>
    /// Output accumulates over every `Do`, so the result grows with each share; the puzzle tests
    /// count it before and after a press. Trailing '\r' is trimmed so the lines compare equal when
    /// the output uses CRLF.
    /// </summary>
    static string[] Intents(Game game) => game.Output.Split('\n').Where(l => l.StartsWith("intent:")).Select(l => l.TrimEnd('\r')).ToArray();

    /// <summary>The intents of the shares, in order: the share picture as the n-th temp file (ext) through the file provider.</summary>
    static string[] Shares(Game game, string ext, params string[] shares) => shares.Select((share, i) => "intent: " + share
        + " stream=content://com.party.coloring.fileprovider/tempshare/my-artwork-" + (i + 1) + ext + " file="
        + Path.Combine(game.Data, "tempshare", "my-artwork-" + (i + 1) + ext)).ToArray();

    /// <summary>
    /// `Single` throws on zero or several matches, so every caller also relies on exactly one
    /// drawing having been saved.
    /// </summary>
    static string SharePng(Game game) => Directory.GetFiles(game.Data, "*_share.png").Single();

    /// <summary>
    /// `activeSelf` reads the object's own flag and ignores its parents, so buttons inside the
    /// closed share popup still count as shown.
    /// </summary>
    static bool Active(string path) => Host.Find(path).activeSelf;

    /// <summary>The share buttons show for the installed apps; that Facebook was installed is remembered.</summary>
    [Fact]
    public void ShareButtonsOfInstalledAppsAndFacebookIsRemembered()
    {
        // One folder for both starts, so the "FBInstalled" preference written by the first start
        // is read by the second.
        string data = Game.NewFolder();
        Fresh.Run(WithFacebook, data);
        Fresh.Run(WithoutFacebook, data);
    }

    static void WithFacebook(string data)
    {
        // Only the Facebook package is installed, so only its buttons should show in the tool bar
        // and in the share popup.
        Game game = Game.Start(data, "--installed", Facebook).Do("frames 2");
        Assert.True(Active(Tools + "ShareFacebook") && Active(SharePopup + "Facebook"));
        Assert.False(Active(Tools + "ShareTwitter") || Active(SharePopup + "Whatsapp"));
        // The installed state is stored as 1 under "FBInstalled"; the second start reads it back.
        Assert.Equal(1, PlayerPrefs.GetInt("FBInstalled"));
        Assert.True(PopupManager.instance.IsPromoAvailable(PopupType.FacebookShareApp));
        Assert.True(Active("UI/IndexScreen/FacebookShareApp"));
    }

    static void WithoutFacebook(string data)
    {
        // Second start on the same folder with Facebook gone and the other two apps installed.
        Game game = Game.Start(data, "--installed", Twitter + "," + Whatsapp).Do("frames 2");
        game.AssertNoException();
        // `FacebookInstalled` stays true because it comes from the remembered preference, while
        // the buttons below follow the current install list and are hidden.
        Assert.True(SocialManager.instance.FacebookInstalled);
        Assert.False(Active(Tools + "ShareFacebook") || Active(SharePopup + "Facebook"));
        Assert.True(Active(Tools + "ShareTwitter") && Active(Tools + "ShareWhatsapp"));
        Assert.True(Active(SharePopup + "Twitter") && Active(SharePopup + "Whatsapp"));
        // Without the package the share-app promo is not offered, even though the flag is
        // remembered.
        Assert.False(PopupManager.instance.IsPromoAvailable(PopupType.FacebookShareApp));
        Assert.False(Active("UI/IndexScreen/FacebookShareApp"));
    }

    [Fact] public void CanvasShareChooserOrPackagePerMethod() => Fresh.Run(CanvasShareBody);
    static void CanvasShareBody()
    {
        // All three apps are installed, so every press below sends one intent and writes one temp
        // file: 1 is the chooser, 2 to 4 are the apps, 5 is mail.
        Game game = Canvas(Pages.WithLines(), "--installed", Facebook + "," + Twitter + "," + Whatsapp)
            .Do("press " + Tools + "Share", "press " + Tools + "ShareFacebook", "press " + Tools + "ShareTwitter",
                "press " + Tools + "ShareWhatsapp", "press " + Tools + "ShareMail");
        game.AssertNoException();
        // The generic share and mail go through a "Share" chooser without a package, and mail uses
        // type message/rfc822. Only the Facebook share drops the message and sends Url alone.
        Assert.Equal(Shares(game, ".jpg",
            "chooser \"Share\" action=android.intent.action.SEND type=image/jpeg text=\"" + Message + "\"",
            "action=android.intent.action.SEND type=image/jpeg package=" + Facebook + " text=\"" + Url + "\"",
            "action=android.intent.action.SEND type=image/jpeg package=" + Twitter + " text=\"" + Message + "\"",
            "action=android.intent.action.SEND type=image/jpeg package=" + Whatsapp + " text=\"" + Message + "\"",
            "chooser \"Share\" action=android.intent.action.SEND type=message/rfc822 text=\"" + Message + "\""), Intents(game));
        // Only the last temp file is left; it is the canvas (left half filled, right half white)
        // from x 14 and y 312 of the screen.
        string jpeg = Assert.Single(Directory.GetFiles(Path.Combine(game.Data, "tempshare")));
        // Temp files 1 to 4 are gone, so each new share removes the earlier temp file.
        Assert.EndsWith("my-artwork-5.jpg", jpeg);
        Texture2D picture = Game.Image(jpeg);
        // The share picture is 691 × 933 pixels.
        Assert.Equal((691, 933), (picture.width, picture.height));
        // Screen point (250, 800) maps to row 800 − 312 = 488 and column 250 − 14 = 236, so the
        // index is 488 · 691 + 236 = 337444. The right point at x 470 gives 337208 + 456 = 337664.
        Color32 left = picture.GetPixels32()[(800 - 312) * 691 + 250 - 14], right = picture.GetPixels32()[(800 - 312) * 691 + 470 - 14];
        // The right half is still near white, with every channel above 240.
        Assert.True(right.r > 240 && right.g > 240 && right.b > 240);
        // The left point must differ from the white one by more than 60 over the three channels,
        // showing it was filled.
        Assert.True(Math.Abs(left.r - right.r) + Math.Abs(left.g - right.g) + Math.Abs(left.b - right.b) > 60);
    }

    [Fact] public void GalleryShareSendsTheSavedSharePicture() => Fresh.Run(GalleryShareBody);
    static void GalleryShareBody()
    {
        // Only the WhatsApp package is installed. The thumbnail's share button opens the popup,
        // whose All, Whatsapp and Mail buttons each send one intent.
        Game game = Gallery(Canvas(Pages.WithLines(), "--installed", Whatsapp)).Do("press " + Thumb + "share", "press " + SharePopup + "All",
            "press " + SharePopup + "Whatsapp", "press " + SharePopup + "Mail");
        game.AssertNoException();
        // Gallery shares send PNG files (my-artwork-1 to 3.png) and carry the full message, as the
        // canvas shares do.
        Assert.Equal(Shares(game, ".png",
            "chooser \"Share\" action=android.intent.action.SEND type=image/png text=\"" + Message + "\"",
            "action=android.intent.action.SEND type=image/png package=" + Whatsapp + " text=\"" + Message + "\"",
            "chooser \"Share\" action=android.intent.action.SEND type=message/rfc822 text=\"" + Message + "\""), Intents(game));
        string copy = Assert.Single(Directory.GetFiles(Path.Combine(game.Data, "tempshare")));
        // The temp file is byte for byte the saved share picture, so the gallery copies the saved
        // file and does not re-encode it.
        Assert.Equal(File.ReadAllBytes(SharePng(game)), File.ReadAllBytes(copy));
    }

    [Fact] public void LegacySharingAsksPermissionAndSharesFileUris() => Fresh.Run(LegacyBody);
    static void LegacyBody()
    {
        // API level 18 takes the older path: first a canvas share, then a gallery share to
        // Twitter.
        Game game = Gallery(Canvas(Pages.WithLines(), "--android-api", "18", "--installed", Twitter).Do("press " + Tools + "Share"))
            .Do("press " + Thumb + "share", "press " + SharePopup + "Twitter");
        game.AssertNoException();
        // Splitting on the text yields one more part than it has occurrences, so this checks that
        // write permission was granted once per share.
        Assert.Equal(2, game.Output.Split("permission WRITE_EXTERNAL_STORAGE granted").Length - 1);
        string saved = SharePng(game), temp = Path.Combine(game.Data, "tempshare", "ShareImage.jpg");
        Assert.Equal(new[]
        {
            "intent: chooser \"Share\" action=android.intent.action.SEND type=image/jpeg text=\"" + Message + "\" stream=file://" + temp + " file=" + temp,
            "intent: action=android.intent.action.SEND type=image/png package=" + Twitter + " text=\"" + Message + "\" stream=file://" + saved + " file=" + saved,
        }, Intents(game));
        // The JPEG written for the canvas share has the width of the game's sharing texture.
        Assert.Equal(Singleton<SaveLoad>.Instance.sharingTexture.width, Game.Image(temp).width);
    }

    [Fact] public void PuzzleFromCanvasAfterDownload() => Fresh.Run(PuzzleFromCanvasBody);
    static void PuzzleFromCanvasBody()
    {
        // The puzzle package is the one of the settings file.
        string resources = Pages.WithLines();
        // The puzzle package is renamed in the resources' settings.txt to show that the game reads
        // it from there.
        string settings = Path.Combine(resources, "settings.txt");
        File.WriteAllText(settings, File.ReadAllText(settings).Replace("com.party.puzzle", "com.test.jigsaw"));
        // The puzzle app is not installed, so the Puzzle button asks to download it instead of
        // sending.
        Game game = Canvas(resources).Do("press " + Tools + "Puzzle");
        Assert.Equal(PopupType.PuzzleAskDownload, PopupScreen.CurrentlyOpenPopup);
        // OK leaves for the store, then the app is installed while paused, and the focus on return
        // sends the canvas picture.
        game.Do("press Popups/PuzzleAskDownload/OK", "pause", "install com.test.jigsaw", "resume", "focus", "frames 2");
        // The store link names the package from the settings file.
        Assert.Contains("url: market://details?id=com.test.jigsaw&", game.Output);
        string sent = Assert.Single(Intents(game));
        Assert.Contains(" package=com.test.jigsaw ", sent);
        // The picture path follows " file=", and 6 is the length of that marker; the puzzle
        // picture is 720 × 917.
        Texture2D picture = Game.Image(sent.Substring(sent.IndexOf(" file=") + 6));
        Assert.Equal((720, 917), (picture.width, picture.height));
        // A second focus sends nothing more; with the app installed the button sends at once.
        game.Do("focus", "frames 2");
        // Still one intent: a repeated focus does not send the picture again.
        Assert.Single(Intents(game));
        game.Do("press " + Tools + "Puzzle", "frames 2");
        game.AssertNoException();
        // With the app installed the button sends at once and no popup opens.
        Assert.Equal(2, Intents(game).Length);
        Assert.Equal(PopupType.none, PopupScreen.CurrentlyOpenPopup);
    }

    [Fact] public void PuzzleFromGalleryNeedsOkBeforeFocus() => Fresh.Run(PuzzleFromGalleryBody);
    static void PuzzleFromGalleryBody()
    {
        // Without OK a focus with the app installed sends nothing, and forgets the canvas request.
        Game game = Canvas(Pages.WithLines()).Do("press " + Tools + "Puzzle", "install com.party.puzzle", "focus", "frames 2");
        Assert.Equal(PopupType.PuzzleAskDownload, PopupScreen.CurrentlyOpenPopup);
        Assert.Empty(Intents(game));
        // Removes the package from the list of installed packages so that the next step starts
        // with the app missing again.
        AndroidDevice.InstalledPackages.Remove("com.party.puzzle");
        // OK, then a focus without the app: the store trip is forgotten, so a later request
        // without OK sends nothing either.
        Gallery(game.Do("press Popups/PuzzleAskDownload/Close")).Do("press " + Thumb + "puzzle", "press Popups/PuzzleAskDownload/OK", "focus",
            "press " + Thumb + "share", "press " + SharePopup + "Puzzle", "install com.party.puzzle", "focus", "frames 2");
        // After OK, the focus without the app logs this line and drops the pending store trip, so
        // the gallery share's Puzzle request sends nothing even after the install.
        Assert.Contains("Popup: back from Play Store, App not installed", game.Output);
        Assert.Empty(Intents(game));
        // With OK the saved picture is sent on focus, once.
        AndroidDevice.InstalledPackages.Remove("com.party.puzzle");
        // The second focus checks that the saved picture is sent only once.
        game.Do("press " + Thumb + "puzzle", "press Popups/PuzzleAskDownload/OK", "install com.party.puzzle", "focus", "focus", "frames 2");
        // The puzzle share carries only the text "Puzzle", as my-artwork-1.png.
        Assert.Equal(Shares(game, ".png", "action=android.intent.action.SEND type=image/png package=com.party.puzzle text=\"Puzzle\""), Intents(game));
        // Installed: the thumbnail's button sends at once.
        game.Do("press " + Thumb + "puzzle");
        game.AssertNoException();
        // The thumbnail's button with the app installed adds a second intent at once.
        Assert.Equal(2, Intents(game).Length);
        // That second send is my-artwork-2.png, a copy of the saved share picture.
        Assert.Equal(File.ReadAllBytes(SharePng(game)), File.ReadAllBytes(Path.Combine(game.Data, "tempshare", "my-artwork-2.png")));
    }

    [Fact] public void ShareAppOnFacebookWithTheApp() => Fresh.Run(ShareAppWithFacebookBody);
    static void ShareAppWithFacebookBody()
    {
        // With the language set to German, the index's share-app button sends the app link as
        // plain text to the Facebook package.
        Game game = Game.Start(null, "--installed", Facebook, "--language", "German").Do("frames 2", "press UI/IndexScreen/FacebookShareApp");
        game.AssertNoException();
        // The link gets the language code and the share method appended as query parameters.
        Assert.Equal("intent: action=android.intent.action.SEND type=text/plain package=" + Facebook + " text=\"" + Url + "&lang=de&method=facebook\"", Assert.Single(Intents(game)));
        // After one share-app send the promo is no longer offered and its button is hidden.
        Assert.False(PopupManager.instance.IsPromoAvailable(PopupType.FacebookShareApp));
        Assert.False(Active("UI/IndexScreen/FacebookShareApp"));
    }

    [Fact] public void FacebookPageWithoutTheAppAndShareOniOS() => Fresh.Run(FacebookPageBody);
    static void FacebookPageBody()
    {
        // Facebook is not installed here, and these calls are made directly instead of through
        // buttons.
        Game game = Canvas(Pages.WithLines());
        SocialManager.instance.ShareAppOnFacebook();
        SocialManager.instance.OpenFacebookPage();
        Singleton<SaveLoad>.Instance.ShareOniOS();
        game.Do("frames 2");
        game.AssertNoException();
        Assert.Empty(Intents(game));
        // No intent is sent; both `ShareAppOnFacebook` and `OpenFacebookPage` open the same page
        // URL, which gives the count of 2.
        Assert.Equal(2, game.Output.Split("url: http://www.facebook.com/examplepage").Length - 1);
        // The share-app attempt without the app also sets "dontAskFacebookShareApp", so the promo
        // is not offered again.
        Assert.Equal(1, PlayerPrefs.GetInt("dontAskFacebookShareApp"));
        // The share picture is the canvas from x 14 and y 312: the filled left half, the white right.
        Color32[] share = Singleton<SaveLoad>.Instance.sharingTexture.GetPixels32();
        // The same indexes as in the canvas share test: the filled point has the drawer's current
        // color and the other stays pure white.
        Assert.Equal((Color32)Singleton<DrawerMain>.Instance.CurColor, share[(800 - 312) * 691 + 250 - 14]);
        Assert.Equal(new Color32(255, 255, 255, 255), share[(800 - 312) * 691 + 470 - 14]);
        // The wait panel is not left open after `ShareOniOS`.
        Assert.False(Host.Find("Popups/WaitPanel").activeSelf);
    }
}
