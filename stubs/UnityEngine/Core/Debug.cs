// Stand-in for Unity's UnityEngine.Debug and LogType: log lines to Console.Out with a level prefix, and to Host.LogWritten.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        private static readonly object s_Lock = new object();

        public static bool isDebugBuild
        {
            // Always true in this stub, while Unity gives false in a player built without the
            // Development Build option.
            get { return true; }
        }

        public static void Log(object message)
        {
            Write(LogType.Log, message);
        }

        /// <summary>
        /// The context argument is dropped here and in the other context overloads, while Unity
        /// uses it to point at the object in the editor when the entry is selected.
        /// </summary>
        public static void Log(object message, Object context)
        {
            Write(LogType.Log, message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write(LogType.Log, string.Format(format, args));
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message);
        }

        public static void LogWarning(object message, Object context)
        {
            Write(LogType.Warning, message);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message);
        }

        public static void LogError(object message, Object context)
        {
            Write(LogType.Error, message);
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception);
        }

        public static void LogException(Exception exception, Object context)
        {
            Write(LogType.Exception, exception);
        }

        /// <summary>Pauses the editor; there is none.</summary>
        public static void Break()
        {
        }

        private static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            lock (s_Lock)
            {
                if (Host.EchoLogToConsole)
                {
                    Console.Out.WriteLine("[" + type + "] " + text);
                }
                Host.RaiseLogWritten(type, text);
            }
        }
    }
}
