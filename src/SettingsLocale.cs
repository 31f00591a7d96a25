/*
 * instance finds the scene's SettingsLocale once and caches it. LanguageCode and ShareMessage read
 * Application.systemLanguage on every call. LocalizedSprites loads the resources of the language
 * code only on first access. setLocalizedPrice writes one price string into every assigned price
 * label.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The device language's settings: its code, the share message, the localized sprites (from
/// Resources/Localized/CODE, else Localized/en) and the price labels of the store popups.
/// </summary>
public class SettingsLocale : MonoBehaviour
{
    private static SettingsLocale _instance;

    [SerializeField]
    private Text[] priceTexts;

    private Object[] localizedSprites;

    public static SettingsLocale instance
    {
        get
        {
            if (_instance == null)
            {
                // FindObjectOfType returns null when no SettingsLocale is in the scene, and the
                // search then repeats on the next call.
                _instance = FindObjectOfType<SettingsLocale>();
            }
            return _instance;
        }
    }

    public static string LanguageCode
    {
        get
        {
            switch (Application.systemLanguage)
            {
                case SystemLanguage.Dutch: return "nl";
                case SystemLanguage.German: return "de";
                case SystemLanguage.French: return "fr";
                case SystemLanguage.Portuguese: return "pt";
                case SystemLanguage.Spanish: return "es";
                case SystemLanguage.Italian: return "it";
                case SystemLanguage.Russian: return "ru";
                case SystemLanguage.Chinese: return "zh";
                // Any language not listed above, SystemLanguage.Unknown included, gets "en".
                default: return "en";
            }
        }
    }

    public static string ShareMessage
    {
        get
        {
            switch (Application.systemLanguage)
            {
                case SystemLanguage.Dutch: return "Kijk wat ik heb ingekleurd! ";
                case SystemLanguage.German: return "Schau, was ich ausgemalt habe! ";
                // Only Dutch and German have their own message; every other language gets the
                // English one, with the same trailing space.
                default: return "Look what I colored! ";
            }
        }
    }

    public Object[] LocalizedSprites
    {
        get
        {
            if (localizedSprites == null)
            {
                localizedSprites = Resources.LoadAll("Localized/" + LanguageCode);
                // A code with no folder, or an empty one, yields an empty array, so "ru" without
                // Localized/ru falls back to English. The result is then cached even if it is
                // empty, because it is no longer null.
                if (localizedSprites.Length == 0)
                {
                    localizedSprites = Resources.LoadAll("Localized/en");
                }
            }
            return localizedSprites;
        }
    }

    public void setLocalizedPrice(string price)
    {
        foreach (Text priceText in priceTexts)
        {
            // Slots left empty in the inspector are skipped.
            if (priceText != null)
            {
                priceText.text = price;
            }
        }
    }
}
