// Stand-in for Unity's UnityEngine.Object: identity, name, "a destroyed object equals null", Destroy, Instantiate and FindObjectOfType.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Object
    {
        private static int s_NextInstanceId;

        internal int m_InstanceId;
        internal bool m_Destroyed;
        private string m_Name = "";

        public Object()
        {
            m_InstanceId = ++s_NextInstanceId;
        }

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName()
        {
            return m_Name;
        }

        internal virtual void SetName(string value)
        {
            m_Name = value;
        }

        public int GetInstanceID()
        {
            return m_InstanceId;
        }

        /// <summary>True when the reference is set and the object has not been destroyed (Unity's notion of "not null").</summary>
        internal static bool IsAlive(Object o)
        {
            return (object)o != null && !o.m_Destroyed;
        }

        /// <summary>The copy that Instantiate makes of an object that is neither a GameObject, a Component nor a
        /// ScriptableObject (textures, materials, text assets...). Stand-ins with mutable collections may override it.</summary>
        internal virtual Object InstantiateCopy()
        {
            Object copy = (Object)MemberwiseClone();
            copy.m_InstanceId = ++s_NextInstanceId;
            copy.m_Destroyed = false;
            return copy;
        }

        internal void AssignNewInstanceId()
        {
            m_InstanceId = ++s_NextInstanceId;
        }

        public override string ToString()
        {
            return IsAlive(this) ? name + " (" + GetType().FullName + ")" : "null";
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if ((object)o == null && other != null)
            {
                return false;
            }
            return this == o;
        }

        public override int GetHashCode()
        {
            return m_InstanceId;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = !IsAlive(x);
            bool yNull = !IsAlive(y);
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return IsAlive(exists);
        }

        // ---- Destroy ----

        /// <summary>Destroys the object at the end of the current frame (it stays in the hierarchy until then).</summary>
        public static void Destroy(Object obj)
        {
            // Unity's Destroy also has an overload taking a delay in seconds before the object is
            // destroyed; this stub has only this one, which schedules destruction for the end of
            // the current frame.
            Host.ScheduleDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            Lifecycle.DestroyNow(obj);
        }

        /// <summary>Keeps the object's root out of the destruction that a Single-mode scene load does.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.m_GameObject;
            if (!IsAlive(go))
            {
                return;
            }
            if (go.m_Transform.m_Parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.m_DontDestroyOnLoad = true;
        }

        // ---- Instantiate ----

        public static Object Instantiate(Object original)
        {
            return Cloner.Instantiate(original, null, false, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Cloner.Instantiate(original, parent, false, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Cloner.Instantiate(original, parent, instantiateInWorldSpace, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Instantiate(original, null, false, true, position, rotation);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Cloner.Instantiate(original, parent, false, true, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, parent);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Instantiate((Object)original, parent, worldPositionStays);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation, parent);
        }

        // ---- Find ----

        /// <summary>The first object of the type on an active GameObject in the scene (hierarchy order), or null.</summary>
        public static Object FindObjectOfType(Type type)
        {
            List<Object> found = FindInScene(type, true);
            return found.Count > 0 ? found[0] : null;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<Object> found = FindInScene(typeof(T), false);
            T[] result = new T[found.Count];
            for (int i = 0; i < found.Count; i++)
            {
                result[i] = (T)found[i];
            }
            return result;
        }

        private static List<Object> FindInScene(Type type, bool firstOnly)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject root in Host.RootsSnapshot())
            {
                CollectActive(root, type, firstOnly, found);
                if (firstOnly && found.Count > 0)
                {
                    break;
                }
            }
            return found;
        }

        private static void CollectActive(GameObject go, Type type, bool firstOnly, List<Object> found)
        {
            if (!IsAlive(go) || !go.m_ActiveSelf)
            {
                return;
            }
            if (type.IsInstanceOfType(go))
            {
                found.Add(go);
            }
            foreach (Component c in go.m_Components)
            {
                if (firstOnly && found.Count > 0)
                {
                    return;
                }
                if (type.IsInstanceOfType(c) && IsAlive(c))
                {
                    found.Add(c);
                }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                if (firstOnly && found.Count > 0)
                {
                    return;
                }
                CollectActive(child.m_GameObject, type, firstOnly, found);
            }
        }
    }
}
