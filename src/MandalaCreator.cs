using UnityEngine;

/// <summary>
/// The mandala creator: its pencil draws each stroke in rotational copies around the RotationCenter,
/// and with the mirror pencil also in their mirror images, on the layer CreatedColoringPage. The
/// design can be saved as a coloring page of one's own, or coloured at once.
/// </summary>
public class MandalaCreator : Singleton<MandalaCreator>
{
    /// <summary>The helper lines between the segments; a child of the RotationCenter.</summary>
    [SerializeField]
    private GameObject helperLines;

    /// <summary>The lines drawn on the canvas; the creator's are on the layer CreatedColoringPage.</summary>
    [SerializeField]
    private Transform lineContainer;

    [SerializeField]
    private int numberOfSegments = 8;

    /// <summary>Lines are scanned for flood fill at this part of their width.</summary>
    [SerializeField]
    private float smallerWidthFactor = 0.5f;

    private bool mirrorPencil = true;

    public bool MirrorPencil
    {
        get { return mirrorPencil; }
        set { mirrorPencil = value; }
    }

    public bool IsMandalaAvailableForColoring
    {
        get
        {
            foreach (Transform line in lineContainer)
            {
                if (line.gameObject.layer == LayerMask.NameToLayer("CreatedColoringPage"))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>Draws the helper lines from the centre to beyond the canvas' edge.</summary>
    public void handleCanvasSizeChange()
    {
        foreach (Transform line in helperLines.transform)
        {
            Destroy(line.gameObject);
        }
        float radius = Mathf.Max(Screen.width, Singleton<CanvasBackground>.Instance.CanvasHeight);
        for (int i = 0; i < numberOfSegments; i++)
        {
            float angle = 2 * Mathf.PI / numberOfSegments * i;
            GameObject line = new GameObject("HelperLine" + i);
            line.transform.SetParent(helperLines.transform, false);
            LineRenderer lineRenderer = line.AddComponent<LineRenderer>();
            lineRenderer.useWorldSpace = false;
            lineRenderer.startWidth = 1;
            lineRenderer.endWidth = 1;
            lineRenderer.startColor = new Color(0.8f, 0.8f, 0.8f);
            lineRenderer.endColor = lineRenderer.startColor;
            lineRenderer.positionCount = 2;
            lineRenderer.SetPosition(0, Vector3.zero);
            lineRenderer.SetPosition(1, new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, 0));
        }
    }

    /// <summary>
    /// The point and its copies, turned by each segment's angle around the rotation centre; the
    /// mirror pencil adds the copies of its mirror image.
    /// </summary>
    public Vector3[] GetCopies(Vector3 point)
    {
        Vector3 center = Singleton<RotationCenter>.Instance.transform.position;
        Vector3[] copies = new Vector3[mirrorPencil ? numberOfSegments * 2 : numberOfSegments];
        for (int i = 0; i < numberOfSegments; i++)
        {
            float angle = 2 * Mathf.PI / numberOfSegments * i;
            copies[i] = center + rotate(point - center, angle);
            if (mirrorPencil)
            {
                copies[numberOfSegments + i] = center + rotate(new Vector3(center.x - point.x, point.y - center.y, 0), angle);
            }
        }
        return copies;
    }

    private static Vector3 rotate(Vector3 v, float angle)
    {
        return new Vector3(v.x * Mathf.Cos(angle) - v.y * Mathf.Sin(angle), v.x * Mathf.Sin(angle) + v.y * Mathf.Cos(angle), 0);
    }

    public void ShowHelperLines(bool show)
    {
        helperLines.SetActive(show);
    }

    public void setAllLinesToSmallerWidth()
    {
        scaleCreatedLines(smallerWidthFactor);
    }

    public void setAllLinesToDefaultWidth()
    {
        scaleCreatedLines(1f / smallerWidthFactor);
    }

    private void scaleCreatedLines(float factor)
    {
        foreach (Transform line in lineContainer)
        {
            if (line.gameObject.layer == LayerMask.NameToLayer("CreatedColoringPage"))
            {
                LineRenderer lineRenderer = line.GetComponent<LineRenderer>();
                lineRenderer.startWidth *= factor;
                lineRenderer.endWidth *= factor;
            }
        }
    }

    /// <summary>The design becomes the page of the canvas, to be coloured.</summary>
    public void CreateColoringPage()
    {
        PopupManager.instance.CloseAllPopups();
        Singleton<Tracking>.Instance.logMandalaCreator("Mandala was made a coloring page");
        Singleton<Coloring>.Instance.ShowColoringPageFromCreator();
    }

    /// <summary>Leaving with a design asks to save it first; an empty creator just closes.</summary>
    public void handleHomeButtonWhenCreating()
    {
        if (IsMandalaAvailableForColoring)
        {
            Singleton<ColoringPageStore>.Instance.TrySaveCreatedMandala();
        }
        else
        {
            leaveCreator();
        }
    }

    public void handleYesButtonOnSavePopup()
    {
        PopupManager.instance.CloseAllPopups();
        Singleton<SaveLoad>.Instance.SaveCreatedMandala();
        Singleton<Tracking>.Instance.logMandalaCreator("Mandala was saved");
        leaveCreator();
    }

    public void handleNoButtonOnSavePopup()
    {
        PopupManager.instance.CloseAllPopups();
        Singleton<Tracking>.Instance.logMandalaCreator("Mandala was discarded");
        leaveCreator();
    }

    private void leaveCreator()
    {
        WindowManager.instance.SwitchToPage("index");
        WindowManager.instance.StartCoroutine(WindowManager.instance.ClearCanvasOnNextFrame());
    }
}
