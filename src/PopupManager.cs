using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Opens and closes the popups, shows notifications and the wait panel, and decides which promo
/// popup shows at a promo moment. A promo shows at most once a run, never after "don't ask again"
/// (kept in PlayerPrefs) and never once removed; back from the canvas one shows every third time.
/// </summary>
public class PopupManager : MonoBehaviour
{
    private static PopupManager _instance;

    [SerializeField]
    private PopupScreen[] popups;

    [SerializeField]
    private GameObject waitPanel;

    public delegate void AfterClosePopupDelegate();

    /// <summary>
    /// Runs after a popup closes.
    /// </summary>
    public AfterClosePopupDelegate afterClosePopup;

    private const int backToCanvasPromoInterval = 3;

    private readonly List<PopupType> removedPromos = new List<PopupType>();
    private readonly List<PopupType> shownPromos = new List<PopupType>();
    private int backToCanvasCount;

    public static PopupManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<PopupManager>();
            }
            return _instance;
        }
    }

    private PopupScreen getPopup(PopupType type)
    {
        foreach (PopupScreen popup in popups)
        {
            if (popup.Type == type)
            {
                return popup;
            }
        }
        return null;
    }

    public void OpenPopup(PopupType type)
    {
        OpenPopup(type, null);
    }

    private void OpenPopup(PopupType type, string message)
    {
        foreach (PopupScreen popup in popups)
        {
            if (popup.Type != type)
            {
                popup.Close();
            }
        }
        getPopup(type).Open(message);
    }

    public void ClosePopup(PopupType type)
    {
        PopupScreen popup = getPopup(type);
        if (popup != null && popup.gameObject.activeSelf)
        {
            popup.Close();
            if (afterClosePopup != null)
            {
                afterClosePopup();
            }
        }
    }

    public void CloseAllPopups()
    {
        foreach (PopupScreen popup in popups)
        {
            popup.Close();
        }
        PopupScreen.CurrentlyOpenPopup = PopupType.none;
        if (afterClosePopup != null)
        {
            afterClosePopup();
        }
    }

    public void ShowNotification(string message)
    {
        OpenPopup(PopupType.Notification, message);
    }

    public void ShowWait(bool show)
    {
        waitPanel.SetActive(show);
    }

    /// <summary>
    /// Back in the app after sharing, the wait panel that the share showed goes.
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        if (focus)
        {
            ShowWait(false);
        }
    }

    public void WaitForIAP(bool wait)
    {
        ShowWait(wait);
    }

    public void ShowIAPPopup(bool show)
    {
        if (show)
        {
            OpenPopup(PopupType.IAP);
        }
        else
        {
            ClosePopup(PopupType.IAP);
        }
    }

    /// <summary>
    /// The explanation of zooming shows once, the first time a canvas opens and keeps it on screen.
    /// </summary>
    public void ShowZoomExplain(bool show)
    {
        if (!show)
        {
            ClosePopup(PopupType.ZoomExplain);
        }
        else if (!PlayerPrefs.HasKey("zoomExplainShown"))
        {
            OpenPopup(PopupType.ZoomExplain);
            StartCoroutine(recordZoomExplainShown());
        }
    }

    /// <summary>
    /// Recorded as shown once it has been on screen a frame: a mystery page closes all popups in
    /// the frame it opens them.
    /// </summary>
    private IEnumerator recordZoomExplainShown()
    {
        yield return null;
        if (getPopup(PopupType.ZoomExplain).gameObject.activeSelf)
        {
            PlayerPrefs.SetInt("zoomExplainShown", 1);
        }
    }

    #region promos
    public void handlePromoPopupMoment(PromoMoment moment)
    {
        PopupType[] candidates;
        if (moment == PromoMoment.BackToCanvas)
        {
            backToCanvasCount++;
            if (backToCanvasCount % backToCanvasPromoInterval != 0)
            {
                return;
            }
            candidates = new PopupType[] { PopupType.NoAdsPromo, PopupType.FacebookShareApp, PopupType.ReviewPromo };
        }
        else
        {
            candidates = new PopupType[] { PopupType.ReviewPromo, PopupType.MoreAppsPromo };
        }
        // A promo never replaces an open popup, such as a failed save's notice.
        if (PopupScreen.CurrentlyOpenPopup != PopupType.none)
        {
            return;
        }

        foreach (PopupType promo in candidates)
        {
            if (IsPromoAvailable(promo) && !shownPromos.Contains(promo) && isPromoSuitable(promo))
            {
                shownPromos.Add(promo);
                OpenPopup(promo);
                Singleton<Tracking>.Instance.logPromoPopupEvent(promo.ToString());
                return;
            }
        }
    }

    private bool isPromoSuitable(PopupType promo)
    {
        switch (promo)
        {
            case PopupType.NoAdsPromo:
                return Singleton<AdvertisingManager>.Instance.ShowAds && Singleton<IapStore>.Instance.IsStoreAvailable();
            case PopupType.FacebookShareApp:
                return SocialManager.instance.FacebookInstalled;
            case PopupType.MoreAppsPromo:
                return Application.internetReachability != NetworkReachability.NotReachable;
            default:
                return true;
        }
    }

    public bool IsPromoAvailable(PopupType promo)
    {
        return !removedPromos.Contains(promo) && PlayerPrefs.GetInt("dontAsk" + promo) != 1;
    }

    public void RemovePromoFromAvailableList(PopupType promo)
    {
        if (!removedPromos.Contains(promo))
        {
            removedPromos.Add(promo);
        }
    }

    public void SetDontAsk(PopupType promo)
    {
        PlayerPrefs.SetInt("dontAsk" + promo, 1);
    }
    #endregion
}
