// Stand-in for Unity's Instantiate: a deep copy of a GameObject hierarchy (or of an asset) that then enters the scene.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal static class Cloner
    {
        /// <summary>Instantiate: a GameObject or a component's GameObject is copied with its hierarchy (see CopyAsAsset),
        /// placed (parent, world pose) and put into the scene, where the active part gets Awake/OnEnable. A
        /// ScriptableObject is copied by its serialized fields (then Awake/OnEnable), any other object member by member.</summary>
        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, bool hasPose, Vector3 position, Quaternion rotation)
        {
            if (!Object.IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (!Object.IsAlive(parent))
            {
                parent = null;
            }
            GameObject go = original as GameObject;
            Component component = original as Component;
            if ((object)go != null || (object)component != null)
            {
                GameObject source = go ?? component.m_GameObject;
                Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
                GameObject copy = CopyAsAsset(source, map);
                copy.name = source.name + "(Clone)";
                Place(copy, source, parent, worldPositionStays, hasPose, position, rotation);
                return (object)go != null ? copy : map[component];
            }
            ScriptableObject so = original as ScriptableObject;
            if ((object)so != null)
            {
                return CopyScriptableObject(so);
            }
            Object other = original.InstantiateCopy();
            other.name = original.name + "(Clone)";
            return other;
        }

        /// <summary>A copy of the hierarchy outside the scene: same names, active flags, layers, tags, local poses and
        /// component types (new instances, so constructors and field initializers run), with the serialized fields copied
        /// (references into the hierarchy point at the copies) and OnAfterDeserialize called. The map receives every
        /// original object and component with its copy.</summary>
        internal static GameObject CopyAsAsset(GameObject source, Dictionary<Object, Object> map)
        {
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject copy = CopyTree(source, map, pairs);
            foreach (KeyValuePair<Component, Component> pair in pairs)
            {
                Callback(pair.Key, true);
            }
            foreach (KeyValuePair<Component, Component> pair in pairs)
            {
                SerializedFields.CopyFields(pair.Key, pair.Value, map, 0);
            }
            foreach (KeyValuePair<Component, Component> pair in pairs)
            {
                Callback(pair.Value, false);
            }
            return copy;
        }

        private static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject dst = GameObject.CreateDetached(src.name);
            dst.m_ActiveSelf = src.m_ActiveSelf;
            dst.layer = src.layer;
            dst.tag = src.tag;
            if (src.m_Transform is RectTransform)
            {
                dst.EnsureRectTransform();
            }
            dst.m_Transform.CopyLocalState(src.m_Transform);
            map[src] = dst;
            map[src.m_Transform] = dst.m_Transform;
            foreach (Component c in src.m_Components.ToArray())
            {
                if (c is Transform || !Object.IsAlive(c))
                {
                    continue;
                }
                Component copy;
                try
                {
                    copy = (Component)Activator.CreateInstance(c.GetType(), true);
                }
                catch (Exception e)
                {
                    Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
                    continue;
                }
                copy.m_GameObject = dst;
                dst.m_Components.Add(copy);
                Behaviour behaviour = c as Behaviour;
                if ((object)behaviour != null)
                {
                    ((Behaviour)copy).m_Enabled = behaviour.m_Enabled;
                }
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in src.m_Transform.m_Children.ToArray())
            {
                GameObject childCopy = CopyTree(child.m_GameObject, map, pairs);
                childCopy.m_Transform.m_Parent = dst.m_Transform;
                dst.m_Transform.m_Children.Add(childCopy.m_Transform);
            }
            return dst;
        }

        private static void Callback(object obj, bool beforeSerialize)
        {
            ISerializationCallbackReceiver receiver = obj as ISerializationCallbackReceiver;
            if (receiver == null)
            {
                return;
            }
            try
            {
                if (beforeSerialize)
                {
                    receiver.OnBeforeSerialize();
                }
                else
                {
                    receiver.OnAfterDeserialize();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e, obj as Object);
            }
        }

        private static void Place(GameObject copy, GameObject source, Transform parent, bool worldPositionStays, bool hasPose, Vector3 position, Quaternion rotation)
        {
            Transform t = copy.m_Transform;
            if (parent != null)
            {
                t.m_Parent = parent;
                parent.m_Children.Add(t);
                if (worldPositionStays)
                {
                    Transform s = source.m_Transform;
                    t.position = s.position;
                    t.rotation = s.rotation;
                    Vector3 world = s.lossyScale;
                    Vector3 parentScale = parent.lossyScale;
                    t.m_LocalScale = new Vector3(Divide(world.x, parentScale.x), Divide(world.y, parentScale.y), Divide(world.z, parentScale.z));
                }
            }
            if (hasPose)
            {
                t.position = position;
                t.rotation = rotation;
            }
            if (parent != null && parent.m_GameObject.m_IsAsset)
            {
                return;
            }
            EnterScene(copy);
            if (parent == null)
            {
                Host.AddRoot(copy);
            }
            RegisterTree(copy);
            if (copy.IsLive)
            {
                Lifecycle.Activate(copy);
            }
        }

        private static float Divide(float a, float b)
        {
            return b == 0f ? a : a / b;
        }

        private static void EnterScene(GameObject go)
        {
            go.m_IsAsset = false;
            foreach (Transform child in go.m_Transform.m_Children)
            {
                EnterScene(child.m_GameObject);
            }
        }

        private static void RegisterTree(GameObject go)
        {
            foreach (Component c in go.m_Components)
            {
                Lifecycle.Register(c);
            }
            foreach (Transform child in go.m_Transform.m_Children)
            {
                RegisterTree(child.m_GameObject);
            }
        }

        private static ScriptableObject CopyScriptableObject(ScriptableObject original)
        {
            ScriptableObject copy = ScriptableObject.Construct(original.GetType());
            Callback(original, true);
            SerializedFields.CopyFields(original, copy, null, 0);
            Callback(copy, false);
            copy.name = original.name + "(Clone)";
            copy.SendCreated();
            return copy;
        }
    }
}
