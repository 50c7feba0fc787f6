// Stand-in for Unity's UnityEngine.Resources: assets read from the files under Host.ResourcesRoot (see Serialization/ViewLoader.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>A path (no extension) names the file "path.ext" under Host.ResourcesRoot: ".prefab" is a view (a
    /// GameObject asset, outside the scene), ".asset" a ScriptableObject in JSON, any other file a TextAsset. With no file,
    /// GameObject, TextAsset, ScriptableObject and Object give null; other engine asset types (textures, sprites, clips,
    /// materials...) give a blank placeholder named after the path, as the project ships no art. The same path gives
    /// the same object until Host.Reset.</summary>
    public static class Resources
    {
        private static readonly Dictionary<string, string> s_Files = new Dictionary<string, string>();
        private static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Object> s_Placeholders = new Dictionary<string, Object>();
        private static readonly HashSet<string> s_Loading = new HashSet<string>();

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Type type = systemTypeInstance ?? typeof(Object);
            string file = FindFile(path);
            if (file == null)
            {
                return Placeholder(path, type);
            }
            Object asset = LoadFile(path, file);
            if (!Object.IsAlive(asset))
            {
                return null;
            }
            if (type.IsInstanceOfType(asset))
            {
                return asset;
            }
            GameObject go = asset as GameObject;
            if (go != null && typeof(Component).IsAssignableFrom(type))
            {
                return go.GetComponent(type);
            }
            return null;
        }

        /// <summary>The asset is loaded when the request completes (next frame), or at once when its asset is read.</summary>
        public static ResourceRequest LoadAsync(string path)
        {
            return new ResourceRequest(path, typeof(Object));
        }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            return new ResourceRequest(path, type);
        }

        /// <summary>Nothing to unload; the operation completes on the next frame.</summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation(null);
        }

        internal static void ClearCache()
        {
            s_Files.Clear();
            s_Assets.Clear();
            s_Placeholders.Clear();
            s_Loading.Clear();
        }

        /// <summary>The file "path.ext" under Host.ResourcesRoot (an exact name first, then ignoring case), or null.
        /// When several match, ".prefab" comes first, then ".asset", then the others by name.</summary>
        internal static string FindFile(string path)
        {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(Host.ResourcesRoot))
            {
                return null;
            }
            string file;
            if (s_Files.TryGetValue(path, out file))
            {
                return file;
            }
            file = Search(path.Replace('\\', '/').Trim('/'));
            s_Files[path] = file;
            return file;
        }

        private static string Search(string relative)
        {
            int slash = relative.LastIndexOf('/');
            string name = relative.Substring(slash + 1);
            string dir = Host.ResourcesRoot;
            if (slash > 0)
            {
                foreach (string part in relative.Substring(0, slash).Split('/'))
                {
                    dir = FindEntry(Directory.Exists(dir) ? Directory.GetDirectories(dir) : new string[0], part, p => Path.GetFileName(p));
                    if (dir == null)
                    {
                        return null;
                    }
                }
            }
            if (!Directory.Exists(dir))
            {
                return null;
            }
            string[] files = Directory.GetFiles(dir)
                .Where(f => !f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase) && !f.EndsWith(".cs", StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => Rank(f)).ThenBy(f => f, StringComparer.Ordinal)
                .ToArray();
            return FindEntry(files, name, p => Path.GetFileNameWithoutExtension(p));
        }

        private static int Rank(string file)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            return ext == ".prefab" ? 0 : ext == ".asset" ? 1 : 2;
        }

        private static string FindEntry(string[] entries, string name, Func<string, string> key)
        {
            return entries.FirstOrDefault(e => string.Equals(key(e), name, StringComparison.Ordinal))
                ?? entries.FirstOrDefault(e => string.Equals(key(e), name, StringComparison.OrdinalIgnoreCase));
        }

        private static Object LoadFile(string path, string file)
        {
            Object asset;
            if (s_Assets.TryGetValue(file, out asset))
            {
                return asset;
            }
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (!s_Loading.Add(file))
            {
                Debug.LogError("Resources: '" + path + "' includes itself.");
                return null;
            }
            try
            {
                if (ext == ".prefab")
                {
                    asset = ViewLoader.LoadView(file, path);
                }
                else if (ext == ".asset")
                {
                    asset = ViewLoader.LoadScriptableObject(file, path);
                }
                else
                {
                    // Every extension other than ".prefab" and ".asset" is read as text here, so
                    // an image or audio file becomes a TextAsset, whereas Unity imports such files
                    // as textures or clips. Load with typeof(Texture2D) on such a file then gives
                    // null, because the TextAsset fails the type check and is not a GameObject.
                    // The blank placeholder is only made when no file matches at all.
                    asset = new TextAsset(File.ReadAllText(file));
                    asset.name = Path.GetFileNameWithoutExtension(file);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Resources: cannot load '" + path + "' from " + file + ": " + e.Message);
                asset = null;
            }
            finally
            {
                s_Loading.Remove(file);
            }
            if (asset != null)
            {
                s_Assets[file] = asset;
            }
            return asset;
        }

        private static Object Placeholder(string path, Type type)
        {
            if (type.Assembly != typeof(Object).Assembly || type.IsAbstract || typeof(Component).IsAssignableFrom(type)
                || type == typeof(Object) || type == typeof(GameObject) || type == typeof(TextAsset) || type == typeof(ScriptableObject))
            {
                return null;
            }
            string key = path + "|" + type.FullName;
            Object placeholder;
            if (s_Placeholders.TryGetValue(key, out placeholder))
            {
                return placeholder;
            }
            try
            {
                placeholder = typeof(ScriptableObject).IsAssignableFrom(type)
                    ? ScriptableObject.CreateInstance(type)
                    : (Object)Activator.CreateInstance(type, true);
            }
            catch (Exception e)
            {
                Debug.LogError("Resources: no placeholder of type " + type.FullName + " for '" + path + "': " + e.Message);
                return null;
            }
            int slash = path.LastIndexOf('/');
            placeholder.name = path.Substring(slash + 1);
            s_Placeholders[key] = placeholder;
            return placeholder;
        }
    }
}
