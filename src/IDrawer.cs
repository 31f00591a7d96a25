using UnityEngine;

/// <summary>
/// A canvas tool that DrawerMain drives: it is started once, activated when its mode is chosen, fed
/// the finger's positions, and told to clear its objects, take the new colour or drop the action
/// in progress.
/// </summary>
public interface IDrawer
{
    string SortingLayer { get; set; }
    void InitObject();
    void AppStart();
    void ActivateDrawer();
    void DrawBegin(Vector3 touchPosition, int sortingOrder);
    void DrawMove(Vector3 touchPosition);
    void DrawEnd();
    void CancelCurrentDrawingAction();
    void ClearObjects();
    void ChangeColor();
}
