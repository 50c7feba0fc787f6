// Stand-in for LostPolygon Swift Shadows' SwiftShadow component: it registers while enabled and draws nothing.
using UnityEngine;

namespace LostPolygon.SwiftShadows
{
    public class SwiftShadow : MonoBehaviour
    {
        /// <summary>True while the shadow is registered with the (absent) shadow renderer.</summary>
        public bool IsRegistered { get; private set; }

        public void RegisterShadow()
        {
            IsRegistered = true;
        }

        public void UnregisterShadow()
        {
            IsRegistered = false;
        }

        protected virtual void OnEnable()
        {
            RegisterShadow();
        }

        protected virtual void OnDisable()
        {
            UnregisterShadow();
        }
    }
}
