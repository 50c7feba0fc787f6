using UnityEngine;
using Kitty.Managers;

namespace Kitty.UI.Popup
{
    /// <summary>
    /// Base for pop-up transition effects. Subclasses are set up through Init, run the effect in
    /// Begin, and call Complete when it ends so the stored callback fires.
    /// </summary>
    public abstract class BaseTransition
    {
        protected PopupTransitionDef popupTransitionDef;        // Pop-up transition setting properties.

        protected BasePopup targetPopup;                        // Reference to the relevant pop-up.
        private System.Action onCompleteCallback = null;        // Callback invoked when transition complete.

        /// <summary>
        /// Begins the transition effect.
        /// </summary>
        public abstract void Begin();

        /// <summary>
        /// Initialize the transition effect.
        /// </summary>
        /// <param name="targetPopup">The target pop-up for this transition.</param>
        /// <param name="popupTransitionDef">Transition settings.</param>
        /// <param name="onCompleteCallback">Callback that will be invoked on completion of transition.</param>
        public virtual void Init(BasePopup targetPopup, PopupTransitionDef popupTransitionDef, System.Action onCompleteCallback)
        {
            this.targetPopup = targetPopup;
            this.popupTransitionDef = popupTransitionDef;
            this.onCompleteCallback = onCompleteCallback;
        }

        /// <summary>
        /// Called on completion of transition.
        /// Can execute additional logic like invoke a callback.
        /// </summary>
        protected virtual void Complete()
        {
            // A null callback is allowed, and completion then does nothing beyond what subclasses
            // add.
            if (this.onCompleteCallback != null)
            {
                this.onCompleteCallback.Invoke();
            }
        }
    }
}
