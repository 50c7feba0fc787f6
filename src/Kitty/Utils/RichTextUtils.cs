/*
 * Builds localized rich-text strings for timers, cooldowns and get-now prices. Each helper formats
 * its value and puts it into a placeholder dictionary. It then passes that dictionary and one of
 * the template keys below to LocalizationUtils.Get.
 */
using System.Collections.Generic;
using Kitty.Managers;
using UnityEngine;

namespace Kitty.Utils
{
    public static class RichTextUtils
    {
        /// <summary>
        /// Template keys for LocalizationUtils.Get. Within this class, only the timer, cooldown and
        /// get-now keys are used.
        /// </summary>
        public const string VALUE_ICON = "value_icon";
        public const string ICON_VALUE = "icon_value";
        public const string XP_SOFT_REWARD = "xp-soft-reward";
        public const string START_NOW_VALUE_ICON = "start-now-value-icon";
        public const string FINISH_NOW_VALUE_ICON = "finish-now-value-icon";
        public const string GET_NOW_VALUE_ICON = "get-now-value-icon";
        public const string RUSH_VALUE_ICON = "rush-value-icon";
        public const string TIMER_ICON_VALUE = "timer-icon-value";
        public const string TIMER_ICON_VALUE_COLORIZABLE = "timer-icon-value-colorizable";
        public const string COOLDOWN_ICON_VALUE = "cooldown-icon-value";

        public static string TimerString(System.TimeSpan baseTimeSpan)
        {
            // The duration is first formatted through its own localized key, then passed as
            // {VALUE}.
            var valueString = LocalizationUtils.Get("(countdown_timer_dynamic_2fig)", baseTimeSpan);
            var args = new Dictionary<string, string>
            {
                {"{VALUE}", valueString},
            };
            return LocalizationUtils.Get(TIMER_ICON_VALUE, args);
        }

        /// <summary>
        /// Works like the plain timer but adds {COLOR}. ColorUtility.ToHtmlStringRGBA gives eight
        /// hex digits without '#', so opaque red (255,0,0,255) becomes "FF0000FF".
        /// </summary>
        public static string TimerString(System.TimeSpan baseTimeSpan, Color32 timerIconColor)
        {
            var valueString = LocalizationUtils.Get("(countdown_timer_dynamic_2fig)", baseTimeSpan);
            var args = new Dictionary<string, string>
            {
                {"{VALUE}", valueString},
                {"{COLOR}", ColorUtility.ToHtmlStringRGBA(timerIconColor)}
            };
            return LocalizationUtils.Get(TIMER_ICON_VALUE_COLORIZABLE, args);
        }

        public static string CooldownString(System.TimeSpan baseTimeSpan)
        {
            var valueString = LocalizationUtils.Get("(countdown_timer_dynamic_2fig)", baseTimeSpan);
            var args = new Dictionary<string, string>
            {
                {"{VALUE}", valueString},
            };
            return LocalizationUtils.Get(COOLDOWN_ICON_VALUE, args);
        }

        /// <summary>
        /// The icon asset id of currencyType's item definition is passed as {ICON}.
        /// </summary>
        public static string GetItNowValueIcon(string currencyType,long amount)
        {
            string iconAssetId = ItemManager.GetItemDef(currencyType).IconAssetId;

            // The arguments go in as Dictionary<string, object>. This lets amount be passed as a
            // long rather than turned into a string, as the timer helpers do.
            var newString =  LocalizationUtils.Get(GET_NOW_VALUE_ICON, (Dictionary<string, object>)gs.data.Data.Obj
           (
               "{ICON}", iconAssetId,
               "{VALUE}", amount

           ));

            return newString;
        }

    }
}
