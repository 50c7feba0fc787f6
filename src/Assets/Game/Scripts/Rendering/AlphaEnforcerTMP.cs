/*
 * Passes the parent UI alpha to the TextMeshPro on this object, whose reference is fetched once
 * and then kept.
 */
using TMPro;
using UnityEngine;

namespace Kitty.Rendering {
    [RequireComponent(typeof(TextMeshPro))]
    [ExecuteInEditMode]
    public class AlphaEnforcerTMP : AlphaEnforcer {
        [SerializeField]
        [HideInInspector]
        private TextMeshPro textMeshPro;

        public AlphaEnforcerTMP() {

        }

        protected override void ApplyAlpha() {
            if (this.textMeshPro == null) {
                this.textMeshPro = GetComponent<TextMeshPro>();
            }

            this.textMeshPro.parentAlpha = ParentAlpha;
        }
    }
}
