// Stand-in for Unity's script messages: Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy and SendMessage.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    /// <summary>The message methods a type declares (any visibility, on the class or a base class), found once per type.</summary>
    internal sealed class MessageSet
    {
        /// <summary>
        /// The set holds no FixedUpdate, so the frame loop built on it never sends FixedUpdate,
        /// while Unity calls it on each fixed physics step.
        /// </summary>
        public MethodInfo Awake;
        public MethodInfo OnEnable;
        /// <summary>
        /// Start goes through Send, which drops the return value, so an IEnumerator Start never
        /// runs any of its body here, while Unity runs it as a coroutine.
        /// </summary>
        public MethodInfo Start;
        public MethodInfo Update;
        public MethodInfo LateUpdate;
        public MethodInfo OnGUI;
        public MethodInfo OnDisable;
        public MethodInfo OnDestroy;
        public MethodInfo OnApplicationPause;

        public bool NeedsFrames
        {
            get { return Start != null || Update != null || LateUpdate != null || OnGUI != null; }
        }
    }

    internal static class Lifecycle
    {
        private const BindingFlags DeclaredInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<Type, MessageSet> s_Messages = new Dictionary<Type, MessageSet>();
        private static readonly Dictionary<string, List<MethodInfo>> s_Named = new Dictionary<string, List<MethodInfo>>();

        internal static MessageSet Messages(Type type)
        {
            MessageSet set;
            if (!s_Messages.TryGetValue(type, out set))
            {
                set = new MessageSet
                {
                    Awake = FindMessage(type, "Awake", Type.EmptyTypes),
                    OnEnable = FindMessage(type, "OnEnable", Type.EmptyTypes),
                    Start = FindMessage(type, "Start", Type.EmptyTypes),
                    Update = FindMessage(type, "Update", Type.EmptyTypes),
                    LateUpdate = FindMessage(type, "LateUpdate", Type.EmptyTypes),
                    OnGUI = FindMessage(type, "OnGUI", Type.EmptyTypes),
                    OnDisable = FindMessage(type, "OnDisable", Type.EmptyTypes),
                    OnDestroy = FindMessage(type, "OnDestroy", Type.EmptyTypes),
                    OnApplicationPause = FindMessage(type, "OnApplicationPause", new[] { typeof(bool) })
                        ?? FindMessage(type, "OnApplicationPause", Type.EmptyTypes)
                };
                s_Messages[type] = set;
            }
            return set;
        }

        private static bool IsEngineBase(Type t)
        {
            return t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component)
                || t == typeof(ScriptableObject) || t == typeof(Object) || t == typeof(object);
        }

        private static MethodInfo FindMessage(Type type, string name, Type[] parameters)
        {
            for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, DeclaredInstance, null, parameters, null);
                if (m != null && !m.IsAbstract && !m.ContainsGenericParameters)
                {
                    return m;
                }
            }
            return null;
        }

        /// <summary>Calls a message; an exception is logged (as Unity does) and does not reach the caller.</summary>
        internal static void Send(Object target, MethodInfo method, object[] args = null)
        {
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
            }
            catch (Exception e)
            {
                Debug.LogException(e, target);
            }
        }

        private static bool IsEnabled(Component c)
        {
            Behaviour b = c as Behaviour;
            return b == null || b.m_Enabled;
        }

        // ---- Activation ----

        /// <summary>A component was added to a GameObject: it joins the frame loop and wakes if the object is active in the scene.</summary>
        internal static void OnComponentAdded(Component c)
        {
            GameObject go = c.m_GameObject;
            if (go.m_IsAsset)
            {
                return;
            }
            Register(c);
            if (go.IsLive)
            {
                WakeAndEnable(c);
            }
        }

        internal static void Register(Component c)
        {
            if (!c.m_Registered && Messages(c.GetType()).NeedsFrames)
            {
                c.m_Registered = true;
                Host.RegisterForFrames(c);
            }
        }

        private static void WakeAndEnable(Component c)
        {
            MessageSet m = Messages(c.GetType());
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                Send(c, m.Awake);
            }
            if (!c.m_EnableSent && Object.IsAlive(c) && IsEnabled(c) && c.m_GameObject.IsLive)
            {
                c.m_EnableSent = true;
                Send(c, m.OnEnable);
            }
        }

        /// <summary>After activeSelf or the parent changed: Awake/OnEnable or OnDisable for the subtree as needed.</summary>
        internal static void OnHierarchyActiveChanged(GameObject go, bool wasActive)
        {
            if (go.m_IsAsset || go.m_Destroyed)
            {
                return;
            }
            bool isActive = go.activeInHierarchy;
            if (!wasActive && isActive)
            {
                Activate(go);
            }
            else if (wasActive && !isActive)
            {
                Deactivate(go);
            }
        }

        /// <summary>Awake and OnEnable, per component, parents before children, for every object now live.</summary>
        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!go.IsLive)
                {
                    return;
                }
                if (Object.IsAlive(c))
                {
                    WakeAndEnable(c);
                }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                if (ReferenceEquals(child.m_Parent, go.m_Transform) && child.m_GameObject.IsLive)
                {
                    Activate(child.m_GameObject);
                }
            }
        }

        /// <summary>OnDisable for every enabled component of the subtree; their coroutines stop.</summary>
        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                DisableComponent(c);
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                Deactivate(child.m_GameObject);
            }
        }

        private static void DisableComponent(Component c)
        {
            if (c.m_EnableSent)
            {
                c.m_EnableSent = false;
                Send(c, Messages(c.GetType()).OnDisable);
            }
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                CoroutineScheduler.StopAll(mb);
            }
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            GameObject go = b.m_GameObject;
            if ((object)go == null || go.m_IsAsset || b.m_Destroyed)
            {
                return;
            }
            if (b.m_Enabled)
            {
                if (b.m_Awoken && !b.m_EnableSent && go.IsLive)
                {
                    b.m_EnableSent = true;
                    Send(b, Messages(b.GetType()).OnEnable);
                }
            }
            else if (b.m_EnableSent)
            {
                b.m_EnableSent = false;
                Send(b, Messages(b.GetType()).OnDisable);
            }
        }

        // ---- Destroy ----

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj))
            {
                return;
            }
            if (obj is GameObject go)
            {
                DestroyGameObject(go);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component component)
            {
                DestroyComponent(component);
            }
            else if (obj is ScriptableObject so)
            {
                MessageSet m = Messages(so.GetType());
                Send(so, m.OnDisable);
                Send(so, m.OnDestroy);
                so.m_Destroyed = true;
            }
            else
            {
                obj.m_Destroyed = true;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            if (!go.m_IsAsset)
            {
                DisableTree(go);
                DestroyTree(go);
            }
            else
            {
                MarkTreeDestroyed(go);
            }
            Transform t = go.m_Transform;
            if (t.m_Parent != null)
            {
                t.m_Parent.m_Children.Remove(t);
                t.m_Parent = null;
            }
            else if (!go.m_IsAsset)
            {
                Host.RemoveRoot(go);
            }
        }

        private static void DisableTree(GameObject go)
        {
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                DisableTree(child.m_GameObject);
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                DisableComponent(c);
            }
        }

        // Children first; OnDestroy goes to the components that have woken.
        private static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                if (!child.m_GameObject.m_Destroyed)
                {
                    DestroyTree(child.m_GameObject);
                }
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c.m_Awoken && !c.m_Destroyed)
                {
                    Send(c, Messages(c.GetType()).OnDestroy);
                }
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null)
                {
                    CoroutineScheduler.StopAll(mb);
                }
                c.m_Destroyed = true;
            }
            go.m_Destroyed = true;
        }

        private static void MarkTreeDestroyed(GameObject go)
        {
            foreach (Transform child in go.m_Transform.m_Children)
            {
                MarkTreeDestroyed(child.m_GameObject);
            }
            foreach (Component c in go.m_Components)
            {
                c.m_Destroyed = true;
            }
            go.m_Destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            GameObject go = c.m_GameObject;
            DisableComponent(c);
            if (c.m_Awoken && (object)go != null && !go.m_IsAsset)
            {
                Send(c, Messages(c.GetType()).OnDestroy);
            }
            if ((object)go != null)
            {
                go.m_Components.Remove(c);
            }
            c.m_Destroyed = true;
        }

        // ---- SendMessage ----

        /// <summary>Calls the method of that name (no parameter, or one that accepts the value) on every component of the object.</summary>
        internal static bool SendNamedMessage(GameObject go, string methodName, object value)
        {
            bool received = false;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!Object.IsAlive(c))
                {
                    continue;
                }
                MethodInfo method = FindNamed(c.GetType(), methodName, value);
                if (method == null)
                {
                    continue;
                }
                received = true;
                Send(c, method, method.GetParameters().Length == 1 ? new[] { value } : null);
            }
            return received;
        }

        private static MethodInfo FindNamed(Type type, string name, object value)
        {
            string key = type.AssemblyQualifiedName + "|" + name;
            List<MethodInfo> candidates;
            if (!s_Named.TryGetValue(key, out candidates))
            {
                candidates = new List<MethodInfo>();
                for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(DeclaredInstance))
                    {
                        if (m.Name == name && !m.IsAbstract && !m.ContainsGenericParameters && m.GetParameters().Length <= 1)
                        {
                            candidates.Add(m);
                        }
                    }
                }
                s_Named[key] = candidates;
            }
            MethodInfo withoutParameter = null;
            MethodInfo withNullableParameter = null;
            foreach (MethodInfo m in candidates)
            {
                ParameterInfo[] parameters = m.GetParameters();
                if (parameters.Length == 0)
                {
                    withoutParameter = withoutParameter ?? m;
                }
                else if (value != null && parameters[0].ParameterType.IsInstanceOfType(value))
                {
                    return m;
                }
                else if (value == null && !parameters[0].ParameterType.IsValueType)
                {
                    withNullableParameter = withNullableParameter ?? m;
                }
            }
            return withoutParameter ?? withNullableParameter;
        }

        /// <summary>OnApplicationPause(paused) to every live component that declares it.</summary>
        internal static void SendApplicationPause(GameObject go, bool paused)
        {
            if (!go.IsLive)
            {
                return;
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                MethodInfo m = Messages(c.GetType()).OnApplicationPause;
                if (m != null && Object.IsAlive(c) && IsEnabled(c))
                {
                    Send(c, m, m.GetParameters().Length == 1 ? new object[] { paused } : null);
                }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                SendApplicationPause(child.m_GameObject, paused);
            }
        }
    }
}
