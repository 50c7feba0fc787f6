// Stand-in for Unity's serialization rules: which fields are serialized, defaults for unset ones, and Instantiate's deep copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.StandIn
{
    /// <summary>How SerializedFields.Complete treats fields left null.</summary>
    internal sealed class Completion
    {
        /// <summary>A null field of a component type or of GameObject type gets a blank child object of the host.</summary>
        public bool Placeholders;

        /// <summary>OnAfterDeserialize is called on every completed object that implements ISerializationCallbackReceiver.</summary>
        public bool Callbacks;

        /// <summary>Fields that a view set to null on purpose: they stay null.</summary>
        public ExplicitNulls ExplicitNulls;
    }

    /// <summary>(object, field) pairs compared by object identity.</summary>
    internal sealed class ExplicitNulls
    {
        private readonly HashSet<Key> m_Keys = new HashSet<Key>();

        public void Add(object owner, FieldInfo field)
        {
            m_Keys.Add(new Key(owner, field));
        }

        public bool Contains(object owner, FieldInfo field)
        {
            return m_Keys.Contains(new Key(owner, field));
        }

        private struct Key : IEquatable<Key>
        {
            private readonly object m_Owner;
            private readonly FieldInfo m_Field;

            public Key(object owner, FieldInfo field)
            {
                m_Owner = owner;
                m_Field = field;
            }

            public bool Equals(Key other)
            {
                return ReferenceEquals(m_Owner, other.m_Owner) && m_Field == other.m_Field;
            }

            public override bool Equals(object obj)
            {
                return obj is Key && Equals((Key)obj);
            }

            public override int GetHashCode()
            {
                return RuntimeHelpers.GetHashCode(m_Owner) * 31 + m_Field.GetHashCode();
            }
        }
    }

    internal static class SerializedFields
    {
        /// <summary>Unity's serialization depth limit for nested [Serializable] objects.</summary>
        private const int MaxDepth = 10;
        private static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;
        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        private static readonly Completion s_DefaultsOnly = new Completion();
        private static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        // ---- Which fields ----

        /// <summary>The serialized fields of a type, base classes first: public instance fields and [SerializeField]
        /// non-public ones, not static, const, readonly or [NonSerialized], of a type Unity serializes.</summary>
        internal static FieldInfo[] Of(Type type)
        {
            FieldInfo[] fields;
            if (s_Fields.TryGetValue(type, out fields))
            {
                return fields;
            }
            List<Type> chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                chain.Insert(0, t);
            }
            List<FieldInfo> list = new List<FieldInfo>();
            foreach (Type t in chain)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        continue;
                    }
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializableType(f.FieldType))
                    {
                        list.Add(f);
                    }
                }
            }
            fields = list.ToArray();
            s_Fields[type] = fields;
            return fields;
        }

        /// <summary>The serialized field of that name (the most derived one when a name is declared twice), or null.</summary>
        internal static FieldInfo Find(Type type, string name)
        {
            FieldInfo[] fields = Of(type);
            for (int i = fields.Length - 1; i >= 0; i--)
            {
                if (fields[i].Name == name)
                {
                    return fields[i];
                }
            }
            return null;
        }

        internal static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        internal static Type ElementType(Type t)
        {
            return t.IsArray ? t.GetElementType() : IsList(t) ? t.GetGenericArguments()[0] : null;
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive)
            {
                return t != typeof(IntPtr) && t != typeof(UIntPtr);
            }
            if (t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
            }
            if (IsList(t))
            {
                return IsSerializableElement(t.GetGenericArguments()[0]);
            }
            if (t.IsInterface || t.IsAbstract || t.IsPointer || t.ContainsGenericParameters || typeof(Delegate).IsAssignableFrom(t))
            {
                return false;
            }
            if (t.Assembly == s_EngineAssembly)
            {
                return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false)
                    || t.Name == "AnimationCurve" || t.Name == "RectOffset" || t.Name == "GUIStyle" || t.Name == "Gradient";
            }
            return t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly
                && !(t.Namespace ?? "").StartsWith("System", StringComparison.Ordinal);
        }

        private static bool IsSerializableElement(Type e)
        {
            return !e.IsArray && !IsList(e) && IsSerializableType(e);
        }

        /// <summary>A game's [Serializable] class or struct: its own serialized fields are set, completed and copied.</summary>
        internal static bool IsComposite(Type t)
        {
            return !t.IsPrimitive && !t.IsEnum && t != typeof(string) && !t.IsArray && !IsList(t)
                && !typeof(Object).IsAssignableFrom(t) && t.Assembly != s_EngineAssembly && IsSerializableType(t);
        }

        /// <summary>An engine class such as AnimationCurve: created with its constructor, copied member by member.</summary>
        private static bool IsEngineClass(Type t)
        {
            return t.Assembly == s_EngineAssembly && !t.IsValueType && !typeof(Object).IsAssignableFrom(t) && IsSerializableType(t);
        }

        internal static object NewInstance(Type t)
        {
            try
            {
                return Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(t);
            }
        }

        // ---- Unset fields ----

        /// <summary>Unity's values for the serialized fields a new script or asset leaves null: "" for strings, empty
        /// arrays and lists, new instances of [Serializable] classes (recursively). No callbacks, no placeholders.</summary>
        internal static void FillDefaults(object obj)
        {
            Complete(obj, null, s_DefaultsOnly, null, 0);
        }

        /// <summary>Gives every serialized field left null what Unity gives it (see FillDefaults); with Placeholders a
        /// field of a component type or of GameObject type gets a blank active child of the host named after the field,
        /// holding a component of that type, itself completed, except for types already on the chain and abstract types.
        /// Then OnAfterDeserialize, inner objects first, when Callbacks is set.</summary>
        internal static void Complete(object obj, GameObject host, Completion how, List<Type> chain, int depth)
        {
            foreach (FieldInfo f in Of(obj.GetType()))
            {
                object value = f.GetValue(obj);
                Type t = f.FieldType;
                if (value == null)
                {
                    if (how.ExplicitNulls != null && how.ExplicitNulls.Contains(obj, f))
                    {
                        continue;
                    }
                    // Fields of the engine's own components stay null as in Unity: placeholders are for the game's fields.
                    Completion fieldHow = f.DeclaringType.Assembly == typeof(Object).Assembly ? s_DefaultsOnly : how;
                    value = DefaultFor(t, f.Name, host, fieldHow, chain, depth);
                    if (value != null)
                    {
                        f.SetValue(obj, value);
                    }
                }
                else if (IsComposite(t))
                {
                    if (depth < MaxDepth)
                    {
                        Complete(value, host, how, chain, depth + 1);
                        if (t.IsValueType)
                        {
                            f.SetValue(obj, value);
                        }
                    }
                }
                else if (value is IList list && ElementType(t) != null && IsComposite(ElementType(t)) && depth < MaxDepth)
                {
                    Type elementType = ElementType(t);
                    for (int i = 0; i < list.Count; i++)
                    {
                        object element = list[i] ?? NewInstance(elementType);
                        Complete(element, host, how, chain, depth + 1);
                        list[i] = element;
                    }
                }
            }
            if (how.Callbacks && obj is ISerializationCallbackReceiver receiver)
            {
                try
                {
                    receiver.OnAfterDeserialize();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static object DefaultFor(Type t, string name, GameObject host, Completion how, List<Type> chain, int depth)
        {
            if (t == typeof(string))
            {
                return "";
            }
            if (t.IsArray)
            {
                return Array.CreateInstance(t.GetElementType(), 0);
            }
            if (IsList(t))
            {
                return Activator.CreateInstance(t);
            }
            if (IsComposite(t))
            {
                if (depth >= MaxDepth)
                {
                    return null;
                }
                object instance = NewInstance(t);
                Complete(instance, host, how, chain, depth + 1);
                return instance;
            }
            if (IsEngineClass(t))
            {
                try
                {
                    return Activator.CreateInstance(t, true);
                }
                catch (MissingMethodException)
                {
                    return null;
                }
            }
            if (how.Placeholders && typeof(Object).IsAssignableFrom(t) && Object.IsAlive(host))
            {
                return Placeholder(t, name, host, how, chain);
            }
            return null;
        }

        private static Object Placeholder(Type t, string name, GameObject host, Completion how, List<Type> chain)
        {
            bool isGameObject = t == typeof(GameObject);
            bool isComponent = typeof(Component).IsAssignableFrom(t) && !t.IsAbstract
                && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour);
            if (!isGameObject && !isComponent)
            {
                return null;
            }
            if (isComponent && chain != null && chain.Contains(t))
            {
                return null;
            }
            GameObject child = GameObject.CreateDetached(name);
            child.m_IsAsset = host.m_IsAsset;
            child.m_Transform.Attach(host.m_Transform);
            if (isGameObject)
            {
                return child;
            }
            Component component = t == typeof(Transform) ? child.m_Transform
                : t == typeof(RectTransform) ? child.EnsureRectTransform()
                : child.AddComponent(t);
            List<Type> childChain = chain != null ? new List<Type>(chain) : new List<Type>();
            childChain.Add(t);
            foreach (Component c in child.m_Components.ToArray())
            {
                if (!(c is Transform))
                {
                    Complete(c, child, how, childChain, 0);
                }
            }
            return component;
        }

        // ---- Copies ----

        /// <summary>Copies the serialized fields of src into dst (same type): references to objects in the map are
        /// replaced by their copies, arrays, lists and [Serializable] objects are copied deeply.</summary>
        internal static void CopyFields(object src, object dst, IDictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in Of(src.GetType()))
            {
                f.SetValue(dst, CloneValue(f.GetValue(src), map, depth));
            }
        }

        private static object CloneValue(object value, IDictionary<Object, Object> map, int depth)
        {
            if (value == null)
            {
                return null;
            }
            Object reference = value as Object;
            if ((object)reference != null)
            {
                Object copy;
                return map != null && map.TryGetValue(reference, out copy) ? copy : reference;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string)
            {
                return value;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CloneValue(array.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (IsList(t))
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object element in (IList)value)
                {
                    copy.Add(CloneValue(element, map, depth + 1));
                }
                return copy;
            }
            if (IsComposite(t))
            {
                if (depth >= MaxDepth)
                {
                    return null;
                }
                (value as ISerializationCallbackReceiver)?.OnBeforeSerialize();
                object copy = NewInstance(t);
                CopyFields(value, copy, map, depth + 1);
                (copy as ISerializationCallbackReceiver)?.OnAfterDeserialize();
                return copy;
            }
            if (IsEngineClass(t))
            {
                return s_MemberwiseClone.Invoke(value, null);
            }
            return value;
        }
    }
}
