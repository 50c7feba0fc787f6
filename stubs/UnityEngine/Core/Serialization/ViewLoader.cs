// Stand-in for Unity's prefab and asset import: GameObject assets from JSON view files (.prefab), ScriptableObjects from .asset.
//
// VIEW FILE FORMAT (Resources path "A/B" = file "A/B.prefab"). Each node:
// {
//   "name": "WorldUI",            object name (default: the file name for the root, "GameObject" for a child,
//                                 the prefab's name for a "prefab" node)
//   "active": true,               activeSelf (default true)
//   "layer": 5 or "UI",           layer number or name (LayerMask.NameToLayer)
//   "tag": "Untagged",
//   "position": [x, y, z],        local position
//   "rotation": [x, y, z],        local rotation, Euler angles in degrees
//   "scale": [x, y, z],           local scale
//   "rectTransform": true,        the Transform is a RectTransform; then also "anchorMin", "anchorMax",
//                                 "anchoredPosition", "sizeDelta", "pivot": [x, y]
//   "components": [
//     {"type": "Kitty.GameStates.World.WorldUI",   full type name (nested types as Outer+Inner), from any loaded assembly
//      "enabled": true,                           Behaviour.enabled (default true)
//      "fields": {"fieldName": value, ...}}       serialized fields, see below
//   ],
//   "children": [ ...nodes... ],
//   "prefab": "Other/Path"        this node is a copy of the view "Other/Path"; this node's name, active, layer, tag and
//                                 transform values are applied on top; a listed component whose type the copy already
//                                 has sets that component's fields (others are added); a child node without "prefab"
//                                 whose name matches a child of the copy is applied on top of that child in the same
//                                 way, other child nodes are added after the copy's children
// }
// Keys starting with "//" and JSON comments are ignored. Transform and RectTransform are never listed as components. A listed component
// of a type already added through [RequireComponent] sets the fields of that one instead of adding a second.
//
// FIELD VALUES follow Unity's serialization: public instance fields and [SerializeField] non-public ones, base classes'
// too; not static, const, readonly or [NonSerialized]; of serializable types.
//   numbers, strings, bools; enums by name ("A, B" for flags) or number; arrays and List<T> as JSON arrays;
//   [Serializable] classes and structs as objects {"field": value, ...};
//   Vector2/3/4 as [x, y(, z(, w))] or {"x": .., "y": ..}; Quaternion as [x, y, z, w] or Euler degrees [x, y, z];
//   Color as [r, g, b(, a)] in 0..1; Color32 as [r, g, b(, a)] in 0..255; Rect as {"x", "y", "width", "height"};
//   Bounds as {"center": [..], "size": [..]}; LayerMask as a number or an array of layer names;
//   a reference to a UnityEngine.Object as a string:
//     "#" the view's root, "#A/B" the object at that path below the root (inactive objects too): a GameObject field gets
//     that object, a component-typed field its component of that type (its Transform for a Transform field);
//     "res:Some/Path" is Resources.Load("Some/Path", fieldType).
//   References in a nested prefab's own file are resolved against that file's root.
// After the view is built, every serialized field left unset gets what Unity gives it: "" for strings, empty arrays and
// lists, new [Serializable] objects; a field of a component type or of GameObject type gets a blank active child object,
// named after the field, holding a component of that type, completed the same way. The chain starts with the view's
// component, so a field of a type already on it (such as the component's own type) stays null, as do fields of abstract
// types and interfaces. A field given JSON null stays null. Then OnAfterDeserialize on every object implementing
// ISerializationCallbackReceiver, inner objects first.
//
// ASSET FILE FORMAT (Resources path "A/B" = file "A/B.asset"):
//   {"type": "Full.Type.Name", "fields": {...}}  a ScriptableObject of that type named after the file, fields as above
//   (no "#" references), unset fields given Unity's defaults, then OnAfterDeserialize, Awake and OnEnable.
//   With "type": "UnityEngine.AnimationClip" the file is a legacy animation clip: "m_Length", "m_Loop" and "m_Events" (each
//   {"time", "functionName", "stringParameter", ...}), for an Animation's clips ("res:Path" in its "m_Animations").
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine.StandIn
{
    internal static class ViewLoader
    {
        private static readonly HashSet<string> s_NodeKeys = new HashSet<string>
        {
            "name", "active", "layer", "tag", "position", "rotation", "scale", "rectTransform", "anchorMin", "anchorMax",
            "anchoredPosition", "sizeDelta", "pivot", "components", "children", "prefab"
        };

        private static readonly HashSet<string> s_ComponentKeys = new HashSet<string> { "type", "enabled", "fields" };
        private static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
        private static bool s_ReferencesLoaded;

        private sealed class Context
        {
            public string Path;
            public GameObject Root;
            public readonly List<KeyValuePair<Component, JObject>> Fields = new List<KeyValuePair<Component, JObject>>();
            public readonly List<Component> Added = new List<Component>();
            public readonly List<Component> Overridden = new List<Component>();
            public readonly ExplicitNulls ExplicitNulls = new ExplicitNulls();
            public readonly HashSet<GameObject> FromPrefab = new HashSet<GameObject>(ReferenceEqualityComparer.Instance);
        }

        private sealed class ViewException : Exception
        {
            public ViewException(string message) : base(message)
            {
            }
        }

        // ---- Views ----

        internal static GameObject LoadView(string file, string path)
        {
            JObject json = JObject.Parse(File.ReadAllText(file));
            Context ctx = new Context { Path = path };
            GameObject root = BuildNode(json, null, ctx, System.IO.Path.GetFileNameWithoutExtension(file), null);
            ctx.Root = root;
            foreach (KeyValuePair<Component, JObject> pending in ctx.Fields)
            {
                ApplyFields(pending.Key, pending.Value, ctx);
            }
            Completion how = new Completion { Placeholders = true, Callbacks = true, ExplicitNulls = ctx.ExplicitNulls };
            foreach (Component c in ctx.Added)
            {
                if (Object.IsAlive(c))
                {
                    SerializedFields.Complete(c, c.m_GameObject, how, new List<Type> { c.GetType() }, 0);
                }
            }
            foreach (Component c in ctx.Overridden)
            {
                ISerializationCallbackReceiver receiver = c as ISerializationCallbackReceiver;
                if (receiver != null)
                {
                    try
                    {
                        receiver.OnAfterDeserialize();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e, c);
                    }
                }
            }
            return root;
        }

        /// <summary>Builds a node, or applies it on top of an object that a prefab copy brought (existing).</summary>
        private static GameObject BuildNode(JObject node, Transform parent, Context ctx, string defaultName, GameObject existing)
        {
            foreach (JProperty p in node.Properties())
            {
                if (!s_NodeKeys.Contains(p.Name) && !p.Name.StartsWith("//", StringComparison.Ordinal))
                {
                    Error(ctx, "unknown key '" + p.Name + "' in node '" + (string)node["name"] + "'");
                }
            }

            GameObject go = existing;
            string prefab = (string)node["prefab"];
            if (go == null && prefab != null)
            {
                GameObject asset = (GameObject)Resources.Load(prefab, typeof(GameObject));
                if (asset == null)
                {
                    Error(ctx, "prefab '" + prefab + "' not found");
                }
                else
                {
                    go = Cloner.CopyAsAsset(asset, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance));
                    MarkFromPrefab(go, ctx);
                }
            }
            if (go == null)
            {
                go = GameObject.CreateDetached(defaultName);
            }
            if (existing == null && parent != null)
            {
                go.m_Transform.Attach(parent);
            }

            string where = "node '" + ((string)node["name"] ?? go.name) + "'";
            try
            {
                ApplyNodeValues(go, node, ctx);
            }
            catch (Exception e)
            {
                Error(ctx, where + ": " + e.Message);
            }

            bool fromPrefab = ctx.FromPrefab.Contains(go);
            HashSet<Component> prefabComponents = new HashSet<Component>(ReferenceEqualityComparer.Instance);
            if (fromPrefab)
            {
                prefabComponents.UnionWith(go.m_Components);
            }
            HashSet<Component> claimed = new HashSet<Component>(ReferenceEqualityComparer.Instance);
            JArray components = node["components"] as JArray;
            if (components != null)
            {
                foreach (JToken token in components)
                {
                    AddListedComponent(go, token as JObject, claimed, prefabComponents, ctx, where);
                }
            }
            foreach (Component c in go.m_Components)
            {
                if (!(c is Transform) && !prefabComponents.Contains(c) && !ctx.Added.Contains(c))
                {
                    ctx.Added.Add(c);
                }
            }

            JArray children = node["children"] as JArray;
            if (children != null)
            {
                foreach (JToken child in children)
                {
                    JObject childNode = child as JObject;
                    if (childNode == null)
                    {
                        Error(ctx, where + ": a child is not an object");
                        continue;
                    }
                    GameObject match = null;
                    string childName = (string)childNode["name"];
                    if (fromPrefab && childNode["prefab"] == null && childName != null)
                    {
                        foreach (Transform t in go.m_Transform.m_Children)
                        {
                            if (t.m_GameObject.name == childName && ctx.FromPrefab.Contains(t.m_GameObject))
                            {
                                match = t.m_GameObject;
                                break;
                            }
                        }
                    }
                    BuildNode(childNode, go.m_Transform, ctx, "GameObject", match);
                }
            }
            return go;
        }

        private static void MarkFromPrefab(GameObject go, Context ctx)
        {
            ctx.FromPrefab.Add(go);
            foreach (Transform child in go.m_Transform.m_Children)
            {
                MarkFromPrefab(child.m_GameObject, ctx);
            }
        }

        private static void ApplyNodeValues(GameObject go, JObject node, Context ctx)
        {
            if (node["name"] != null)
            {
                go.name = (string)node["name"];
            }
            if (node["rectTransform"] != null && (bool)node["rectTransform"])
            {
                go.EnsureRectTransform();
            }
            if (node["active"] != null)
            {
                go.m_ActiveSelf = (bool)node["active"];
            }
            JToken layer = node["layer"];
            if (layer != null)
            {
                int number = layer.Type == JTokenType.String ? LayerMask.NameToLayer((string)layer) : (int)layer;
                if (number < 0 || number > 31)
                {
                    throw new ViewException("no layer " + layer);
                }
                go.layer = number;
            }
            if (node["tag"] != null)
            {
                go.tag = (string)node["tag"];
            }
            Transform t = go.m_Transform;
            if (node["position"] != null)
            {
                t.m_LocalPosition = (Vector3)Convert(node["position"], typeof(Vector3), ctx);
            }
            if (node["rotation"] != null)
            {
                t.m_LocalRotation = Quaternion.Euler((Vector3)Convert(node["rotation"], typeof(Vector3), ctx));
            }
            if (node["scale"] != null)
            {
                t.m_LocalScale = (Vector3)Convert(node["scale"], typeof(Vector3), ctx);
            }
            RectTransform rect = t as RectTransform;
            string[] rectKeys = { "anchorMin", "anchorMax", "anchoredPosition", "sizeDelta", "pivot" };
            foreach (string key in rectKeys)
            {
                if (node[key] == null)
                {
                    continue;
                }
                if (rect == null)
                {
                    throw new ViewException("'" + key + "' needs \"rectTransform\": true");
                }
                Vector2 v = (Vector2)Convert(node[key], typeof(Vector2), ctx);
                switch (key)
                {
                    case "anchorMin": rect.anchorMin = v; break;
                    case "anchorMax": rect.anchorMax = v; break;
                    case "anchoredPosition": rect.anchoredPosition = v; break;
                    case "sizeDelta": rect.sizeDelta = v; break;
                    default: rect.pivot = v; break;
                }
            }
        }

        private static void AddListedComponent(GameObject go, JObject entry, HashSet<Component> claimed, HashSet<Component> fromPrefab, Context ctx, string where)
        {
            if (entry == null)
            {
                Error(ctx, where + ": a component is not an object");
                return;
            }
            foreach (JProperty p in entry.Properties())
            {
                if (!s_ComponentKeys.Contains(p.Name) && !p.Name.StartsWith("//", StringComparison.Ordinal))
                {
                    Error(ctx, where + ": unknown component key '" + p.Name + "'");
                }
            }
            string typeName = (string)entry["type"];
            Type type = FindType(typeName);
            if (type == null || !typeof(Component).IsAssignableFrom(type))
            {
                Error(ctx, where + ": no component type '" + typeName + "'");
                return;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                Error(ctx, where + ": Transform is not listed as a component (use \"rectTransform\": true)");
                return;
            }
            Component component = null;
            foreach (Component c in go.m_Components)
            {
                if (c.GetType() == type && !claimed.Contains(c))
                {
                    component = c;
                    break;
                }
            }
            if (component == null)
            {
                component = go.AddComponent(type);
                if (component == null)
                {
                    return;
                }
            }
            claimed.Add(component);
            if (entry["enabled"] != null)
            {
                SetEnabled(component, (bool)entry["enabled"], ctx, where);
            }
            JObject fields = entry["fields"] as JObject;
            if (fields != null)
            {
                ctx.Fields.Add(new KeyValuePair<Component, JObject>(component, fields));
            }
            if (fromPrefab.Contains(component))
            {
                ctx.Overridden.Add(component);
            }
        }

        private static void SetEnabled(Component component, bool enabled, Context ctx, string where)
        {
            Behaviour behaviour = component as Behaviour;
            if ((object)behaviour != null)
            {
                behaviour.m_Enabled = enabled;
                return;
            }
            PropertyInfo property = component.GetType().GetProperty("enabled", BindingFlags.Instance | BindingFlags.Public);
            if (property != null && property.CanWrite && property.PropertyType == typeof(bool))
            {
                property.SetValue(component, enabled);
            }
            else
            {
                Error(ctx, where + ": " + component.GetType().FullName + " cannot be enabled or disabled");
            }
        }

        // ---- Assets ----

        internal static Object LoadScriptableObject(string file, string path)
        {
            JObject json = JObject.Parse(File.ReadAllText(file));
            string typeName = (string)json["type"];
            Type type = FindType(typeName);
            if (type == typeof(AnimationClip))
            {
                return LoadClip(file, path, json);
            }
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
            {
                throw new ViewException("no ScriptableObject type '" + typeName + "'");
            }
            ScriptableObject asset = ScriptableObject.Construct(type);
            asset.name = System.IO.Path.GetFileNameWithoutExtension(file);
            Context ctx = new Context { Path = path };
            JObject fields = json["fields"] as JObject;
            if (fields != null)
            {
                ApplyFields(asset, fields, ctx);
            }
            SerializedFields.Complete(asset, null, new Completion { Callbacks = true, ExplicitNulls = ctx.ExplicitNulls }, null, 0);
            asset.SendCreated();
            return asset;
        }

        // An AnimationClip asset: its length, loop and events (m_Length, m_Loop, m_Events) as fields.
        private static AnimationClip LoadClip(string file, string path, JObject json)
        {
            AnimationClip clip = new AnimationClip();
            clip.name = System.IO.Path.GetFileNameWithoutExtension(file);
            JObject fields = json["fields"] as JObject;
            if (fields != null)
            {
                ApplyFields(clip, fields, new Context { Path = path });
            }
            return clip;
        }

        // ---- Field values ----

        private static void ApplyFields(object target, JObject fields, Context ctx)
        {
            Type type = target.GetType();
            foreach (JProperty p in fields.Properties())
            {
                if (p.Name.StartsWith("//", StringComparison.Ordinal))
                {
                    continue;
                }
                FieldInfo field = SerializedFields.Find(type, p.Name);
                if (field == null)
                {
                    Error(ctx, type.FullName + " has no serialized field '" + p.Name + "'");
                    continue;
                }
                try
                {
                    if (p.Value.Type == JTokenType.Null)
                    {
                        ctx.ExplicitNulls.Add(target, field);
                    }
                    field.SetValue(target, Convert(p.Value, field.FieldType, ctx));
                }
                catch (Exception e)
                {
                    Error(ctx, type.FullName + "." + p.Name + ": " + e.Message);
                }
            }
        }

        private static object Convert(JToken token, Type type, Context ctx)
        {
            if (token.Type == JTokenType.Null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type == typeof(string))
            {
                return token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
            }
            if (type.IsEnum)
            {
                return token.Type == JTokenType.String ? Enum.Parse(type, (string)token, true) : Enum.ToObject(type, token.Value<long>());
            }
            if (type.IsPrimitive)
            {
                JValue value = token as JValue;
                if (value == null)
                {
                    throw new ViewException("expected a " + type.Name + ", got " + token.Type);
                }
                return System.Convert.ChangeType(value.Value, type, CultureInfo.InvariantCulture);
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (token.Type != JTokenType.String)
                {
                    throw new ViewException("a reference is a string \"#path\" or \"res:path\"");
                }
                return Reference((string)token, type, ctx);
            }
            Type elementType = SerializedFields.ElementType(type);
            if (elementType != null)
            {
                JArray array = token as JArray;
                if (array == null)
                {
                    throw new ViewException("expected an array");
                }
                IList list = type.IsArray ? (IList)Array.CreateInstance(elementType, array.Count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < array.Count; i++)
                {
                    object element = Convert(array[i], elementType, ctx);
                    if (type.IsArray)
                    {
                        list[i] = element;
                    }
                    else
                    {
                        list.Add(element);
                    }
                }
                return list;
            }
            if (token is JArray numbers)
            {
                return FromArray(numbers, type);
            }
            if (type == typeof(LayerMask))
            {
                return (LayerMask)token.Value<int>();
            }
            JObject obj = token as JObject;
            if (obj == null)
            {
                throw new ViewException("expected an object for " + type.Name);
            }
            if (type == typeof(Rect))
            {
                return new Rect(Float(obj, "x"), Float(obj, "y"), Float(obj, "width"), Float(obj, "height"));
            }
            if (type == typeof(Bounds))
            {
                return new Bounds((Vector3)Convert(obj["center"], typeof(Vector3), ctx), (Vector3)Convert(obj["size"], typeof(Vector3), ctx));
            }
            object instance = SerializedFields.NewInstance(type);
            foreach (JProperty p in obj.Properties())
            {
                FieldInfo field = SerializedFields.Find(type, p.Name);
                if (field == null)
                {
                    throw new ViewException(type.FullName + " has no serialized field '" + p.Name + "'");
                }
                if (p.Value.Type == JTokenType.Null && !type.IsValueType)
                {
                    ctx.ExplicitNulls.Add(instance, field);
                }
                field.SetValue(instance, Convert(p.Value, field.FieldType, ctx));
            }
            return instance;
        }

        private static float Float(JObject obj, string key)
        {
            return obj[key] != null ? obj[key].Value<float>() : 0f;
        }

        private static object FromArray(JArray array, Type type)
        {
            if (type == typeof(LayerMask))
            {
                string[] names = new string[array.Count];
                for (int i = 0; i < names.Length; i++)
                {
                    names[i] = (string)array[i];
                }
                return (LayerMask)LayerMask.GetMask(names);
            }
            float[] v = new float[array.Count];
            for (int i = 0; i < v.Length; i++)
            {
                v[i] = array[i].Value<float>();
            }
            float At(int i, float fallback) => i < v.Length ? v[i] : fallback;
            if (type == typeof(Vector2))
            {
                return new Vector2(At(0, 0f), At(1, 0f));
            }
            if (type == typeof(Vector3))
            {
                return new Vector3(At(0, 0f), At(1, 0f), At(2, 0f));
            }
            if (type == typeof(Vector4))
            {
                return new Vector4(At(0, 0f), At(1, 0f), At(2, 0f), At(3, 0f));
            }
            if (type == typeof(Quaternion))
            {
                return v.Length == 3 ? Quaternion.Euler(v[0], v[1], v[2]) : new Quaternion(At(0, 0f), At(1, 0f), At(2, 0f), At(3, 1f));
            }
            if (type == typeof(Color))
            {
                return new Color(At(0, 0f), At(1, 0f), At(2, 0f), At(3, 1f));
            }
            if (type == typeof(Color32))
            {
                return new Color32((byte)At(0, 0f), (byte)At(1, 0f), (byte)At(2, 0f), (byte)At(3, 255f));
            }
            throw new ViewException(type.Name + " cannot be given as an array");
        }

        private static Object Reference(string text, Type type, Context ctx)
        {
            if (text.StartsWith("res:", StringComparison.Ordinal))
            {
                return Resources.Load(text.Substring(4), type);
            }
            if (!text.StartsWith("#", StringComparison.Ordinal))
            {
                throw new ViewException("a reference is \"#path\" or \"res:path\", not '" + text + "'");
            }
            if (ctx.Root == null)
            {
                throw new ViewException("no view root to resolve '" + text + "' against");
            }
            string path = text.Substring(1).Trim('/');
            Transform target = path.Length == 0 ? ctx.Root.m_Transform : ctx.Root.m_Transform.Find(path);
            if (target == null)
            {
                throw new ViewException("no object at '" + text + "'");
            }
            GameObject go = target.m_GameObject;
            if (type.IsAssignableFrom(typeof(GameObject)))
            {
                return go;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                Component component = go.GetComponent(type);
                if (component == null)
                {
                    throw new ViewException("'" + text + "' has no " + type.Name);
                }
                return component;
            }
            throw new ViewException("a " + type.Name + " cannot refer to an object of the view");
        }

        // ---- Types ----

        /// <summary>A type by full name (Namespace.Outer+Nested) from any loaded assembly, or the assemblies the program references.</summary>
        internal static Type FindType(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            Type type;
            if (s_Types.TryGetValue(name, out type))
            {
                return type;
            }
            type = Search(name);
            if (type == null && !s_ReferencesLoaded)
            {
                s_ReferencesLoaded = true;
                LoadReferences(Assembly.GetEntryAssembly(), new HashSet<string>());
                type = Search(name);
            }
            if (type != null)
            {
                s_Types[name] = type;
            }
            return type;
        }

        private static Type Search(string name)
        {
            Type type = Type.GetType(name, false);
            if (type != null)
            {
                return type;
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(name, false);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }

        private static void LoadReferences(Assembly assembly, HashSet<string> seen)
        {
            if (assembly == null)
            {
                return;
            }
            foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
            {
                if (!seen.Add(reference.FullName))
                {
                    continue;
                }
                try
                {
                    LoadReferences(Assembly.Load(reference), seen);
                }
                catch (Exception)
                {
                    // An optional reference that is not there: nothing to search in it.
                }
            }
        }

        private static void Error(Context ctx, string message)
        {
            Debug.LogError("View '" + ctx.Path + "': " + message);
        }
    }
}
