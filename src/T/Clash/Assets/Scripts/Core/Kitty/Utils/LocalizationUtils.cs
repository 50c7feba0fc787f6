/*
 * Wraps I2 Localization lookups with placeholder substitution and countdown formatting. Each Get
 * overload fetches the translated text for a key, returning the key itself when no translation
 * exists, then replaces placeholder substrings from the supplied pairs. The TimeSpan overload also
 * expands countdown tokens: each token maps to a formatter that builds text from per-unit
 * abbreviations through LocalizedTimeSpan and splices it in with ReplaceFirst. The quantity
 * overload picks a singular, plural or default key before the lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using gs.data;
using UnityEngine;
namespace Kitty.Utils
{
    public static class LocalizationUtils
    {
		
		private enum TimeUnit
		{
			Days,
			Hours,
			Minutes,
			Seconds
		}

	    /// <summary>
	    /// Localization keys for each unit's abbreviation; the number appears only where the
	    /// translated entry contains the {T_AMT} placeholder.
	    /// </summary>
	    private static readonly IDictionary<TimeUnit, string> TIME_ABBREVIATIONS_KEYS = new Dictionary<TimeUnit, string>
	    {
		    {TimeUnit.Days, "time-abbrev-days"},
		    {TimeUnit.Hours, "time-abbrev-hours"},
		    {TimeUnit.Minutes, "time-abbrev-minutes"},
		    {TimeUnit.Seconds, "time-abbrev-seconds"}
	    };

	    /// <summary>
	    /// Formats each TimeSpan component with its localized abbreviation. These are the component
	    /// properties, so hours run from 0 to 23 and minutes and seconds from 0 to 59.
	    /// </summary>
	    private class LocalizedTimeSpan
	    {
		    public TimeSpan TimeSpan { get; private set; }

		    public LocalizedTimeSpan(TimeSpan timespan)
		    {
			    TimeSpan = timespan;
		    }

		    public string Days {
			    get { return FormatUnit(TimeUnit.Days, TimeSpan.Days); }
		    }

		    public string Hours {
			    get { return FormatUnit(TimeUnit.Hours, TimeSpan.Hours); }
		    }

		    public string Minutes {
			    get { return FormatUnit(TimeUnit.Minutes, TimeSpan.Minutes); }
		    }

		    public string Seconds {
			    get { return FormatUnit(TimeUnit.Seconds, TimeSpan.Seconds); }
		    }

		    private string FormatUnit(TimeUnit unit, object amount)
		    {
			    var locFormat = TIME_ABBREVIATIONS_KEYS[unit];
			    // The {T_AMT} placeholder in the translation becomes the format item {0:0}, and
			    // string.Format then inserts the amount. For an entry "{T_AMT}h" and 5 hours:
			    // "{T_AMT}h" -> "{0:0}h" -> "5h". A missing translation returns the key, which has
			    // no format items and passes through unchanged.
			    var formatData = (Dictionary<string, object>)Data.Obj(TIME_ABBREV_AMT_REPLACEMENT, "{0:0}");
			    var garbage = Get(locFormat, formatData);

			    var args = new[] { amount };

			    return string.Format(garbage, args);
		    }
	    }

	    private const string TIME_ABBREV_AMT_REPLACEMENT = "{T_AMT}";

        public static string GetLocale()
        {
			string androidLocaleString;

			// Reads the default locale through the Android Java API, so it depends on
			// AndroidJavaClass reaching java.util.Locale; a result such as "en_US" is returned as
			// "en-US".
			AndroidJavaClass localeClass = new AndroidJavaClass("java/util/Locale");
			AndroidJavaObject localeObject = localeClass.CallStatic<AndroidJavaObject>("getDefault");
			androidLocaleString = localeObject.Call<string>("toString");
			return androidLocaleString.Replace("_", "-");
        }

		public static string Get(string key, Dictionary<string, string> replacements = null)
		{
			string returnString = I2.Loc.ScriptLocalization.Get(key);
			// An empty or missing translation returns the key itself, and the replacements are
			// skipped.
			if (string.IsNullOrEmpty(returnString))
			{
				return key;
			}

			if (replacements != null)
			{
                // Each pair replaces every occurrence, in the dictionary's enumeration order, so
                // text inserted by an earlier pair can be matched by a later key.
                foreach (string replacementKey in replacements.Keys){
    				returnString = returnString.Replace(replacementKey, replacements[replacementKey]);                    
                }
			}

			return returnString;
		}

		public static string Get<T>(string key, IEnumerable<KeyValuePair<string, T>> replacements)
		{
			string returnString = I2.Loc.ScriptLocalization.Get(key);
			if (string.IsNullOrEmpty(returnString))
			{
				return key;
			}

			if (replacements != null)
			{
				foreach (var replacement in replacements)
				{
					// Values are converted with ToString, so numbers and other non-string values
					// can be passed directly.
					returnString = returnString.Replace(replacement.Key, replacement.Value.ToString());
				}
			}

			return returnString;
		}

		public static bool Has(string key)
		{
			var returnString = I2.Loc.ScriptLocalization.Get(key);
			return !string.IsNullOrEmpty(returnString);
		}
	    
	    /// <summary>
	    /// Countdown tokens a localized string may contain. The closing parenthesis keeps any one
	    /// of them from being a substring of another, so Contains matches only the intended token.
	    /// </summary>
	    public const string COUNTDOWN_DYNAMIC = "(countdown_timer_dynamic)";
	    public const string COUNTDOWN_DYNAMIC_EXPLICIT = "(countdown_timer_dynamic_explicit)";
	    public const string COUNTDOWN_DYNAMIC_2FIG = "(countdown_timer_dynamic_2fig)";
	    public const string COUNTDOWN_DYNAMIC_2FIG_TRIM = "(countdown_timer_dynamic_2fig_trim)";
	    private static readonly IDictionary<string, Func<string, TimeSpan, string, string>> COUNTDOWN_FUNCS =
		    new Dictionary<string, Func<string, TimeSpan, string, string>>
		    {
			    // Dynamic Timer based on time remaining
			    { COUNTDOWN_DYNAMIC, ReplaceCountdownDynamic },
			    // Dynamic Timer based on time remaining where we specify days, hours etc explictly, 0 values are left out
			    { COUNTDOWN_DYNAMIC_EXPLICIT, ReplaceCountdownDynamicExplicit },
			    // Dynamic Timer based on time remaining excluding seconds
			    { COUNTDOWN_DYNAMIC_2FIG, ReplaceCountdownDynamic2Fig },
			    // Dynamic 2Fig Timer based on time Trimm - removes end 0 portions
			    { COUNTDOWN_DYNAMIC_2FIG_TRIM, ReplaceCountdownDynamic2FigTrim },
		    };

		public static string Get(string key, TimeSpan timeRemaining, Dictionary<string, string> replacements = null)
		{
			key = Get(key, replacements);

			// Loops until no token remains. Each pass takes the first matching entry, and its
			// formatter replaces one occurrence, so a string with two tokens takes two passes.
			// Lookup and replacements happen first, so tokens may come from the translation or
			// from replacement values.
			while (COUNTDOWN_FUNCS.Any(funcKvp => key.Contains(funcKvp.Key)))
			{
				var countdownFunc = COUNTDOWN_FUNCS.First(funcKvp => key.Contains(funcKvp.Key));

				key = countdownFunc.Value(key, timeRemaining, countdownFunc.Key);
			}

			return key;
		}

		public static string ReplaceCountdownDynamic(string value, TimeSpan timeSpan, string replacementString)
		{
			var localizedTimeSpan = new LocalizedTimeSpan(timeSpan);

			// Shows every unit from the largest non-zero one downward, zeros included: 1 day 0 h 3
			// min 4 s gives all four parts, and 5 min 0 s gives minutes and seconds. A zero or
			// negative span falls through to seconds only.
			if (timeSpan.Days > 0)
	    		return ReplaceFirst(value, replacementString, string.Format("{0} {1} {2} {3}", localizedTimeSpan.Days, localizedTimeSpan.Hours, localizedTimeSpan.Minutes, localizedTimeSpan.Seconds));
	    	else if (timeSpan.Hours > 0)
	    		return ReplaceFirst(value, replacementString, string.Format("{0} {1} {2}", localizedTimeSpan.Hours, localizedTimeSpan.Minutes, localizedTimeSpan.Seconds));
	    	else if (timeSpan.Minutes > 0)
	    		return ReplaceFirst(value, replacementString, string.Format("{0} {1}", localizedTimeSpan.Minutes, localizedTimeSpan.Seconds));
	    	else
	    		return ReplaceFirst(value, replacementString, localizedTimeSpan.Seconds);
		}

	    public static string ReplaceCountdownDynamicExplicit(string value, TimeSpan timeSpan, string replacementString)
	    {
			var localizedTimeSpan = new LocalizedTimeSpan(timeSpan);
		    var components = new List<string>(4);

		    // Only non-zero components are kept, in order: 1 day 0 h 3 min 0 s gives the days and
		    // minutes parts joined by a space. A zero span gives an empty string, so the token is
		    // simply removed.
		    if (timeSpan.Days > 0)
			    components.Add(localizedTimeSpan.Days);
		    if (timeSpan.Hours > 0)
			    components.Add(localizedTimeSpan.Hours);
		    if (timeSpan.Minutes > 0)
			    components.Add(localizedTimeSpan.Minutes);
		    if (timeSpan.Seconds > 0)
			    components.Add(localizedTimeSpan.Seconds);

		    return ReplaceFirst(value, replacementString, string.Join(" ", components.ToArray()));
	    }

	    public static string ReplaceCountdownDynamic2Fig(string value, TimeSpan timeSpan, string replacementString)
		{
			var localizedTimeSpan = new LocalizedTimeSpan(timeSpan);

			// Shows the largest non-zero unit and the one just below it, even when that one is
			// zero: 2 h 0 min 30 s gives hours and "0" minutes and drops the seconds.
			if (timeSpan.Days > 0)
				return ReplaceFirst(value, replacementString, string.Format("{0} {1}", localizedTimeSpan.Days, localizedTimeSpan.Hours));
			else if (timeSpan.Hours > 0)
				return ReplaceFirst(value, replacementString, string.Format("{0} {1}", localizedTimeSpan.Hours, localizedTimeSpan.Minutes));
			else if (timeSpan.Minutes > 0)
				return ReplaceFirst(value, replacementString, string.Format("{0} {1}", localizedTimeSpan.Minutes, localizedTimeSpan.Seconds));
			else
				return ReplaceFirst(value, replacementString, localizedTimeSpan.Seconds);
		}

		public static string ReplaceCountdownDynamic2FigTrim(string value, TimeSpan timeSpan, string replacementString)
		{
			var localizedTimeSpan = new LocalizedTimeSpan(timeSpan);

			// Like the two-figure form, but the second part is left out when it is zero: 3 days 0
			// h gives only the days part, while 3 days 4 h gives both.
			if (timeSpan.Days > 0)
				return ReplaceFirst(value, replacementString, string.Format("{0}{1}", localizedTimeSpan.Days, timeSpan.Hours > 0 ? " " + localizedTimeSpan.Hours : ""));
			else if (timeSpan.Hours > 0)
				return ReplaceFirst(value, replacementString, string.Format("{0}{1}", localizedTimeSpan.Hours, timeSpan.Minutes > 0 ? " " + localizedTimeSpan.Minutes : ""));
			else if (timeSpan.Minutes > 0)
				return ReplaceFirst(value, replacementString, string.Format("{0}{1}", localizedTimeSpan.Minutes, timeSpan.Seconds > 0 ? " " + localizedTimeSpan.Seconds : ""));
			else
				return ReplaceFirst(value, replacementString, localizedTimeSpan.Seconds);
		}

	    public static string ReplaceFirst(string text, string search, string replace)
	    {
	    	// Only the first occurrence is replaced, and the text comes back unchanged when the
	    	// search string is absent.
	    	int pos = text.IndexOf(search, StringComparison.InvariantCulture);
	    	if (pos < 0)
	    	{
	    		return text;
	    	}
	    	return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
	    }

		public static string Get(string value, string numerator, string denominator)
		{
			// Fills the {NUMERATOR} and {DENOMINATOR} placeholders, e.g.
			// "{NUMERATOR}/{DENOMINATOR}" with "3" and "10" gives "3/10". Concatenating with ""
			// turns a null argument into an empty string.
			return Get(value, new Dictionary<string, string>() {{"{NUMERATOR}", "" + numerator}, {"{DENOMINATOR}", "" + denominator}});
		}

		/// <summary>
		/// There are requirements for localized strings to depended on their quantity values. 
		/// e.g. 1 item + Singular, 4 items + plural.
		/// In order to do this you you need to create a key for each prefixed by the key prefix and postfixed
		/// in some combination of "keyPrefix"-"quantity"-"postfix".
		/// This method facilitates this. You will need to register the full key in your definition sheet.
		/// The fallbackKey is the lowest fallback if not found against singular and plural postfixes.
		/// </summary>
		/// <param name="quantity">
		/// Quantity of items.
		/// </param>
		/// <param name="keyPrefix">
		/// Key prefix.
		/// </param>
		/// <param name="singularPostfix">
		/// Singular postfix.
		/// </param>
		/// <param name="pluralPostfix">
		/// Plural postfix.
		/// </param>
		/// <param name="defaultPostfix">
		/// Default postfix.
		/// </param>
		public static string Get(int quantity, string keyPrefix, string singularPostfix, string pluralPostfix, string defaultPostfix, Dictionary<string, string> replacements = null)
		{
			string key = String.Empty;
			// Only exactly 1 counts as singular; 0 and negative quantities use the plural key. For
			// quantity 4, prefix "gem" and postfixes "one", "many" and "other", the lookup tries
			// "gem-many" and then falls back to "gem-other". If that is missing too, Get returns
			// the string "gem-other" itself.
			if (quantity == 1)
			{
				key = String.Format("{0}-{1}", keyPrefix, singularPostfix);
			}
			else
			{
				key = String.Format("{0}-{1}", keyPrefix, pluralPostfix);
			}

			if (!Has(key))
			{
				key = String.Format("{0}-{1}", keyPrefix, defaultPostfix);
			}

			return Get(key, replacements);
		}
    }
}
