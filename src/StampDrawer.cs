using UnityEngine;
using UnityEngine.UI;

/// <summary>Handles instantiating of new stamps from the template chosen in the stamp bar, and of saved stamps.</summary>
public class StampDrawer : MonoBehaviour, IDrawer
{
    /// <summary>The stamp bar item chosen last; its first child shows the stamp's sprite.</summary>
    public GameObject StampTemplate { get; set; }

    /// <summary>Not used by stamps. Needed because of IDrawer interface.</summary>
    public string SortingLayer { get; set; }

    public void InitObject()
    {

    }

    public void AppStart()
    {

    }

    public void ActivateDrawer()
    {

    }

    /// <summary>A new stamp of the template's sprite; Vector3.zero puts it on the spawn grid.</summary>
    public void DrawBegin(Vector3 touchPosition, int sortingOrder)
    {
        Sprite sprite = StampTemplate.transform.GetChild(0).gameObject.GetComponent<Image>().sprite;
        Singleton<StampManager>.Instance.InstantiateStamp(sprite, touchPosition);
    }

    public void DrawMove(Vector3 touchPosition)
    {

    }

    public void DrawEnd()
    {

    }

    public void CancelCurrentDrawingAction()
    {

    }

    public void ClearObjects()
    {
        Singleton<StampManager>.Instance.ClearObjects();
    }

    public void ChangeColor()
    {

    }

    /// <summary>
    /// Rebuilds a saved stamp. It skips the undo stack and edit mode, unlike DrawBegin.
    /// </summary>
    public void DrawFromObject(StampSaveObject stamp)
    {
        Singleton<StampManager>.Instance.InstantiateStamp(stamp);
    }
}
