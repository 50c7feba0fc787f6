/*
 * Each logger looks up its own level lazily: the static SetLevels replaces the shared level table
 * and bumps a version counter, and the Level getter recomputes from that table only when the
 * logger's saved version no longer matches. Loggers made before or after SetLevels both pick up
 * the newest table on their next message. Write drops messages below the level, then builds the
 * line and picks the Unity call by level.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace gs.log
{
    /// <summary>
    /// A named logger (the name is usually a class's full name). Its level comes from the levels given to
    /// GS.Debug(DebugFlags.LOGGING, levels): the longest key that is the name or a dotted prefix of it
    /// ("Kitty.State" covers "Kitty.State.OfflineDeviceStateManager"), else ".default", else INFO.
    /// Messages are printed through UnityEngine.Debug: Debug and Info with Log, Warn with LogWarning, Error with
    /// LogError, as "[LEVEL] name: message". A message with arguments is a string.Format format.
    /// </summary>
    public class Logger
    {
        private const string DEFAULT_KEY = ".default";
        private const LogLevel DEFAULT_LEVEL = LogLevel.INFO;

        private static Dictionary<string, LogLevel> levels = new Dictionary<string, LogLevel>();
        /// <summary>
        /// Counts table replacements; every logger compares its cached version against this.
        /// </summary>
        private static int levelsVersion;

        private readonly string name;
        private LogLevel level;
        /// <summary>
        /// Starts at -1 so the first Level read always runs FindLevel, since levelsVersion starts
        /// at 0.
        /// </summary>
        private int levelVersion = -1;

        internal Logger(string name)
        {
            this.name = name ?? string.Empty;
        }

        public bool IsDebugEnabled { get { return IsLevelEnabled(LogLevel.DEBUG); } }

        public bool IsLevelEnabled(LogLevel messageLevel)
        {
            return messageLevel >= Level;
        }

        public void Debug(string format, params object[] args)
        {
            Write(LogLevel.DEBUG, format, args);
        }

        public void Info(string format, params object[] args)
        {
            Write(LogLevel.INFO, format, args);
        }

        public void Warn(string format, params object[] args)
        {
            Write(LogLevel.WARNING, format, args);
        }

        public void Error(string format, params object[] args)
        {
            Write(LogLevel.ERROR, format, args);
        }

        /// <summary>Sets the levels per logger name prefix; values are LogLevel or its number.</summary>
        internal static void SetLevels(IDictionary<string, object> config)
        {
            // A fresh table replaces the old one, so any prefix missing from the new config loses
            // its level.
            Dictionary<string, LogLevel> newLevels = new Dictionary<string, LogLevel>();
            if (config != null)
            {
                foreach (KeyValuePair<string, object> kvp in config)
                {
                    LogLevel configured;
                    // LogLevel must be tested before IConvertible, because a boxed enum is
                    // IConvertible too.
                    if (kvp.Value is LogLevel)
                    {
                        configured = (LogLevel)kvp.Value;
                    }
                    else if (kvp.Value is string)
                    {
                        // Parsing ignores case and also takes numeric text, so "warning" and "2"
                        // both give WARNING; text that fails to parse is skipped.
                        if (!Enum.TryParse((string)kvp.Value, true, out configured))
                        {
                            continue;
                        }
                    }
                    else if (kvp.Value is IConvertible)
                    {
                        // The number is cast without a range check; 9, for example, is above
                        // ERROR, so that logger prints nothing.
                        configured = (LogLevel)Convert.ToInt32(kvp.Value, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        continue;
                    }
                    newLevels[kvp.Key] = configured;
                }
            }
            levels = newLevels;
            levelsVersion++;
        }

        private LogLevel Level
        {
            get
            {
                // Recomputes only after a SetLevels call since the last read.
                if (levelVersion != levelsVersion)
                {
                    level = FindLevel(name);
                    levelVersion = levelsVersion;
                }
                return level;
            }
        }

        private static LogLevel FindLevel(string loggerName)
        {
            string key = loggerName;
            // For "Kitty.State.OfflineDeviceStateManager" the keys tried are that name,
            // "Kitty.State", then "Kitty". An empty name skips the loop.
            while (key.Length > 0)
            {
                LogLevel found;
                if (levels.TryGetValue(key, out found))
                {
                    return found;
                }
                int dot = key.LastIndexOf('.');
                // A dot at index 0 (as in ".x") ends the walk rather than trying an empty key.
                key = dot > 0 ? key.Substring(0, dot) : string.Empty;
            }
            LogLevel fallback;
            return levels.TryGetValue(DEFAULT_KEY, out fallback) ? fallback : DEFAULT_LEVEL;
        }

        private void Write(LogLevel messageLevel, string format, object[] args)
        {
            if (!IsLevelEnabled(messageLevel))
            {
                return;
            }
            // The enum prints by name, giving for example "[WARNING] Kitty.State: text".
            string message = "[" + messageLevel + "] " + name + ": " + Format(format, args);
            switch (messageLevel)
            {
                case LogLevel.ERROR:
                    UnityEngine.Debug.LogError(message);
                    break;
                case LogLevel.WARNING:
                    UnityEngine.Debug.LogWarning(message);
                    break;
                // DEBUG, INFO and any unnamed level all go to Debug.Log.
                default:
                    UnityEngine.Debug.Log(message);
                    break;
            }
        }

        private static string Format(string format, object[] args)
        {
            // Without arguments the text is not formatted, so braces in a plain message print as
            // written.
            if (args == null || args.Length == 0)
            {
                return format;
            }
            try
            {
                return string.Format(CultureInfo.InvariantCulture, format ?? string.Empty, args);
            }
            catch (FormatException)
            {
                // A bad format still keeps the message: the raw format is printed, then the
                // arguments joined by commas.
                return format + " " + string.Join(", ", Array.ConvertAll(args, a => a == null ? "null" : a.ToString()));
            }
        }
    }
}
