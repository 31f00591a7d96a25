using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Strokes of the pencil, the eraser (white) and the mandala creator's pencil, as LineRenderers inside
/// the zoom container. A stroke's lines are named by one prefix and a number, so undo can remove the
/// whole stroke; in the creator a stroke is drawn in black, in rotational (and mirrored) copies, on
/// the layer CreatedColoringPage.
/// </summary>
public class LineDrawer : MonoBehaviour, IDrawer
{
    /// <summary>Holds the lines; it lies inside the zoom container, where the page lies.</summary>
    [SerializeField]
    private Transform lineContainer;

    /// <summary>The thickest line, at 100 percent, as a part of the screen height.</summary>
    [SerializeField]
    private float maxLineWidthOfScreenHeight = 0.03f;

    /// <summary>The creator's lines are the design's page: as a page's lines, they lie above fills and strokes.</summary>
    [SerializeField]
    private int designSortingOrder = 10000;

    private int lineThicknessRelativePercentage = 50;
    private Color curColor = Color.black;
    private int strokeNumber;
    private string currentPrefix;
    private readonly List<LineRenderer> currentLines = new List<LineRenderer>();
    private float lastZoomScale = 1f;

    public string SortingLayer { get; set; }

    public int LineThicknessRelativePercentage
    {
        get { return lineThicknessRelativePercentage; }
        set { lineThicknessRelativePercentage = value; }
    }

    /// <summary>The eraser draws in white.</summary>
    public bool IsEraser { get; set; }

    /// <summary>The mandala creator's pencil draws copies around the rotation centre.</summary>
    public bool IsMandalaPencil { get; set; }

    public void InitObject()
    {

    }

    /// <summary>Line widths are in screen pixels, so they follow the zoom.</summary>
    public void AppStart()
    {
        Singleton<ZoomContainer>.Instance.OnZoomChanged += handleZoomChanged;
    }

    public void ActivateDrawer()
    {

    }

    private float zoomScale
    {
        get { return Singleton<ZoomContainer>.Instance.transform.localScale.x; }
    }

    private Vector3[] strokePoints(Vector3 touchPosition)
    {
        Vector3[] points = IsMandalaPencil ? Singleton<MandalaCreator>.Instance.GetCopies(touchPosition) : new Vector3[] { touchPosition };
        for (int i = 0; i < points.Length; i++)
        {
            points[i] = lineContainer.InverseTransformPoint(points[i]);
        }
        return points;
    }

    public void DrawBegin(Vector3 touchPosition, int sortingOrder)
    {
        CancelCurrentDrawingAction();
        strokeNumber++;
        currentPrefix = "Line" + strokeNumber + "_";
        float width = Screen.height * maxLineWidthOfScreenHeight * lineThicknessRelativePercentage / 100f * zoomScale;
        // The creator's design becomes a page, whose lines are black: a light line would not bound a fill.
        Color color = IsEraser ? Color.white : IsMandalaPencil ? Color.black : curColor;
        Vector3[] points = strokePoints(touchPosition);
        for (int i = 0; i < points.Length; i++)
        {
            GameObject line = new GameObject(currentPrefix + i);
            line.layer = IsMandalaPencil ? LayerMask.NameToLayer("CreatedColoringPage") : LayerMask.NameToLayer("Default");
            line.transform.SetParent(lineContainer, false);
            LineRenderer lineRenderer = line.AddComponent<LineRenderer>();
            lineRenderer.useWorldSpace = false;
            lineRenderer.startWidth = width;
            lineRenderer.endWidth = width;
            lineRenderer.startColor = color;
            lineRenderer.endColor = color;
            lineRenderer.sortingOrder = IsMandalaPencil ? designSortingOrder : sortingOrder;
            lineRenderer.positionCount = 1;
            lineRenderer.SetPosition(0, points[i]);
            currentLines.Add(lineRenderer);
        }
    }

    public void DrawMove(Vector3 touchPosition)
    {
        if (currentLines.Count == 0)
        {
            return;
        }
        Vector3[] points = strokePoints(touchPosition);
        for (int i = 0; i < currentLines.Count; i++)
        {
            currentLines[i].positionCount++;
            currentLines[i].SetPosition(currentLines[i].positionCount - 1, points[i]);
        }
    }

    /// <summary>The stroke becomes one step on the undo stack.</summary>
    public void DrawEnd()
    {
        if (currentLines.Count == 0)
        {
            return;
        }
        int mandalaPoints = IsMandalaPencil ? currentLines[0].positionCount : 0;
        Singleton<DrawerMain>.Instance.addToUndoStack(new UndoStackObject(UndoAction.Line, currentPrefix, currentLines.Count, mandalaPoints, IsMandalaPencil && Singleton<MandalaCreator>.Instance.MirrorPencil));
        currentLines.Clear();
    }

    /// <summary>Drops the stroke in progress, as when a second finger starts a zoom.</summary>
    public void CancelCurrentDrawingAction()
    {
        foreach (LineRenderer line in currentLines)
        {
            Destroy(line.gameObject);
        }
        currentLines.Clear();
    }

    public void ClearObjects()
    {
        currentLines.Clear();
        foreach (Transform line in lineContainer)
        {
            Destroy(line.gameObject);
        }
    }

    /// <summary>Removes the lines of one stroke: the prefix followed by 0 to numberOfLines - 1.</summary>
    public void RemoveLines(string prefix, int numberOfLines)
    {
        for (int i = 0; i < numberOfLines; i++)
        {
            Transform line = lineContainer.Find(prefix + i);
            if (line != null)
            {
                Destroy(line.gameObject);
            }
        }
    }

    public void ChangeColor()
    {
        curColor = Singleton<DrawerMain>.Instance.CurColor;
    }

    private void handleZoomChanged()
    {
        float factor = zoomScale / lastZoomScale;
        lastZoomScale = zoomScale;
        foreach (Transform line in lineContainer)
        {
            LineRenderer lineRenderer = line.GetComponent<LineRenderer>();
            lineRenderer.startWidth *= factor;
            lineRenderer.endWidth *= factor;
        }
    }
}
