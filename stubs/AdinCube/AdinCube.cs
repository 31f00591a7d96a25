// Stand-in for the AdinCube ad network: no ad is ever ready, so no interstitial or rewarded video
// shows and their events never fire; banner requests are printed as "ads: ...".
using System;

public static class AdinCube
{
    public static void SetAndroidAppKey(string appKey) { }

    public static class Banner
    {
        public static void Show() => Console.WriteLine("ads: banner show");
        public static void Hide() => Console.WriteLine("ads: banner hide");
    }

    public static class Interstitial
    {
        public static event Action OnAdHidden;
        public static void Init() { }
        public static bool IsReady() => false;
        public static void Show() { }
    }

    public static class Rewarded
    {
        public static event Action OnAdCompleted;
        public static void Fetch() { }
        public static bool IsReady() => false;
        public static void Show() { }
    }
}
