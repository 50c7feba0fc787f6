/*
 * Keeps every key and value in memory and writes the whole dictionary as one JSON file only on
 * Commit. Get, Set and Remove touch only the in-memory dictionary and the dirty flag. Commit
 * serializes everything, flushes a new file to disk, then swaps it in with two renames. The
 * constructor runs Load at once, so the three paths must be set before it. An IO or access error
 * in Commit is logged and reported through OnStorageLow instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using gs.data;
using gs.log;

namespace gs.store
{
    /// <summary>
    /// The Store kept in Application.persistentDataPath as gsFileStore.json, one JSON object of key → value.
    /// A commit writes gsFileStore.new, moves the current gsFileStore.json to gsFileStore.bck and the new file
    /// into its place, so that a crash at any moment leaves a whole file behind. Loading takes the first of
    /// .json, .new and .bck that reads as a JSON object.
    /// </summary>
    public class FileStore : Store
    {
        private const string FILE_NAME = "gsFileStore";

        private static readonly Logger logger = LoggerFactory.GetLogger<FileStore>();

        private readonly string jsonPath;
        private readonly string newPath;
        private readonly string backupPath;
        private Dictionary<string, object> values = new Dictionary<string, object>();
        private bool dirty;

        public event EventHandler OnStorageLow;

        public FileStore()
        {
            // With a null data path the three paths are bare file names, resolved against the
            // working directory; Commit then gets an empty directory name and skips
            // CreateDirectory.
            string directory = UnityEngine.Application.persistentDataPath ?? string.Empty;
            jsonPath = Path.Combine(directory, FILE_NAME + ".json");
            newPath = Path.Combine(directory, FILE_NAME + ".new");
            backupPath = Path.Combine(directory, FILE_NAME + ".bck");
            Load();
        }

        public object Get(string key)
        {
            object value;
            // A key stored with a null value and a missing key both give null.
            return values.TryGetValue(key, out value) ? value : null;
        }

        public void Set(string key, object value)
        {
            // Only the reference is kept; the value becomes JSON at the next Commit.
            values[key] = value;
            dirty = true;
        }

        public void Remove(string key)
        {
            if (values.Remove(key))
            {
                dirty = true;
            }
        }

        public void Commit()
        {
            if (!dirty)
            {
                return;
            }
            try
            {
                string directory = Path.GetDirectoryName(jsonPath);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                byte[] bytes = Encoding.UTF8.GetBytes(JSON.Stringify(values));
                using (FileStream stream = new FileStream(newPath, FileMode.Create, FileAccess.Write))
                {
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Flush(true);
                }
                // If a crash comes after this move and before the next, no .json exists and Load
                // falls back to .new, which is complete because it was flushed to disk above.
                if (File.Exists(jsonPath))
                {
                    File.Move(jsonPath, backupPath, true);
                }
                File.Move(newPath, jsonPath);
                // Cleared only after both renames succeed, so a failed commit leaves the store
                // dirty and the next Commit writes the whole dictionary again.
                dirty = false;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                logger.Error("Cannot write {0}: {1}", jsonPath, e.Message);
                EventHandler handler = OnStorageLow;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        private void Load()
        {
            foreach (string path in new[] { jsonPath, newPath, backupPath })
            {
                if (!File.Exists(path))
                {
                    continue;
                }
                Dictionary<string, object> loaded;
                try
                {
                    loaded = JSON.Parse(File.ReadAllText(path)) as Dictionary<string, object>;
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    logger.Warn("Cannot read {0}: {1}", path, e.Message);
                    continue;
                }
                if (loaded == null)
                {
                    logger.Warn("{0} is not a JSON object; skipped", path);
                    continue;
                }
                if (path != jsonPath)
                {
                    logger.Warn("Store recovered from {0}", path);
                }
                // When no file loads, values stays the empty initial dictionary and dirty stays
                // false, so nothing is written until a Set or a Remove of a present key.
                values = loaded;
                return;
            }
        }
    }
}
