using System.Globalization;
using UnityEngine;

/// <summary>
/// Picks the game language ("EN" or "RU", the languages Strings has): the one the player chose in
/// the settings, saved in PlayerPrefs, else the system's UI language, else English.
/// </summary>
public class LanguageDetector
{
    private const string PP_LANGUAGE = "preferred_language";
    private const string EN = "EN";
    private const string RU = "RU";

    public string Detect()
    {
        if (PlayerPrefs.HasKey(PP_LANGUAGE))
        {
            var preferred = PlayerPrefs.GetString(PP_LANGUAGE).ToUpperInvariant();
            if (preferred == EN || preferred == RU)
            {
                return preferred;
            }
        }
        return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ru" ? RU : EN;
    }

    public void SetPrefferedLanguage(string language)
    {
        PlayerPrefs.SetString(PP_LANGUAGE, language);
        PlayerPrefs.Save();
    }
}
