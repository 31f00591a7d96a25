/// <summary>
/// What is on the canvas: a page, the blank page, the mystery page or a created mandala, either clean
/// (never saved) or loaded from a saved drawing. Default is an unnamed page.
/// </summary>
public enum ColoringPageTypes
{
    Default,
    CleanColoringPage,
    LoadedColoringPage,
    CleanClearPage,
    LoadedClearPage,
    CleanMysteryPage,
    LoadedMysteryPage,
    CleanCreatedMandala,
    CleanLoadedMandala,
    ColoredLoadedMandala
}
