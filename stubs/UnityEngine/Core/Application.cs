// Stand-in for Unity's UnityEngine.Application: a player (not the editor) that is playing, with the paths and values the host sets.
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>The folder set by Host.SetPersistentDataPath; until then a folder under the system's temp folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (Host.s_PersistentDataPath == null)
                {
                    Host.s_PersistentDataPath = Path.Combine(Path.GetTempPath(), "UnityStandIn", "persistent");
                    Directory.CreateDirectory(Host.s_PersistentDataPath);
                }
                return Host.s_PersistentDataPath;
            }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static RuntimePlatform platform
        {
            get { return Host.Platform; }
        }

        public static string version
        {
            get { return Host.Version; }
        }

        /// <summary>Asks the host to quit (Host.QuitRequested); the process goes on until the host stops.</summary>
        public static void Quit()
        {
            Host.QuitRequested = true;
        }

        /// <summary>No browser: the URL is logged.</summary>
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }
    }
}
