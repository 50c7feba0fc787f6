// Stand-in for I2 Localization's LocalizationManager and ScriptLocalization (I2.Loc): translations read from the Resources text asset
// "I2Languages". Its format (JSON):
//   {
//     "languages": [ { "name": "English", "code": "en" }, { "name": "French", "code": "fr" } ],
//     "terms": { "some-term": { "en": "Some text", "fr": "Du texte" }, ... }
//   }
// The first language is the starting one, until one is chosen: the chosen language is kept in the player prefs (key "I2 Language")
// for the next start, as I2 keeps it. A term that is missing, or has no text for the current language, translates to null
// (as I2's GetTranslation does); the game's LocalizationUtils then shows the term itself.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        public delegate void OnLocalizeCallback();

        /// <summary>The Resources path of the translations.</summary>
        public const string LANGUAGES_ASSET = "I2Languages";

        /// <summary>The player prefs key of the chosen language.</summary>
        public const string LANGUAGE_PREF = "I2 Language";

        private static readonly List<KeyValuePair<string, string>> languages = new List<KeyValuePair<string, string>>();
        private static readonly Dictionary<string, Dictionary<string, string>> terms = new Dictionary<string, Dictionary<string, string>>();
        private static bool loaded;
        private static string currentLanguage = string.Empty;
        private static string currentLanguageCode = string.Empty;

        /// <summary>Raised after the current language changed.</summary>
        public static event OnLocalizeCallback OnLocalizeEvent;

        /// <summary>When set, every translation comes back marked "[...]", so that localized labels can be told from others.</summary>
        public static bool MangleLocalizedLabels;

        /// <summary>The current language's name; setting a name that the data does not list is ignored.</summary>
        public static string CurrentLanguage
        {
            get
            {
                Load();
                return currentLanguage;
            }
            set
            {
                Load();
                int index = languages.FindIndex(l => l.Key == value);
                if (index >= 0)
                {
                    SetLanguage(index);
                }
            }
        }

        /// <summary>The current language's code; setting a code that the data does not list is ignored.</summary>
        public static string CurrentLanguageCode
        {
            get
            {
                Load();
                return currentLanguageCode;
            }
            set
            {
                Load();
                int index = languages.FindIndex(l => l.Value == value);
                if (index >= 0)
                {
                    SetLanguage(index);
                }
            }
        }

        public static List<string> GetAllLanguages()
        {
            Load();
            return languages.Select(l => l.Key).ToList();
        }

        public static List<string> GetAllLanguagesCode()
        {
            Load();
            return languages.Select(l => l.Value).ToList();
        }

        public static bool HasLanguage(string language)
        {
            Load();
            return languages.Any(l => l.Key == language);
        }

        /// <summary>The code of a listed language, or an empty string.</summary>
        public static string GetLanguageCode(string language)
        {
            Load();
            return languages.Where(l => l.Key == language).Select(l => l.Value).FirstOrDefault() ?? string.Empty;
        }

        /// <summary>The name of the language with that code, or null.</summary>
        public static string GetLanguageFromCode(string code)
        {
            Load();
            return languages.Where(l => l.Value == code).Select(l => l.Key).FirstOrDefault();
        }

        public static List<string> GetTermsList()
        {
            Load();
            return terms.Keys.ToList();
        }

        /// <summary>The term's text in the current language, or null when the term or its text is missing.</summary>
        public static string GetTranslation(string Term)
        {
            return GetTermTranslation(Term);
        }

        public static string GetTermTranslation(string Term)
        {
            Load();
            Dictionary<string, string> texts;
            string text;
            if (Term == null || !terms.TryGetValue(Term, out texts) || !texts.TryGetValue(currentLanguageCode, out text))
            {
                return null;
            }
            return MangleLocalizedLabels ? "[" + text + "]" : text;
        }

        /// <summary>Reads the translations again (after the asset changed), keeping the current language if still listed.</summary>
        public static void Reload()
        {
            string code = currentLanguageCode;
            loaded = false;
            Load();
            int index = languages.FindIndex(l => l.Value == code);
            if (index >= 0)
            {
                SetLanguage(index);
            }
        }

        private static void SetLanguage(int index)
        {
            bool changed = currentLanguageCode != languages[index].Value;
            currentLanguage = languages[index].Key;
            currentLanguageCode = languages[index].Value;
            PlayerPrefs.SetString(LANGUAGE_PREF, currentLanguage);
            if (changed && OnLocalizeEvent != null)
            {
                OnLocalizeEvent();
            }
        }

        private static void Load()
        {
            if (loaded)
            {
                return;
            }
            loaded = true;
            languages.Clear();
            terms.Clear();
            currentLanguage = string.Empty;
            currentLanguageCode = string.Empty;

            TextAsset asset = Resources.Load<TextAsset>(LANGUAGES_ASSET);
            if (asset == null || string.IsNullOrEmpty(asset.text))
            {
                Debug.LogWarning("I2 Localization: no Resources text asset '" + LANGUAGES_ASSET + "'; every term is missing.");
                return;
            }
            JObject data = JObject.Parse(asset.text);
            foreach (JToken language in (data["languages"] as JArray) ?? new JArray())
            {
                languages.Add(new KeyValuePair<string, string>((string)language["name"], (string)language["code"]));
            }
            foreach (JProperty term in ((data["terms"] as JObject) ?? new JObject()).Properties())
            {
                terms[term.Name] = ((JObject)term.Value).Properties().ToDictionary(p => p.Name, p => (string)p.Value);
            }
            if (languages.Count > 0)
            {
                string chosen = PlayerPrefs.GetString(LANGUAGE_PREF, string.Empty);
                KeyValuePair<string, string> language = languages.FirstOrDefault(l => l.Key == chosen);
                currentLanguage = language.Key ?? languages[0].Key;
                currentLanguageCode = language.Value ?? languages[0].Value;
            }
        }
    }

    public static class ScriptLocalization
    {
        /// <summary>The term's text in the current language, or null when it is missing.</summary>
        public static string Get(string Term)
        {
            return LocalizationManager.GetTranslation(Term);
        }
    }
}
