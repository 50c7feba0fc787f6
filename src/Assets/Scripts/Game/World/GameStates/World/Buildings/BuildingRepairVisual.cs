/*
 * Marks the root of an instantiated repair-effect asset and winds it down. StopVisuals destroys
 * every object carrying an Animator and halts particle emission, and the serialized
 * AutoDestructTime tells the owner how long to wait before removing the effect.
 */
using UnityEngine;

namespace Kitty.GameStates.World.Buildings
{
    public class BuildingRepairVisual : MonoBehaviour
    {

        [SerializeField] private float autoDestructTime;
        public float AutoDestructTime { get { return autoDestructTime; } }

        public BuildingRepairVisual()
        {
        }

        /// <summary>
        /// Stops any visuals from playing.
        /// </summary>
        public void StopVisuals()
        {
            // The true argument includes inactive children, so disabled animators are destroyed as
            // well.
            Animator[] animators = this.gameObject.GetComponentsInChildren<Animator>(true);
            foreach (Animator animator in animators)
            {
                Destroy(animator.gameObject);
            }

            ParticleSystem[] particleSystems = this.gameObject.GetComponentsInChildren<ParticleSystem>(true);
            foreach (ParticleSystem particleSystem in particleSystems)
            {
                var main = particleSystem.main;
                // Looping is turned off before Stop(true), which halts emission on this system and
                // its children while already emitted particles finish.
                main.loop = false;
                particleSystem.Stop(true);
            }
        }
    }
}
