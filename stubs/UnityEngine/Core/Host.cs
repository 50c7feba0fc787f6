// Stand-in for the Unity player's engine loop: scene roots, the frame (Start, Update, coroutines, LateUpdate, OnGUI, destroys), host settings.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    /// <summary>What the host program (stubs/Player) and the tests use to drive the engine.</summary>
    public static class Host
    {
        private static readonly List<GameObject> s_Roots = new List<GameObject>();
        private static readonly List<Component> s_FrameComponents = new List<Component>();
        private static readonly List<Object> s_PendingDestroy = new List<Object>();
        private static readonly HashSet<Object> s_PendingDestroySet = new HashSet<Object>(ReferenceEqualityComparer.Instance);
        private static readonly List<AsyncOperation> s_PendingOperations = new List<AsyncOperation>();
        private static string s_ResourcesRoot = "";
        internal static string s_PersistentDataPath;

        /// <summary>The folder that Resources.Load reads (the player sets it to src/Resources).</summary>
        public static string ResourcesRoot
        {
            get { return s_ResourcesRoot; }
            set
            {
                string root = string.IsNullOrEmpty(value) ? "" : Path.GetFullPath(value);
                if (root != s_ResourcesRoot)
                {
                    s_ResourcesRoot = root;
                    Resources.ClearCache();
                }
            }
        }

        /// <summary>Sets Application.persistentDataPath (creating the folder) and reloads PlayerPrefs from it.</summary>
        public static void SetPersistentDataPath(string path)
        {
            s_PersistentDataPath = Path.GetFullPath(path);
            Directory.CreateDirectory(s_PersistentDataPath);
            PlayerPrefs.Reload();
        }

        /// <summary>Set by Application.Quit; the engine does not stop by itself.</summary>
        public static bool QuitRequested { get; set; }

        /// <summary>Application.platform (default LinuxPlayer).</summary>
        public static RuntimePlatform Platform { get; set; } = RuntimePlatform.LinuxPlayer;

        /// <summary>Application.version (default "1.0.0").</summary>
        public static string Version { get; set; } = "1.0.0";

        /// <summary>Raised for every Debug.Log*/LogException line, with the text as printed (without the level prefix).</summary>
        public static event Action<LogType, string> LogWritten;

        /// <summary>Whether Debug.Log* lines are also written to Console.Out (default true).</summary>
        public static bool EchoLogToConsole { get; set; } = true;

        internal static void RaiseLogWritten(LogType type, string text)
        {
            Action<LogType, string> handler = LogWritten;
            if (handler != null)
            {
                handler(type, text);
            }
        }

        // ---- The frame ----

        /// <summary>One frame: Time advances; async operations queued earlier complete; Start for new scripts; Update;
        /// coroutines waiting for the next frame, for seconds, for instructions or operations; LateUpdate; OnGUI (the texts
        /// each script draws are kept until the next frame's OnGUI, see DrawnTexts); coroutines waiting for the end of the
        /// frame; then the objects passed to Destroy are destroyed.</summary>
        public static void Frame(float deltaTime)
        {
            Time.BeginFrame(deltaTime);

            AsyncOperation[] operations = s_PendingOperations.ToArray();
            s_PendingOperations.Clear();
            foreach (AsyncOperation operation in operations)
            {
                operation.Complete();
            }

            RunStarts();

            Component[] scripts = s_FrameComponents.ToArray();
            foreach (Component c in scripts)
            {
                MessageSet m = Lifecycle.Messages(c.GetType());
                if (m.Update != null && IsRunning(c))
                {
                    EnsureStarted(c);
                    if (IsRunning(c))
                    {
                        Lifecycle.Send(c, m.Update);
                    }
                }
            }

            CoroutineScheduler.ResumeAfterUpdate();

            foreach (Component c in scripts)
            {
                MessageSet m = Lifecycle.Messages(c.GetType());
                if (m.LateUpdate != null && IsRunning(c))
                {
                    EnsureStarted(c);
                    if (IsRunning(c))
                    {
                        Lifecycle.Send(c, m.LateUpdate);
                    }
                }
            }

            GUI.BeginFrame();
            foreach (Component c in scripts)
            {
                MessageSet m = Lifecycle.Messages(c.GetType());
                if (m.OnGUI != null && IsRunning(c))
                {
                    GUI.Drawing = c;
                    Lifecycle.Send(c, m.OnGUI);
                    GUI.Drawing = null;
                }
            }

            CoroutineScheduler.ResumeEndOfFrame();
            DestroyPending();
            InputState.EndFrame();
            s_FrameComponents.RemoveAll(c => c.m_Destroyed);
        }

        /// <summary>Runs frames of frameDelta until that much game time has passed.</summary>
        public static void Run(float seconds, float frameDelta = 1f / 30f)
        {
            if (frameDelta <= 0f)
            {
                throw new ArgumentOutOfRangeException("frameDelta");
            }
            int frames = (int)Math.Ceiling(seconds / frameDelta - 1e-4);
            for (int i = 0; i < frames; i++)
            {
                Frame(frameDelta);
            }
        }

        private static bool IsRunning(Component c)
        {
            return c.m_EnableSent && !c.m_Destroyed;
        }

        private static void EnsureStarted(Component c)
        {
            if (!c.m_Started)
            {
                c.m_Started = true;
                Lifecycle.Send(c, Lifecycle.Messages(c.GetType()).Start);
            }
        }

        // Start for every enabled script that has not had it, including scripts that other Starts create.
        private static void RunStarts()
        {
            for (int pass = 0; pass < 100; pass++)
            {
                bool any = false;
                foreach (Component c in s_FrameComponents.ToArray())
                {
                    if (!c.m_Started && IsRunning(c))
                    {
                        any = true;
                        EnsureStarted(c);
                    }
                }
                if (!any)
                {
                    return;
                }
            }
        }

        private static void DestroyPending()
        {
            while (s_PendingDestroy.Count > 0)
            {
                Object[] batch = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                s_PendingDestroySet.Clear();
                foreach (Object obj in batch)
                {
                    Lifecycle.DestroyNow(obj);
                }
            }
        }

        // ---- Scene ----

        /// <summary>The texts (boxes, labels, buttons) that the script's OnGUI drew in the last frame; empty when none.</summary>
        public static IList<string> DrawnTexts(Component script)
        {
            return GUI.DrawnBy(script);
        }

        /// <summary>The scene's root objects, in order.</summary>
        public static IList<GameObject> SceneRoots()
        {
            return new List<GameObject>(s_Roots);
        }

        /// <summary>Sends OnApplicationPause(paused) to the scripts in the scene that declare it.</summary>
        public static void ApplicationPause(bool paused)
        {
            foreach (GameObject root in s_Roots.ToArray())
            {
                Lifecycle.SendApplicationPause(root, paused);
            }
        }

        /// <summary>For tests: destroys every scene object at once (OnDisable/OnDestroy), forgets loaded assets and
        /// scenes, stops coroutines, drops pending destroys and operations, sets Time back to zero and clears QuitRequested.
        /// PlayerPrefs stay (they live in the persistent data folder).</summary>
        public static void Reset()
        {
            for (int pass = 0; pass < 10 && s_Roots.Count > 0; pass++)
            {
                foreach (GameObject root in s_Roots.ToArray())
                {
                    Lifecycle.DestroyNow(root);
                }
            }
            s_Roots.Clear();
            s_FrameComponents.Clear();
            s_PendingDestroy.Clear();
            s_PendingDestroySet.Clear();
            s_PendingOperations.Clear();
            CoroutineScheduler.Clear();
            Resources.ClearCache();
            SceneManager.Reset();
            Time.Reset();
            QuitRequested = false;
        }

        internal static void AddRoot(GameObject go)
        {
            s_Roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go)
        {
            s_Roots.Remove(go);
        }

        internal static int RootIndex(GameObject go)
        {
            return s_Roots.IndexOf(go);
        }

        internal static void MoveRoot(GameObject go, int index)
        {
            if (s_Roots.Remove(go))
            {
                s_Roots.Insert(Math.Max(0, Math.Min(index, s_Roots.Count)), go);
            }
        }

        internal static GameObject[] RootsSnapshot()
        {
            return s_Roots.ToArray();
        }

        internal static void RegisterForFrames(Component c)
        {
            s_FrameComponents.Add(c);
        }

        internal static void QueueOperation(AsyncOperation operation)
        {
            s_PendingOperations.Add(operation);
        }

        internal static void ScheduleDestroy(Object obj)
        {
            if (!Object.IsAlive(obj))
            {
                return;
            }
            GameObject go = obj as GameObject ?? (obj as Component)?.m_GameObject;
            if ((object)go != null && go.m_IsAsset)
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                return;
            }
            if (s_PendingDestroySet.Add(obj))
            {
                s_PendingDestroy.Add(obj);
            }
        }
    }
}
