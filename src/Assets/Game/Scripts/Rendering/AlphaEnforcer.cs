/*
 * Runs in edit mode too and, each frame, follows the finalAlpha of the nearest UIRect on this
 * object or its parents. It calls the subclass's ApplyAlpha only when that value changes, and
 * looks up its references again when the transform's parent changes.
 */
using UnityEngine;

namespace Kitty.Rendering {
    [ExecuteInEditMode]
    public abstract class AlphaEnforcer : MonoBehaviour {
        private Transform parent;
        private UIRect parentRect;

        /// <summary>
        /// Starts at -1 so that the first frame with a UIRect always applies.
        /// </summary>
        private float currentAlpha = -1f;

        protected AlphaEnforcer() {

        }

        public float ParentAlpha { get { return this.currentAlpha; } }

        private void Start() {
            this.UpdateReferences();
        }

        protected virtual void Update() {
            if (parentRect == null) {
                return;
            }

            if (this.parent != transform.parent) {
                this.UpdateReferences();
            }

            if (this.currentAlpha == parentRect.finalAlpha) {
                return;
            }

            this.currentAlpha = parentRect.finalAlpha;
            this.ApplyAlpha();
        }

        protected void UpdateReferences() {
            this.parent = transform.parent;
            this.parentRect = GetComponentInParent<UIRect>();
        }

        protected abstract void ApplyAlpha();
    }
}
