using System.IO;
using UnityEngine;

namespace Kitty.Utils
{
    /// <summary>Debug helpers that reset the game: drop the gs local cache, quit the app.</summary>
    public static class GameUtils
    {
        private static readonly string[] GS_CACHE_FILES = { "gsFileStore.json", "gsFileStore.new", "gsFileStore.bck" };

        /// <summary>Deletes the gs file store (the player's cached state) so that the next start begins afresh.</summary>
        public static void KillGSCache()
        {
            foreach (string fileName in GS_CACHE_FILES)
            {
                string path = Path.Combine(Application.persistentDataPath ?? string.Empty, fileName);
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
        }

        public static void KillApp()
        {
            Application.Quit();
        }
    }
}
