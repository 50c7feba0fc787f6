/*
 * Relays named effect requests to listeners through UnityEvents that carry the string argument. It
 * also spawns a detached world-space copy of a prefab named in an animation event. Each relay
 * method only invokes its matching event; apart from that spawn, the component does no particle
 * work itself.
 */
#region

using gs;
using gs.log;
using UnityEngine;
using Core;
using UnityEngine.Events;

#endregion

namespace Kitty.Misc
{
    public class AnimatorFXProxy : MonoBehaviour
    {
        #region Nested Types

        /// <summary>
        /// A concrete string event type shared by all the relays.
        /// </summary>
        public class AnimatorFXProxyEvent : UnityEvent<string>
        {
        }

        #endregion

        #region Fields

        /// <summary>
        /// NonSerialized keeps Unity from serializing these events. Listeners are attached in code,
        /// and every event exists from construction.
        /// </summary>
        [System.NonSerialized]
        public AnimatorFXProxyEvent PlayParticleSystemEvent = new AnimatorFXProxyEvent();

        [System.NonSerialized]
        public AnimatorFXProxyEvent StopParticleSystemEvent = new AnimatorFXProxyEvent();

        [System.NonSerialized]
        public AnimatorFXProxyEvent LoadParticleSystemEvent = new AnimatorFXProxyEvent();

        [System.NonSerialized]
        public AnimatorFXProxyEvent LoadAndPlayParticleSystemEvent = new AnimatorFXProxyEvent();

        [System.NonSerialized]
        public AnimatorFXProxyEvent StopAndUnloadParticleSystemEvent = new AnimatorFXProxyEvent();

        [System.NonSerialized]
        public AnimatorFXProxyEvent StopAndUnloadAllParticleSystemsEvent = new AnimatorFXProxyEvent();

        [System.NonSerialized]
        public AnimatorFXProxyEvent PlayCharacterEyesAnimationEvent = new AnimatorFXProxyEvent();

        private static gs.log.Logger logger = LoggerFactory.GetLogger<AnimatorFXProxy>();

        #endregion

        #region Animation

        public void PlayParticleSystem(string name)
        {
            if (PlayParticleSystemEvent != null)
            {
                PlayParticleSystemEvent.Invoke(name);
            }
        }

        public void StopParticleSystem(string name)
        {
            if (StopParticleSystemEvent != null)
            {
                StopParticleSystemEvent.Invoke(name);
            }
        }

        public void LoadParticleSystem(string name)
        {
            if (LoadParticleSystemEvent != null)
            {
                LoadParticleSystemEvent.Invoke(name);
            }
        }

        public void LoadAndPlayParticleSystem(string name)
        {
            if (LoadAndPlayParticleSystemEvent != null)
            {
                LoadAndPlayParticleSystemEvent.Invoke(name);
            }
        }

        public void StopAndUnloadParticleSystem(string name)
        {
            if (StopAndUnloadParticleSystemEvent != null)
            {
                StopAndUnloadParticleSystemEvent.Invoke(name);
            }
        }

        /// <summary>
        /// The all-systems event carries null as its string.
        /// </summary>
        public void StopAndUnloadAllParticleSystems()
        {
            if (StopAndUnloadAllParticleSystemsEvent != null)
            {
                StopAndUnloadAllParticleSystemsEvent.Invoke(null);
            }
        }

        /// <summary>
        /// Plays an instance of this prefab asset in the world (i.e., clones and parents to this game
        /// object with no centering)
        /// </summary>
        public void PlayParticleSystemWorldInstance(AnimationEvent e)
        {
            // The prefab comes from the event's object field. Without it the call logs an error
            // and spawns nothing.
            GameObject child = e.objectReferenceParameter as GameObject;
            if (child == null)
            {
                logger.Error(
                    "Tried to play a particle system world instance with no PFX instance specified; be sure to set the 'object' field in the animation event.");
                return;
            }

            // An empty string parameter, or a name that finds nothing, falls back to this
            // transform.
            Transform parent = !string.IsNullOrEmpty(e.stringParameter) ? base.transform.FindTransformWithName(e.stringParameter, false) : base.transform;

            if (parent == null)
                parent = base.transform;

            // Parenting without keeping world pose puts the copy at the chosen transform with the
            // prefab's local pose. Detaching with world pose kept then leaves it at that spot, so
            // it no longer follows.
            GameObject fx = Instantiate(child);
            fx.transform.SetParent(parent, false);
            fx.transform.SetParent(null, true);
        }

        public void PlayCharacterEyesAnimation(string name)
        {
            if (PlayCharacterEyesAnimationEvent != null)
                PlayCharacterEyesAnimationEvent.Invoke(name);
        }

        #endregion
    }
}
