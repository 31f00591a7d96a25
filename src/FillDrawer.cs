using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Flood fill: the touched area of the page, bounded by the page's lines (Coloring.boolReadingColor)
/// and the canvas edge, takes the current colour. Each fill is a sprite aligned with the page inside
/// the zoom container, and a step on the undo stack.
/// </summary>
public class FillDrawer : Singleton<FillDrawer>, IDrawer
{
    /// <summary>Holds the fills; it lies inside the zoom container, where the page lies.</summary>
    [SerializeField]
    private Transform fillContainer;

    private int canvasWidth;
    private int canvasHeight;
    private int fillNumber;

    public string SortingLayer { get; set; }

    public void handleCanvasSizeChange()
    {
        canvasWidth = Screen.width;
        canvasHeight = Singleton<CanvasBackground>.Instance.CanvasHeight;
    }

    public void InitObject()
    {

    }

    public void AppStart()
    {

    }

    public void ActivateDrawer()
    {

    }

    /// <summary>Fills the area under the finger; a touch on a line or off the canvas fills nothing.</summary>
    public void DrawBegin(Vector3 touchPosition, int sortingOrder)
    {
        // The zoom container's local space is the canvas at zoom 1, centred on the canvas middle.
        Vector3 local = Singleton<ZoomContainer>.Instance.transform.InverseTransformPoint(touchPosition);
        int x = Mathf.FloorToInt(local.x + canvasWidth / 2f);
        int y = Mathf.FloorToInt(local.y + canvasHeight / 2f);
        List<int> area = FloodFill(Singleton<Coloring>.Instance.boolReadingColor, canvasWidth, canvasHeight, x, y);
        if (area.Count == 0)
        {
            return;
        }

        int minX = canvasWidth, minY = canvasHeight, maxX = 0, maxY = 0;
        foreach (int i in area)
        {
            minX = Mathf.Min(minX, i % canvasWidth);
            maxX = Mathf.Max(maxX, i % canvasWidth);
            minY = Mathf.Min(minY, i / canvasWidth);
            maxY = Mathf.Max(maxY, i / canvasWidth);
        }
        int width = maxX - minX + 1;
        int height = maxY - minY + 1;
        Color32[] pixels = new Color32[width * height];
        Color32 color = Singleton<DrawerMain>.Instance.CurColor;
        foreach (int i in area)
        {
            pixels[(i / canvasWidth - minY) * width + i % canvasWidth - minX] = color;
        }
        Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
        texture.filterMode = FilterMode.Point;
        texture.SetPixels32(pixels);
        texture.Apply();

        GameObject fill = new GameObject("Fill_" + (++fillNumber));
        fill.transform.SetParent(fillContainer, false);
        fill.transform.localPosition = new Vector3(minX - canvasWidth / 2f, minY - canvasHeight / 2f, 0);
        SpriteRenderer fillRenderer = fill.AddComponent<SpriteRenderer>();
        fillRenderer.sprite = Sprite.Create(texture, new Rect(0, 0, width, height), Vector2.zero, 1f);
        fillRenderer.sortingOrder = sortingOrder;
        Singleton<DrawerMain>.Instance.addToUndoStack(new UndoStackObject(fill, UndoAction.Fill));
    }

    /// <summary>
    /// The pixels reachable from (x, y) through pixels that are not lines, four-connected; empty
    /// when (x, y) lies off the canvas or on a line.
    /// </summary>
    public static List<int> FloodFill(bool[] isLine, int width, int height, int x, int y)
    {
        List<int> area = new List<int>();
        if (x < 0 || y < 0 || x >= width || y >= height || isLine[y * width + x])
        {
            return area;
        }
        bool[] visited = new bool[width * height];
        Stack<int> todo = new Stack<int>();
        todo.Push(y * width + x);
        visited[y * width + x] = true;
        while (todo.Count > 0)
        {
            int i = todo.Pop();
            area.Add(i);
            int px = i % width;
            int py = i / width;
            if (px > 0) visit(i - 1);
            if (px < width - 1) visit(i + 1);
            if (py > 0) visit(i - width);
            if (py < height - 1) visit(i + width);
        }
        return area;

        void visit(int n)
        {
            if (!visited[n] && !isLine[n])
            {
                visited[n] = true;
                todo.Push(n);
            }
        }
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
        foreach (Transform fill in fillContainer)
        {
            Destroy(fill.gameObject);
        }
    }

    /// <summary>Each fill reads the current colour when it is made.</summary>
    public void ChangeColor()
    {

    }
}
