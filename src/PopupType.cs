/// <summary>The popups PopupManager opens; none when no popup is open.</summary>
public enum PopupType
{
    none,
    Premium,
    IAP,
    MakeColoringpageOfMandala,
    SaveMandalaGoingHome,
    DeleteDrawingFromGallery,
    DeleteCreatedMandala,
    ShareFromGallery,
    PuzzleAskDownload,
    Notification,
    ZoomExplain,
    NoAdsPromo,
    FacebookShareApp,
    ReviewPromo,
    MoreAppsPromo
}
