using System.Collections.Generic;
using I2.Loc;
using Kitty.Utils;

namespace Kitty.Managers
{
    /// <summary>
    /// The languages the game is translated into (the I2 Localization sources' languages), as the clan screens
    /// offer them for a clan's language: their codes, and a language's name in the player's language (the term
    /// "language-&lt;code&gt;", else the language's own name).
    /// </summary>
    public class KittyLocalizationManager
    {
        private const string LANGUAGE_NAME_TERM_FORMAT = "language-{0}";

        private static KittyLocalizationManager instance;

        public static KittyLocalizationManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new KittyLocalizationManager();
                }
                return instance;
            }
        }

        public List<string> GetSupportedLanguageCodes()
        {
            return LocalizationManager.GetAllLanguagesCode();
        }

        public string GetLocalizedLanguageName(string languageCode)
        {
            if (string.IsNullOrEmpty(languageCode))
            {
                return string.Empty;
            }
            string term = string.Format(LANGUAGE_NAME_TERM_FORMAT, languageCode);
            if (LocalizationUtils.Has(term))
            {
                return LocalizationUtils.Get(term);
            }
            string language = LocalizationManager.GetLanguageFromCode(languageCode);
            return string.IsNullOrEmpty(language) ? languageCode : language;
        }
    }
}
