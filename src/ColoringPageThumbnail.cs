/*
 * Holds the state and look of one gallery tile: its name, what kind of item it is, and whether it
 * is locked. It also handles the tile's click feedback and its delete and share buttons. Before
 * opening the delete or share popups, the tile records itself in the static activeThumbnail.
 * Setting IsLocked also shows or hides the lock badge.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColoringPageThumbnail : MonoBehaviour
{
    /// <summary>
    /// Shared by all tiles and overwritten by each delete or share call, so it refers to whichever
    /// tile was used most recently.
    /// </summary>
    public static ColoringPageThumbnail activeThumbnail;


    [SerializeField]
    private string coloringPageName;

    [SerializeField]
    private bool isColoringPage;

    [SerializeField]
    private bool isSavedDrawing;
    [SerializeField]
    private bool isMysteryColoringPage;

    
    [SerializeField]
    private bool isCreatedMandala;

    /// <summary>
    /// Changing this in the inspector does not update the badge; only the IsLocked setter keeps the
    /// two in sync.
    /// </summary>
    [SerializeField]
    private bool islocked;

    [SerializeField]
    private Color InactiveBackColor;

    [SerializeField]
    private Color ClickedBackColor;


    [SerializeField]
    private Color unlockedLockColor;
    [SerializeField]
    private Color LockedColorNoHighlight;

    [SerializeField]
    private Color LocekdColorWithHighlight;


    [SerializeField]
    private Image lockBadge;

    [SerializeField]
    private Image newBadge;

    [SerializeField]
    private GameObject deleteButtonForCreatedMandala;

    [SerializeField]
    private GameObject thumbImage;

    [SerializeField]
    private GameObject waitImage;

    public string ColoringPageName
    {
        get
        {
            return this.coloringPageName;
        }
        set
        {
            this.coloringPageName = value;
        }
    }

    public bool IsColoringPage
    {
        get
        {
            return this.isColoringPage;
        }
        set
        {
            this.isColoringPage = value;
        }
    }

    public bool IsSavedDrawing
    {
        get
        {
            return this.isSavedDrawing;
        }
        set
        {
            this.isSavedDrawing = value;
        }
    }

    public bool IsMysteryColoringPage
    {
        get
        {
            return this.isMysteryColoringPage;
        }
        set
        {
            this.isMysteryColoringPage = value;
        }
    }

    public bool IsCreatedMandala
    {
        get
        {
            return this.isCreatedMandala;
        }
        set
        {
            this.isCreatedMandala = value;
        }
    }

    public bool IsLocked
    {
        get
        {
            return this.islocked;
        }
        set
        {
            this.islocked = value;
            // lockBadge must be assigned, or setting the property fails.
            this.lockBadge.gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// Simple themes swap the thumbnail for a wait image, while other themes tint the tile's own
    /// Image. ResetClick undoes each of these.
    /// </summary>
    public void ShowClick()
    {
        if (SettingsTheme.IsSimpleTheme)
        {
            thumbImage.SetActive(false);
            waitImage.SetActive(true);

        }
        else
        {
            // Requires an Image component on the same GameObject.
            gameObject.GetComponent<Image>().color = this.ClickedBackColor;
        }
    }

    public void ResetClick()
    {
        if (SettingsTheme.IsSimpleTheme)
        {
            thumbImage.SetActive(true);
            waitImage.SetActive(false);

        }
        else
        {
            gameObject.GetComponent<Image>().color = this.InactiveBackColor;
        }
    }

    public void DeleteDrawing()
    {
        activeThumbnail = this;
        PopupManager.instance.OpenPopup(PopupType.DeleteDrawingFromGallery);
    }

    public void DeleteCreatedMandala()
    {
        activeThumbnail = this;
        PopupManager.instance.OpenPopup(PopupType.DeleteCreatedMandala);
    }

    public void ShareDrawing()
    {
        activeThumbnail = this;
        PopupManager.instance.OpenPopup(PopupType.ShareFromGallery);
    }

    /// <summary>
    /// Only switches the button on, for created mandalas that are not saved drawings. It never
    /// hides it, so reused tiles keep an already shown button.
    /// </summary>
    public void SetDeleteButtonForCreatedMandala()
    {
        if (this.isCreatedMandala &&  !this.isSavedDrawing)
        {
            this.deleteButtonForCreatedMandala.SetActive(true);
        }
    }
}
