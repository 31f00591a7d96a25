// Stand-in for the AdinCube ad network: an interstitial or a rewarded video is ready when the device
// is online and none is offline. A shown ad stays on screen for one second of frames (60), then the
// user closes the interstitial (OnAdHidden) or watches the video to its end (OnAdCompleted). Banner
// requests and ads are printed as "ads: ...".
using System;
using UnityEngine;

public static class AdinCube
{
    const int framesOnScreen = 60;

    public static void SetAndroidAppKey(string appKey) { }

    static bool online => Application.internetReachability != NetworkReachability.NotReachable;

    /// <summary>Prints the ad, and after framesOnScreen frames how it ended, then raises its event.</summary>
    static void show(string ad, string end, Action raise)
    {
        Console.WriteLine("ads: " + ad + " show");
        int framesLeft = framesOnScreen;
        Action step = null;
        step = () =>
        {
            if (--framesLeft > 0) return;
            Engine.LateFrame -= step;
            Console.WriteLine("ads: " + ad + " " + end);
            raise();
        };
        Engine.LateFrame += step;
    }

    public static class Banner
    {
        public static void Show() => Console.WriteLine("ads: banner show");
        public static void Hide() => Console.WriteLine("ads: banner hide");
    }

    public static class Interstitial
    {
        public static event Action OnAdHidden;
        public static void Init() { }
        public static bool IsReady() => online;
        public static void Show() => show("interstitial", "hidden", () => OnAdHidden?.Invoke());
    }

    public static class Rewarded
    {
        public static event Action OnAdCompleted;
        public static void Fetch() { }
        public static bool IsReady() => online;
        public static void Show() => show("rewarded", "completed", () => OnAdCompleted?.Invoke());
    }
}
