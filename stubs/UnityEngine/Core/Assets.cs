// Stand-in for Unity's UnityEngine.ScriptableObject and UnityEngine.TextAsset: data assets.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        /// <summary>A new instance with Unity's field defaults; Awake and OnEnable are called.</summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject instance = Construct(type);
            if (instance == null)
            {
                return null;
            }
            SerializedFields.FillDefaults(instance);
            instance.SendCreated();
            return instance;
        }

        internal static ScriptableObject Construct(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("Instance of " + type + " couldn't be created because it is not a non-abstract ScriptableObject type.");
                return null;
            }
            return (ScriptableObject)Activator.CreateInstance(type, true);
        }

        /// <summary>Awake then OnEnable, as on creation or load.</summary>
        internal void SendCreated()
        {
            MessageSet m = Lifecycle.Messages(GetType());
            Lifecycle.Send(this, m.Awake);
            Lifecycle.Send(this, m.OnEnable);
        }
    }

    public class TextAsset : Object
    {
        /// <summary>
        /// Only the text is kept; Unity's TextAsset also exposes the raw file bytes, which this
        /// stub has no member for.
        /// </summary>
        private readonly string m_Text;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            m_Text = text ?? "";
        }

        public string text
        {
            get { return m_Text; }
        }

        public override string ToString()
        {
            return m_Text;
        }
    }
}
