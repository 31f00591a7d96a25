using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One popup of the scene. At most one popup is open at a time; CurrentlyOpenPopup says which.
/// </summary>
public class PopupScreen : MonoBehaviour
{
    public static PopupType CurrentlyOpenPopup = PopupType.none;

    [SerializeField]
    private PopupType popupType;

    /// <summary>
    /// The popup's message, for popups that show a text.
    /// </summary>
    [SerializeField]
    private Text messageText;

    public PopupType Type
    {
        get { return popupType; }
    }

    public void Open(string message)
    {
        if (messageText != null && message != null)
        {
            messageText.text = message;
        }
        gameObject.SetActive(true);
        CurrentlyOpenPopup = popupType;
    }

    public void Close()
    {
        gameObject.SetActive(false);
        if (CurrentlyOpenPopup == popupType)
        {
            CurrentlyOpenPopup = PopupType.none;
        }
    }

    /// <summary>
    /// The popup's close and "later" buttons.
    /// </summary>
    public void OnCloseButton()
    {
        PopupManager.instance.ClosePopup(popupType);
    }

    /// <summary>
    /// A promo popup's "don't ask again" button.
    /// </summary>
    public void OnDontAskButton()
    {
        PopupManager.instance.SetDontAsk(popupType);
        PopupManager.instance.ClosePopup(popupType);
    }
}
