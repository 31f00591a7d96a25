using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The colour bar: a button per colour of the palette, the colours used in the drawing (kept with
/// it in PlayerPrefs) and the rainbow tool, the colour picker. Choosing a colour sets
/// DrawerMain.CurColor.
/// </summary>
public class MainColorBarController : Singleton<MainColorBarController>
{
    [SerializeField]
    private Color[] colors;

    /// <summary>Template of a colour button: its first child's Image shows the colour.</summary>
    [SerializeField]
    private GameObject colorButtonTemplate;

    [SerializeField]
    private Transform paletteContent;

    [SerializeField]
    private Transform historyContent;

    [SerializeField]
    private ScrollRect colorScrollRect;

    [SerializeField]
    private GameObject rainbowTool;

    [SerializeField]
    private uCP.ColorPicker colorPicker;

    private readonly List<Color> colorHistory = new List<Color>();
    private bool colorScrollShown;

    void Start()
    {
        foreach (Color color in colors)
        {
            addColorButton(color, paletteContent);
        }
        colorPicker.OnChange_HSV.AddListener(hsv => Singleton<DrawerMain>.Instance.CurColor = hsv);
    }

    private void addColorButton(Color color, Transform parent)
    {
        GameObject button = Instantiate(colorButtonTemplate, parent);
        button.transform.GetChild(0).gameObject.GetComponent<Image>().color = color;
        button.GetComponent<Button>().onClick.AddListener(() => SelectColor(color));
        button.SetActive(true);
    }

    /// <summary>The colour of the next fill, stroke or text; used colours go first in the history.</summary>
    public void SelectColor(Color color)
    {
        Singleton<DrawerMain>.Instance.CurColor = color;
        WindowManager.instance.SetButtonbackgroundsOnWhiteColor(color == Color.white);
        colorHistory.Remove(color);
        colorHistory.Insert(0, color);
        RebuildColorBar();
    }

    /// <summary>A new canvas starts with the first colour and an empty history.</summary>
    public void ResetColorBar()
    {
        colorHistory.Clear();
        RebuildColorBar();
        ActivateRainbowTool(false);
        Singleton<DrawerMain>.Instance.CurColor = colors[0];
        WindowManager.instance.SetButtonbackgroundsOnWhiteColor(false);
    }

    /// <summary>Once a run, the colour bar is moved and let go, to show that it scrolls.</summary>
    public void ShowColorScrollExample()
    {
        if (!colorScrollShown)
        {
            colorScrollShown = true;
            StartCoroutine(showColorScrollExample());
        }
    }

    private IEnumerator showColorScrollExample()
    {
        colorScrollRect.normalizedPosition = new Vector2(0.13f, 0);
        yield return new WaitForSeconds(0.75f);
        colorScrollRect.velocity = new Vector2(8000, 0);
    }

    public void SaveColorHistory(string drawingName)
    {
        List<string> saved = new List<string>();
        foreach (Color color in colorHistory)
        {
            saved.Add(string.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2}/{3}", color.r, color.g, color.b, color.a));
        }
        PlayerPrefs.SetString("colorHistory_" + drawingName, string.Join(";", saved.ToArray()));
    }

    public void LoadColorHistory(string drawingName)
    {
        colorHistory.Clear();
        string saved = PlayerPrefs.GetString("colorHistory_" + drawingName);
        foreach (string entry in saved.Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries))
        {
            string[] c = entry.Split('/');
            colorHistory.Add(new Color(float.Parse(c[0], CultureInfo.InvariantCulture), float.Parse(c[1], CultureInfo.InvariantCulture),
                                       float.Parse(c[2], CultureInfo.InvariantCulture), float.Parse(c[3], CultureInfo.InvariantCulture)));
        }
        RebuildColorBar();
        if (colorHistory.Count > 0)
        {
            Singleton<DrawerMain>.Instance.CurColor = colorHistory[0];
        }
    }

    public void ActivateRainbowTool(bool active)
    {
        rainbowTool.SetActive(active);
        Singleton<Tracking>.Instance.logColorPickerAction(active ? "Color picker opened" : "Color picker closed");
    }

    /// <summary>A button per colour of the history, the last used first.</summary>
    public void RebuildColorBar()
    {
        foreach (Transform button in historyContent)
        {
            Destroy(button.gameObject);
        }
        foreach (Color color in colorHistory)
        {
            addColorButton(color, historyContent);
        }
    }
}
