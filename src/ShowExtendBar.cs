using UnityEngine;

/// <summary>
/// The extended settings bar of the drawing tools (line thickness), shown or hidden.
/// </summary>
public class ShowExtendBar : Singleton<ShowExtendBar>
{
    [SerializeField]
    private GameObject extendBar;

    public bool IsShown
    {
        get { return extendBar.activeSelf; }
    }

    public void SetShown(bool shown)
    {
        extendBar.SetActive(shown);
    }

    public void ToggleShown()
    {
        SetShown(!IsShown);
    }
}
