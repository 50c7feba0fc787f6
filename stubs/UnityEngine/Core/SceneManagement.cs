// Stand-in for Unity's UnityEngine.SceneManagement: scenes built from the view Resources "Scenes/<name>", and sceneLoaded.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        private readonly int m_Handle;

        internal Scene(int handle)
        {
            m_Handle = handle;
        }

        internal SceneManager.SceneRecord Record
        {
            get { return SceneManager.Find(m_Handle); }
        }

        public string name
        {
            get { return Record?.Name; }
        }

        public bool isLoaded
        {
            get { return Record != null && Record.Loaded; }
        }

        public bool IsValid()
        {
            return Record != null;
        }
    }

    public static class SceneManager
    {
        internal const string ScenesFolder = "Scenes/";

        internal sealed class SceneRecord
        {
            public int Handle;
            public string Name;
            public bool Loaded;
            public readonly List<GameObject> Roots = new List<GameObject>();
        }

        private static readonly List<SceneRecord> s_Scenes = new List<SceneRecord>();
        private static int s_NextHandle;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static SceneRecord Find(int handle)
        {
            return s_Scenes.Find(s => s.Handle == handle);
        }

        /// <summary>The scene of that name being loaded or loaded, or an invalid scene.</summary>
        public static Scene GetSceneByName(string name)
        {
            SceneRecord record = s_Scenes.Find(s => s.Name == name);
            return new Scene(record != null ? record.Handle : 0);
        }

        /// <summary>On the next frame, Single mode destroys the scene's objects (but those marked DontDestroyOnLoad), then the copy of the view
        /// "Scenes/<name>" is added to the scene (Awake/OnEnable) and sceneLoaded is raised. Null when there is no such view.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (Resources.FindFile(ScenesFolder + sceneName) == null)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            SceneRecord record = new SceneRecord { Handle = ++s_NextHandle, Name = sceneName };
            s_Scenes.Add(record);
            return new AsyncOperation(() => Load(record, mode));
        }

        private static void Load(SceneRecord record, LoadSceneMode mode)
        {
            if (!s_Scenes.Contains(record))
            {
                return;
            }
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject root in Host.SceneRoots())
                {
                    if (!root.m_DontDestroyOnLoad)
                    {
                        Object.DestroyImmediate(root);
                    }
                }
                s_Scenes.RemoveAll(s => s != record);
            }
            GameObject view = Resources.Load<GameObject>(ScenesFolder + record.Name);
            if (view != null)
            {
                GameObject root = (GameObject)Object.Instantiate(view);
                root.name = view.name;
                record.Roots.Add(root);
            }
            record.Loaded = true;
            UnityAction<Scene, LoadSceneMode> handler = sceneLoaded;
            if (handler != null)
            {
                handler(new Scene(record.Handle), mode);
            }
        }

        /// <summary>On the next frame, destroys the scene's root objects and forgets the scene.</summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            SceneRecord record = s_Scenes.Find(s => s.Name == sceneName && s.Loaded);
            if (record == null)
            {
                throw new ArgumentException("Scene to unload is invalid");
            }
            // Unity refuses to unload the only loaded scene and returns null; this stub has no
            // such check and destroys that scene's roots and forgets it like any other.
            return new AsyncOperation(() =>
            {
                foreach (GameObject root in record.Roots)
                {
                    Object.DestroyImmediate(root);
                }
                record.Loaded = false;
                s_Scenes.Remove(record);
            });
        }

        internal static void Reset()
        {
            s_Scenes.Clear();
            sceneLoaded = null;
        }
    }
}
