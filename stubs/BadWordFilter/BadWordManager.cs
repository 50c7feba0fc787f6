// Stand-in for the Crosstales Bad Word Filter's BadWordManager: whole-word, case-insensitive matches against the word list in the
// Resources text asset "BadWords" (one word or phrase per line; blank lines and lines starting with '#' are skipped).
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Crosstales.BWF.Manager
{
    public static class BadWordManager
    {
        /// <summary>The Resources path of the word list.</summary>
        public const string WORD_LIST_ASSET = "BadWords";

        private static Regex matcher;
        private static bool loaded;

        /// <summary>The words read from the list (empty when there is no list).</summary>
        public static List<string> Words { get; private set; } = new List<string>();

        /// <summary>True when the text holds a listed word as a whole word. The stand-in has one list, so sources are not told apart.</summary>
        public static bool Contains(string text, params string[] sources)
        {
            Load();
            return matcher != null && !string.IsNullOrEmpty(text) && matcher.IsMatch(text);
        }

        /// <summary>The listed words found in the text, as they appear there.</summary>
        public static List<string> GetAll(string text, params string[] sources)
        {
            Load();
            if (matcher == null || string.IsNullOrEmpty(text))
            {
                return new List<string>();
            }
            return matcher.Matches(text).Cast<Match>().Select(m => m.Value).Distinct().ToList();
        }

        /// <summary>Reads the word list again (after the asset changed).</summary>
        public static void Reload()
        {
            loaded = false;
            Load();
        }

        private static void Load()
        {
            if (loaded)
            {
                return;
            }
            loaded = true;
            matcher = null;
            Words = new List<string>();

            TextAsset asset = Resources.Load<TextAsset>(WORD_LIST_ASSET);
            if (asset == null || string.IsNullOrEmpty(asset.text))
            {
                return;
            }
            Words = asset.text.Split('\n')
                .Select(line => line.Trim())
                .Where(line => line.Length > 0 && !line.StartsWith("#"))
                .Distinct()
                .ToList();
            if (Words.Count > 0)
            {
                string alternatives = string.Join("|", Words.Select(Regex.Escape));
                matcher = new Regex(@"(?<!\w)(?:" + alternatives + @")(?!\w)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            }
        }
    }
}
