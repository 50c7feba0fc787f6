// Stand-in for Unity's Material and Shader: shader properties kept in a dictionary; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();

        public Shader()
        {
        }

        /// <summary>The shader of that name (shaders are not compiled, so any name gives a placeholder).</summary>
        public static Shader Find(string name)
        {
            // Unity's Shader.Find returns null for a name with no shader; here a placeholder is
            // made and cached, so two calls with the same name give the same object.
            if (name == null)
            {
                return null;
            }
            if (!shaders.TryGetValue(name, out Shader shader))
            {
                shader = new Shader { name = name };
                shaders[name] = shader;
            }
            return shader;
        }

        /// <summary>A stable id per property name for this run.</summary>
        public static int PropertyToID(string name)
        {
            lock (propertyIds)
            {
                if (!propertyIds.TryGetValue(name ?? string.Empty, out int id))
                {
                    id = propertyIds.Count + 1;
                    propertyIds[name ?? string.Empty] = id;
                }
                return id;
            }
        }
    }

    public class Material : Object
    {
        private Dictionary<int, object> properties = new Dictionary<int, object>();

        public Shader shader;
        public int renderQueue = -1;

        public Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : string.Empty;
        }

        public Material(Material source)
        {
            shader = source.shader;
            renderQueue = source.renderQueue;
            name = source.name;
            properties = new Dictionary<int, object>(source.properties);
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));

        /// <summary>
        /// True only once a value was set for that id on this material; Unity instead answers
        /// whether the material's shader declares the property.
        /// </summary>
        public bool HasProperty(int nameID) => properties.ContainsKey(nameID);

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);

        public void SetColor(int nameID, Color value) => properties[nameID] = value;

        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));

        public Color GetColor(int nameID) => Get<Color>(nameID);

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);

        public void SetFloat(int nameID, float value) => properties[nameID] = value;

        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));

        public float GetFloat(int nameID) => Get<float>(nameID);

        public void SetInt(string name, int value) => SetFloat(name, value);

        public void SetInt(int nameID, int value) => SetFloat(nameID, value);

        public int GetInt(string name) => (int)GetFloat(name);

        public int GetInt(int nameID) => (int)GetFloat(nameID);

        public void SetVector(string name, Vector4 value) => properties[Shader.PropertyToID(name)] = value;

        public Vector4 GetVector(string name) => Get<Vector4>(Shader.PropertyToID(name));

        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);

        public void SetTexture(int nameID, Texture value) => properties[nameID] = value;

        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));

        public Texture GetTexture(int nameID) => Get<Texture>(nameID);

        public void SetTextureOffset(string name, Vector2 value) => properties[Shader.PropertyToID(name + "_ST.offset")] = value;

        public Vector2 GetTextureOffset(string name) => Get<Vector2>(Shader.PropertyToID(name + "_ST.offset"));

        internal override Object InstantiateCopy()
        {
            var copy = (Material)base.InstantiateCopy();
            copy.properties = new Dictionary<int, object>(properties);
            return copy;
        }

        private T Get<T>(int nameID)
        {
            // An unset property gives the type's default here (zero, a transparent black, null),
            // where Unity gives the shader's default value for that property.
            return properties.TryGetValue(nameID, out object value) && value is T typed ? typed : default(T);
        }
    }
}
