/*
 * Lets animation events drive named particle systems on an object, both systems already in its
 * hierarchy and ones reached through ParticleSystemProxy objects. Init stores both arrays, makes
 * sure an AnimatorFXProxy component is present and registers handlers on its six events, each
 * forwarding to the matching public method. Dispose disposes every proxy and removes those
 * handlers. When autoInitOnStart is set, Start calls Init with every ParticleSystem and
 * ParticleSystemProxy found in the children. Play and Stop act on a resolved ParticleSystem, while
 * Load, LoadAndPlay and StopAndUnload go to the first proxy with a matching name.
 */
using Kitty.GameStates.World;
using System;
using UnityEngine;
using gs;
using gs.log;

namespace Kitty.Misc
{
    public class ParticleSystemProxyController : MonoBehaviour
    {
        private static gs.log.Logger logger = LoggerFactory.GetLogger<ParticleSystemProxyController>();

        #region Serialized Fields and AnimatorFX

        /// <summary>
        /// When false, other code must call Init with the arrays; Dispose and the lookup methods
        /// iterate those arrays without null checks.
        /// </summary>
        [SerializeField]
        private bool autoInitOnStart;

        private AnimatorFXProxy animatorFXProxy;

        #endregion


        #region Private Members

        private ParticleSystem[] embeddedParticleSystems;

        private ParticleSystemProxy[] particleSystemProxies;

        #endregion


        #region Public Methods

        public void Init(ParticleSystem[] embeddedParticleSystems, ParticleSystemProxy[] particleSystemProxies)
        {
            this.embeddedParticleSystems = embeddedParticleSystems;
            this.particleSystemProxies = particleSystemProxies;

            animatorFXProxy = gameObject.AddMissingComponent<AnimatorFXProxy>();
            SetupAnimatorFXProxy();
        }

        /// <summary>
        /// Requires Init to have run first, since particleSystemProxies is iterated unchecked.
        /// </summary>
        public void Dispose()
        {
            foreach (ParticleSystemProxy proxy in particleSystemProxies)
            {
                proxy.Dispose();
            }

            CleanupAnimatorFXProxy();
        }

        /// <summary>
        /// An unknown name is ignored without a log, unlike the proxy-based methods below.
        /// </summary>
        public void PlayParticleSystem(String name)
        {
            ParticleSystem particleSystem = GetParticleSystem(name);

            if (particleSystem != null)
            {
                particleSystem.Play();
            }
        }

        public void StopParticleSystem(String name)
        {
            ParticleSystem particleSystem = GetParticleSystem(name);

            if (particleSystem != null)
            {
                particleSystem.Stop();
            }
        }

        /// <summary>
        /// Only the first proxy whose ParticleSystemName matches is loaded, and later proxies with
        /// the same name are left alone. If nothing matches, a warning is logged.
        /// </summary>
        public void LoadParticleSystem(String name)
        {
            foreach (ParticleSystemProxy proxy in particleSystemProxies)
            {
                if (proxy.ParticleSystemName == name)
                {
                    proxy.Load();
                    return;
                }
            }

            logger.Warn("No particle system proxy found on placeable '{0}', or particle system '{1} doesn't exist.'", gameObject.name, name);
        }

        public void LoadAndPlayParticleSystem(String name)
        {
            foreach (ParticleSystemProxy proxy in particleSystemProxies)
            {
                if (proxy.ParticleSystemName == name)
                {
                    proxy.LoadAndPlay();
                    return;
                }
            }

            logger.Warn("No particle system proxy found on placeable '{0}', or particle system '{1} doesn't exist.'", gameObject.name, name);
        }

        public void StopAndUnloadParticleSystem(String name)
        {
            foreach (ParticleSystemProxy proxy in particleSystemProxies)
            {
                if (proxy.ParticleSystemName == name)
                {
                    proxy.StopAndUnload();
                    return;
                }
            }

            logger.Warn("No particle system proxy found on placeable '{0}', or particle system '{1} doesn't exist.'", gameObject.name, name);
        }

        /// <summary>
        /// Stops and unloads every proxy; name is not consulted.
        /// </summary>
        public void StopAndUnloadAllParticleSystems(String name)
        {
            foreach (ParticleSystemProxy proxy in particleSystemProxies)
            {
                proxy.StopAndUnload();
            }
        }

        #endregion


        #region Helpers

        /// <summary>
        /// Searches embedded systems first, by GameObject name, then proxies by ParticleSystemName.
        /// An embedded system therefore wins over a proxy with the same name. Returns null when
        /// neither matches.
        /// </summary>
        private ParticleSystem GetParticleSystem(String name)
        {
            foreach (ParticleSystem particleSystem in embeddedParticleSystems)
            {
                if (particleSystem.name == name)
                {
                    return particleSystem;
                }
            }

            foreach (ParticleSystemProxy proxy in particleSystemProxies)
            {
                if (proxy.ParticleSystemName == name)
                {
                    return proxy.ParticleSystem;
                }
            }

            return null;
        }

        #region AnimatorFX

        private void SetupAnimatorFXProxy()
        {
            if (animatorFXProxy == null)
            {
                return;
            }

            animatorFXProxy.PlayParticleSystemEvent.AddListener(PlayParticleSystem);
            animatorFXProxy.StopParticleSystemEvent.AddListener(StopParticleSystem);
            animatorFXProxy.LoadParticleSystemEvent.AddListener(LoadParticleSystem);
            animatorFXProxy.LoadAndPlayParticleSystemEvent.AddListener(LoadAndPlayParticleSystem);
            animatorFXProxy.StopAndUnloadParticleSystemEvent.AddListener(StopAndUnloadParticleSystem);
            animatorFXProxy.StopAndUnloadAllParticleSystemsEvent.AddListener(StopAndUnloadAllParticleSystems);
        }

        /// <summary>
        /// Removes the same six handlers that SetupAnimatorFXProxy adds, so the two methods must
        /// list the same handlers.
        /// </summary>
        private void CleanupAnimatorFXProxy()
        {
            if (animatorFXProxy == null)
            {
                return;
            }

            animatorFXProxy.PlayParticleSystemEvent.RemoveListener(PlayParticleSystem);
            animatorFXProxy.StopParticleSystemEvent.RemoveListener(StopParticleSystem);
            animatorFXProxy.LoadParticleSystemEvent.RemoveListener(LoadParticleSystem);
            animatorFXProxy.LoadAndPlayParticleSystemEvent.RemoveListener(LoadAndPlayParticleSystem);
            animatorFXProxy.StopAndUnloadParticleSystemEvent.RemoveListener(StopAndUnloadParticleSystem);
            animatorFXProxy.StopAndUnloadAllParticleSystemsEvent.RemoveListener(StopAndUnloadAllParticleSystems);
        }

        #endregion

        #region MonoBehaviour

        /// <summary>
        /// Because Init runs here, animation events fired before this component's Start have no
        /// listener.
        /// </summary>
        private void Start()
        {
            if (autoInitOnStart)
            {
                Init(GetComponentsInChildren<ParticleSystem>(), GetComponentsInChildren<ParticleSystemProxy>());
            }
        }

        #endregion

        #endregion
    }
}
