/// <summary>
/// What is on the canvas: a page, the blank page, the mystery page or a created mandala, either clean
/// (never saved) or loaded from a saved drawing. A clean page of the index is Default, the name
/// SaveLoad reads, and CleanColoringPage, the name Coloring sets.
/// </summary>
public enum ColoringPageTypes
{
    Default,
    CleanColoringPage = Default,
    LoadedColoringPage,
    CleanClearPage,
    LoadedClearPage,
    CleanMysteryPage,
    LoadedMysteryPage,
    CleanCreatedMandala,
    CleanLoadedMandala,
    ColoredLoadedMandala
}
