/*
 * Fades a particle system with the parent UI alpha by scaling the stored original start-color
 * alpha, both for particles emitted later and for those already alive.
 */
using UnityEngine;

namespace Kitty.Rendering {
    [ExecuteInEditMode]
    [RequireComponent(typeof(ParticleSystem))]
    public class AlphaEnforcerParticle : AlphaEnforcer {
        [HideInInspector]
        [SerializeField]
        private ParticleSystem uiParticleSystem;

        [SerializeField]
        [HideInInspector]
        private Color originalStartColor;

        public AlphaEnforcerParticle() {

        }

        protected override void ApplyAlpha() {
            if (this.uiParticleSystem == null) {
                this.uiParticleSystem = GetComponent<ParticleSystem>();
            }

            var color = this.uiParticleSystem.main.startColor.color;
            color.a = this.originalStartColor.a * this.ParentAlpha;

            // startColor is a struct, so it is copied, changed and assigned back through the main
            // module.
            var main = this.uiParticleSystem.main;
            {
                var startColor = main.startColor;
                startColor.color = color;
                main.startColor = startColor;
            }

            this.UpdateAllParticles(color.a);
        }

        private void UpdateAllParticles(float targetAlpha) {
            // The buffer is sized to maxParticles and built anew on each call, and only the
            // returned count of particles is written back.
            ParticleSystem.Particle[] particlesBuffer = new ParticleSystem.Particle[uiParticleSystem.main.maxParticles];
            int count = uiParticleSystem.GetParticles(particlesBuffer);
            // The cast truncates, e.g. an alpha of 0.5 gives 127.
            byte alpha = (byte)(targetAlpha * 255);
            for (int i = 0; i < count; i++) {
                var color32 = particlesBuffer[i].startColor;
                color32.a = alpha;
                particlesBuffer[i].startColor = color32;
            }
            uiParticleSystem.SetParticles(particlesBuffer, count);
        }
    }
}
