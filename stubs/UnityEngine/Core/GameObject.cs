// Stand-in for Unity's UnityEngine.GameObject: components, activation, layer and tag, Find, and SendMessage/BroadcastMessage.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        /// <summary>Not part of the scene: a loaded asset (view) or a copy being built. Gets no messages, is not found by Find.</summary>
        internal bool m_IsAsset;
        internal bool m_DontDestroyOnLoad;
        private string m_Name;
        private int m_Layer;
        private string m_Tag = "Untagged";

        public GameObject() : this("New Game Object", false)
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        private GameObject(string name, bool asset)
        {
            m_Name = name ?? "";
            m_IsAsset = asset;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            if (!asset)
            {
                Host.AddRoot(this);
            }
        }

        /// <summary>A GameObject outside the scene (for assets and for copies under construction).</summary>
        internal static GameObject CreateDetached(string name)
        {
            return new GameObject(name, true);
        }

        internal override string GetName()
        {
            return m_Name;
        }

        internal override void SetName(string value)
        {
            m_Name = value ?? "";
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public int layer
        {
            get { return m_Layer; }
            // This stub stores any int, while Unity rejects a layer outside 0 to 31 with an error
            // and keeps the old one.
            set { m_Layer = value; }
        }

        public string tag
        {
            get { return m_Tag; }
            // This stub stores any string and turns null into Untagged, while Unity throws a
            // UnityException for a tag that is not defined in the Tag Manager.
            set { m_Tag = value ?? "Untagged"; }
        }

        public bool CompareTag(string tag)
        {
            return m_Tag == tag;
        }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                {
                    if (!t.m_GameObject.m_ActiveSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>Active in hierarchy and part of the scene: the state in which scripts get messages.</summary>
        internal bool IsLive
        {
            get { return !m_IsAsset && !m_Destroyed && activeInHierarchy; }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            m_ActiveSelf = value;
            Lifecycle.OnHierarchyActiveChanged(this, wasActive);
        }

        // ---- Components ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType))
            {
                throw new ArgumentException("AddComponent asking for invalid type " + componentType);
            }
            if (componentType.IsAbstract || componentType.IsInterface)
            {
                Debug.LogError("Cannot add component of abstract type " + componentType.FullName + " to " + m_Name);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform))
                {
                    return EnsureRectTransform();
                }
                Debug.LogError("Can't add component 'Transform' to " + m_Name + " because such a component is already added to the game object!");
                return null;
            }
            foreach (object attribute in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                RequireComponent require = (RequireComponent)attribute;
                AddRequired(require.m_Type0);
                AddRequired(require.m_Type1);
                AddRequired(require.m_Type2);
            }

            Component component;
            try
            {
                component = (Component)Activator.CreateInstance(componentType, true);
            }
            catch (Exception e)
            {
                Debug.LogException(e is System.Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e);
                return null;
            }
            component.m_GameObject = this;
            m_Components.Add(component);
            SerializedFields.FillDefaults(component);
            Lifecycle.OnComponentAdded(component);
            return component;
        }

        private void AddRequired(Type type)
        {
            if (type == null || type.IsAbstract || type.IsInterface || GetComponent(type) != null)
            {
                return;
            }
            AddComponent(type);
        }

        /// <summary>Turns the Transform into a RectTransform (as adding a RectTransform does in Unity).</summary>
        internal RectTransform EnsureRectTransform()
        {
            RectTransform rect = m_Transform as RectTransform;
            if (rect != null)
            {
                return rect;
            }
            rect = new RectTransform();
            rect.m_GameObject = this;
            rect.TakeOver(m_Transform);
            m_Transform.m_Destroyed = true;
            m_Transform = rect;
            m_Components[0] = rect;
            return rect;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
            {
                if (c is T match)
                {
                    return match;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            foreach (Component c in m_Components)
            {
                if (c is T match)
                {
                    result.Add(match);
                }
            }
            return result.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            CollectInChildren(this, includeInactive, true, found);
            return found.Count > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            CollectInChildren(this, includeInactive, false, found);
            return found.ToArray();
        }

        private static bool CollectInChildren<T>(GameObject go, bool includeInactive, bool firstOnly, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return false;
            }
            foreach (Component c in go.m_Components)
            {
                if (c is T match)
                {
                    found.Add(match);
                    if (firstOnly)
                    {
                        return true;
                    }
                }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                if (CollectInChildren(child.m_GameObject, includeInactive, firstOnly, found) && firstOnly)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>The first component of the type on this object or an ancestor that is active in the hierarchy.</summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                GameObject go = t.m_GameObject;
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                T match = go.GetComponent<T>();
                if (match != null)
                {
                    return match;
                }
            }
            return default(T);
        }

        // ---- Messages ----

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = activeInHierarchy && Lifecycle.SendNamedMessage(this, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = Broadcast(this, methodName, parameter);
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
            }
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            BroadcastMessage(methodName, null, options);
        }

        private static bool Broadcast(GameObject go, string methodName, object parameter)
        {
            if (!IsAlive(go) || !go.activeInHierarchy)
            {
                return false;
            }
            bool received = Lifecycle.SendNamedMessage(go, methodName, parameter);
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                received |= Broadcast(child.m_GameObject, methodName, parameter);
            }
            return received;
        }

        // ---- Find ----

        /// <summary>An active scene object by name (searched depth-first from the roots) or by path "A/B/C": from a root
        /// first, then (unless the path starts with '/') below any active object named A.</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            GameObject[] roots = Host.RootsSnapshot();
            if (name.IndexOf('/') < 0)
            {
                foreach (GameObject root in roots)
                {
                    GameObject match = FindByName(root, name);
                    if (match != null)
                    {
                        return match;
                    }
                }
                return null;
            }
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject root in roots)
            {
                if (root.m_ActiveSelf && root.m_Name == parts[0])
                {
                    GameObject match = FindPath(root, parts, 1);
                    if (match != null)
                    {
                        return match;
                    }
                }
            }
            if (name[0] == '/')
            {
                return null;
            }
            foreach (GameObject root in roots)
            {
                GameObject match = FindPathBelow(root, parts);
                if (match != null)
                {
                    return match;
                }
            }
            return null;
        }

        private static GameObject FindPathBelow(GameObject go, string[] parts)
        {
            if (!go.m_ActiveSelf)
            {
                return null;
            }
            foreach (Transform child in go.m_Transform.m_Children)
            {
                GameObject c = child.m_GameObject;
                GameObject match = c.m_ActiveSelf && c.m_Name == parts[0] ? FindPath(c, parts, 1) : null;
                if (match == null)
                {
                    match = FindPathBelow(c, parts);
                }
                if (match != null)
                {
                    return match;
                }
            }
            return null;
        }

        private static GameObject FindPath(GameObject go, string[] parts, int index)
        {
            if (index == parts.Length)
            {
                return go;
            }
            foreach (Transform child in go.m_Transform.m_Children)
            {
                GameObject c = child.m_GameObject;
                if (c.m_ActiveSelf && c.m_Name == parts[index])
                {
                    GameObject match = FindPath(c, parts, index + 1);
                    if (match != null)
                    {
                        return match;
                    }
                }
            }
            return null;
        }

        private static GameObject FindByName(GameObject go, string name)
        {
            if (!go.m_ActiveSelf)
            {
                return null;
            }
            if (go.m_Name == name)
            {
                return go;
            }
            foreach (Transform child in go.m_Transform.m_Children)
            {
                GameObject match = FindByName(child.m_GameObject, name);
                if (match != null)
                {
                    return match;
                }
            }
            return null;
        }
    }
}
