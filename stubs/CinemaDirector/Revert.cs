// Stand-in for Cinema Director's revert helpers (CinemaDirector.Helpers): items that cache state and put it back when a cutscene ends.
using System.Reflection;
using UnityEngine;

namespace CinemaDirector.Helpers
{
    public enum RevertMode
    {
        Revert,
        Finalize
    }

    public interface IRevertable
    {
        RevertMode EditorRevertMode { get; set; }
        RevertMode RuntimeRevertMode { get; set; }
        RevertInfo[] CacheState();
    }

    /// <summary>A member's value to put back on an object: a property or field by name.</summary>
    public class RevertInfo
    {
        private readonly MonoBehaviour monoBehaviour;
        private readonly object instance;
        private readonly string memberName;
        private readonly object value;

        public RevertInfo(MonoBehaviour monoBehaviour, object obj, string memberName, object value)
        {
            this.monoBehaviour = monoBehaviour;
            instance = obj;
            this.memberName = memberName;
            this.value = value;
        }

        public MonoBehaviour MonoBehaviour { get { return monoBehaviour; } }

        public void Revert()
        {
            if (instance == null || (instance is Object && (Object)instance == null))
            {
                return;
            }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            PropertyInfo property = instance.GetType().GetProperty(memberName, flags);
            if (property != null && property.CanWrite)
            {
                property.SetValue(instance, value, null);
                return;
            }
            FieldInfo field = instance.GetType().GetField(memberName, flags);
            if (field != null)
            {
                field.SetValue(instance, value);
            }
        }
    }
}
