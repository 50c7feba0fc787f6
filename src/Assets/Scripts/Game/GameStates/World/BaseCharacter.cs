/*
 * Base for world characters: it loads a prefab by CharacterDef.PrefabId through the AssetManager,
 * parents an instance under this object, and collects the nodes, animators and particle systems
 * that the rest of the class uses. Load starts the async load; OnCharacterLoaded then fills the
 * cached references and hooks AnimatorFXProxy events to the particle and eye methods below;
 * Dispose undoes that wiring and clears every reference. Animation events on the prefab reach this
 * class through those FX listeners and through AnimatorProxy, which is re-raised as
 * AnimationCompleteEvent. The particle methods read the arrays that the load fills in, so they
 * should only be called on a loaded character.
 */
using System.Collections.Generic;
using UnityEngine.Events;
using gs;
using UnityEngine;
using Core.AssetManager;
using Kitty.DataModel;
using Kitty.Misc;
using Kitty.Utils;
using Core;

namespace Kitty.GameStates.World
{
    public abstract class BaseCharacter : MonoBehaviour
    {
        public const string TRACKING_NODE_NAME = "hip_jnt";
        public const string ATTACH_EYES_NODE_NAME = "attach_eyes";
        public const string CHARACTER_ACTION_JIGGLE = "Jiggle";

        /// <summary>
        /// Raised with the animation name each time the prefab's AnimatorProxy reports that an
        /// animation has completed.
        /// </summary>
        public System.Action<string> AnimationCompleteEvent;
        
        protected Animator animator = null;
        protected Animator eyesAnimator = null;
        protected ParticleSystem[] embeddedParticleSystems = null;
        protected ParticleSystemProxy[] particleSystemProxies = null;
        protected Transform trackingNode = null;
        protected Transform attachEyesTransform = null;

        public System.Action<string> LoadedCallback = null;
        protected GameObject characterPrefabGO = null;
        protected AnimatorFXProxy animatorFXProxy = null;
        protected AssetLoadProxy characterPrefabLoadProxy = null;

        private BoxCollider boxCollider;
        // Keeps track of if the character is actively being loaded.
        protected bool isLoading = false;


        #region Properties

        public Animator Animator
        {
            get
            {
                // This is fetched lazily from the prefab root and cached. It returns null before a
                // load, and Dispose clears the cache, so the next load looks it up again.
                if (animator == null && characterPrefabGO != null)
                {
                    animator = characterPrefabGO.GetComponent<Animator>();
                }

                return animator;
            }
        }

        public abstract CharacterDef CharacterDef
        {
            get;
        }

        public bool IsLoading
        {
            get { return isLoading; }
        }

        public bool IsLoaded
        {
            // This is true only once a prefab instance exists. A failed instantiation or Dispose
            // leaves it false.
            get { return characterPrefabGO != null; }
        }

        public Transform TrackingNode
        {
            get { return trackingNode; }
        }

        public Transform EyesTransform
        {
            get { return attachEyesTransform; }
        }

        // May be null if the prefab doesn't have one!
        public BoxCollider BoxCollider
        {
            get { return boxCollider; }
        }

        #endregion


        #region Loading

        protected virtual void Load()
        {
            // Set here and cleared only at the end of a successful OnCharacterLoaded.
            isLoading = true;

            // The proxy is kept so Dispose can detach its callbacks and unload the asset.
            characterPrefabLoadProxy = AssetManager.Instance.LoadAssetAsync(CharacterDef.PrefabId, OnCharacterLoaded, OnCharacterLoadFailed);
        }

        protected virtual void OnCharacterLoaded(AssetLoadProxy assetLoadProxy)
        {
            // The field is cleared first so that, if TryInstantiate fails, IsLoaded stays false.
            characterPrefabGO = null;

            AssetManager.Instance.TryInstantiate(CharacterDef.PrefabId, out characterPrefabGO);
            if (characterPrefabGO == null)
            {
                logger.Error("Unable to instantiate " + CharacterDef.Id);

                // This returns before any cached references or event hookups are set up.
                return;
            }

            // Refresh the list of embedded particle systems and particle system proxies in the prefab.
            embeddedParticleSystems = characterPrefabGO.GetComponentsInChildren<ParticleSystem>();
            // Both arrays are taken from the whole instance hierarchy. GetParticleSystem and the
            // proxy methods search them by name.
            particleSystemProxies = characterPrefabGO.GetComponentsInChildren<ParticleSystemProxy>();

            // The instance must be under this transform before FindTransform runs, because that
            // search starts at this object, not at the prefab.
            characterPrefabGO.transform.SetParent(transform, false);
            characterPrefabGO.transform.localPosition = Vector3.zero;
            characterPrefabGO.name = CharacterDef.Id;

            // Get animator FX proxy for SFX and particles.
            animatorFXProxy = characterPrefabGO.GetComponent<AnimatorFXProxy>();
            if (animatorFXProxy == null)
            {
                // If the prefab has no AnimatorFXProxy, one is added, so SetupAnimatorFXProxy
                // always has a target to register on.
                animatorFXProxy = characterPrefabGO.AddComponent<AnimatorFXProxy>();
            }
            // Set the up FXProxy callbacks
            SetupAnimatorFXProxy();


            // Try to find tracking node.
            trackingNode = FindTransform(TRACKING_NODE_NAME);

            // If not found, default to use the kitty's transform.
            if (trackingNode == null)
            {
                trackingNode = transform;
            }
            else
            {
                // The tracking node gets a ColliderObjectProxy that points back at this
                // character's root GameObject, so an object found at the node can be traced back
                // to the character. NGUITools adds the component only if it is not there yet.
                ColliderObjectProxy colliderObjectProxy = NGUITools.AddMissingComponent<ColliderObjectProxy>(trackingNode.gameObject);
                colliderObjectProxy.ColliderObject = gameObject;
            }

            // Try to find character collider.
            boxCollider = characterPrefabGO.GetComponentInChildren<BoxCollider>();
            
            // Try to find attach eyes node.
            attachEyesTransform = FindTransform(ATTACH_EYES_NODE_NAME);

            if (attachEyesTransform != null)
            {
                // The search includes inactive children, and a disabled eyes animator is switched
                // on so PlayEyesAnimation can drive it.
                eyesAnimator = attachEyesTransform.GetComponentInChildren<Animator>(true);
                if (eyesAnimator != null && !eyesAnimator.enabled)
                {
                    eyesAnimator.enabled = true;
                }
            }

            // An AnimatorProxy is added on every load. Dispose later unsubscribes from the one it
            // finds with GetComponent.
            AnimatorProxy animatorProxy = characterPrefabGO.AddComponent<AnimatorProxy>();
            animatorProxy.AnimationComplete += OnAnimationComplete;
            isLoading = false;
        }

        private void OnCharacterLoadFailed(AssetLoadError error)
        {
            logger.Error(string.Format("Failed to load character '{0}' with error '{1}'.", CharacterDef.Id, error.Message));
        }
        #endregion


        #region Dispose
        public virtual void Dispose()
        {
            // The success and failure callbacks are cleared before unloading, so a load still in
            // flight has no callback left to reach this character.
            if (characterPrefabLoadProxy != null)
            {
                characterPrefabLoadProxy.SuccessCallback = null;
                characterPrefabLoadProxy.FailureCallback = null;

                AssetManager.Instance.UnloadAssets(characterPrefabLoadProxy.LoadId);
                characterPrefabLoadProxy = null;
            }

            if (characterPrefabGO != null)
            {
                AnimatorProxy animatorProxy = characterPrefabGO.GetComponent<AnimatorProxy>();
                if (animatorProxy != null)
                {
                    // The handler is unsubscribed before the instance is destroyed below, while
                    // the component can still be found.
                    animatorProxy.AnimationComplete -= OnAnimationComplete;
                }
            }

            // Cleanup particles and FX.
            CleanupAnimatorFXProxy();

            if (particleSystemProxies != null)
            {
                foreach (ParticleSystemProxy particleSystemProxy in particleSystemProxies)
                {
                    // The proxies are disposed while the prefab instance still exists; it is
                    // destroyed just after.
                    particleSystemProxy.Dispose();
                }
            }

            if (characterPrefabGO != null)
            {
                UnityEngine.Object.Destroy(characterPrefabGO);
                characterPrefabGO = null;
            }

            animator = null;
            eyesAnimator = null;
            embeddedParticleSystems = null;
            particleSystemProxies = null;
            trackingNode = null;
            attachEyesTransform = null;
            LoadedCallback = null;
            characterPrefabGO = null;
            animatorFXProxy = null;
            characterPrefabLoadProxy = null;
        }
        #endregion

        #region Particle FX Callbacks
        /**
         * Registers callbacks for different sfx/particle actions.
         */
        protected void SetupAnimatorFXProxy()
        {
            // This is a no-op when there is no FX proxy. OnCharacterLoaded always supplies one
            // before calling it.
            if (animatorFXProxy == null)
            {
                return;
            }

            animatorFXProxy.PlayCharacterEyesAnimationEvent.AddListener(PlayEyesAnimation);
            animatorFXProxy.PlayParticleSystemEvent.AddListener(PlayParticleSystem);
            animatorFXProxy.StopParticleSystemEvent.AddListener(StopParticleSystem);
            animatorFXProxy.LoadParticleSystemEvent.AddListener(LoadParticleSystem);
            animatorFXProxy.LoadAndPlayParticleSystemEvent.AddListener(LoadAndPlayParticleSystem);
            animatorFXProxy.StopAndUnloadParticleSystemEvent.AddListener(StopAndUnloadParticleSystem);
            animatorFXProxy.StopAndUnloadAllParticleSystemsEvent.AddListener(StopAndUnloadAllParticleSystems);
        }

        /**
         * Removes callbacks for anim-fx.
         */
        protected void CleanupAnimatorFXProxy()
        {
            if (animatorFXProxy == null)
            {
                return;
            }

            animatorFXProxy.PlayCharacterEyesAnimationEvent.RemoveListener(PlayEyesAnimation);
            animatorFXProxy.PlayParticleSystemEvent.RemoveListener(PlayParticleSystem);
            animatorFXProxy.StopParticleSystemEvent.RemoveListener(StopParticleSystem);
            animatorFXProxy.LoadParticleSystemEvent.RemoveListener(LoadParticleSystem);
            animatorFXProxy.LoadAndPlayParticleSystemEvent.RemoveListener(LoadAndPlayParticleSystem);
            animatorFXProxy.StopAndUnloadParticleSystemEvent.RemoveListener(StopAndUnloadParticleSystem);
            animatorFXProxy.StopAndUnloadAllParticleSystemsEvent.RemoveListener(StopAndUnloadAllParticleSystems);
        }

        /**
         * Loads the given particle-system proxy.
         */
        public void LoadParticleSystem(string name)
        {
            // Only the first proxy whose ParticleSystemName matches exactly is loaded. If none
            // match, a warning is logged.
            foreach (ParticleSystemProxy particleSystemProxy in particleSystemProxies)
            {
                if (particleSystemProxy.ParticleSystemName == name)
                {
                    particleSystemProxy.Load();
                    return;
                }
            }

            logger.Warn("No particle system proxy found on character '{0}', or particle system '{1} doesn't exist.'", characterPrefabGO.name, name);
        }

        /**
         * Loads and plays the given particle-system proxy.
         */
        public void LoadAndPlayParticleSystem(string name)
        {
            // As in LoadParticleSystem, only the first proxy with the exact name is acted on.
            foreach (ParticleSystemProxy particleSystemProxy in particleSystemProxies)
            {
                if (particleSystemProxy.ParticleSystemName == name)
                {
                    particleSystemProxy.LoadAndPlay();
                    return;
                }
            }

            logger.Warn("No particle system proxy found on character '{0}', or particle system '{1} doesn't exist.'", characterPrefabGO.name, name);
        }

        /**
         * Stops and unloads the given particle-system proxy.
         */
        public void StopAndUnloadParticleSystem(string name)
        {
            // Only the first proxy with the matching name is stopped and unloaded; any later
            // duplicates are left as they are.
            foreach (ParticleSystemProxy particleSystemProxy in particleSystemProxies)
            {
                if (particleSystemProxy.ParticleSystemName == name)
                {
                    particleSystemProxy.StopAndUnload();
                    return;
                }
            }

            logger.Warn("No particle system proxy found on character '{0}', or particle system '{1} doesn't exist.'", characterPrefabGO.name, name);
        }

        /**
         * Stops and Unloads all the proxies regardless if found or not.
         */
        public void StopAndUnloadAllParticleSystems(string name)
        {
            foreach (ParticleSystemProxy particleSystemProxy in particleSystemProxies)
            {
                particleSystemProxy.StopAndUnload();
            }
        }

        /**
         * Plays the particle-system FX with given name.
         */
        public void PlayParticleSystem(string name)
        {
            ParticleSystem particleSystem = GetParticleSystem(name);

            if (particleSystem != null)
            {
                // Stopping before playing makes a system that is already running start again from
                // the beginning.
                particleSystem.Stop();
                particleSystem.Play();
            }
        }

        /**
         * Stops the particle-system FX with given name.
         */
        public void StopParticleSystem(string name)
        {
            ParticleSystem particleSystem = GetParticleSystem(name);

            if (particleSystem != null)
            {
                // A name that matches nothing is ignored without a warning.
                particleSystem.Stop();
            }
        }

        /**
         * Finds the particle-system with matching name.
         */
        private ParticleSystem GetParticleSystem(string name)
        {
            // String-based comparison, since callers pass the exact particle system names.
            foreach (ParticleSystem ps in embeddedParticleSystems)
            {
                // Embedded systems are checked first, so when a name appears both embedded and on
                // a proxy, the embedded one is returned.
                if (ps.name == name)
                {
                    return ps;
                }
            }

            // not found in the embedded system, go to the prefabs
            foreach (ParticleSystemProxy proxy in particleSystemProxies)
            {
                if (proxy.ParticleSystemName == name)
                {
                    // This returns whatever ParticleSystem the proxy currently exposes.
                    return proxy.ParticleSystem;
                }
            }

            return null;
        }

        #endregion


        #region Animation Callbacks
        /**
         * Raises the animation-complete event.
         */
        public virtual void OnAnimationComplete(string animationName)
        {
            // When there are no subscribers, nothing happens.
            if(AnimationCompleteEvent != null)
            {
                AnimationCompleteEvent(animationName);
            }
        }
        #endregion


        /// <summary>
        /// This is a depth-first search from this object through all its descendants, using an
        /// explicit stack, and it returns the first node whose name contains the given text.
        /// Because children are pushed in order and popped in reverse, the last child branch is
        /// searched first; for example, a name like "L_hip_jnt" would also match "hip_jnt".
        /// </summary>
        private Transform FindTransform(string name)
        {
            Stack<Transform> transformStack = new Stack<Transform>();
            transformStack.Push(transform);

            while (transformStack.Count > 0)
            {
                Transform currentTransform = transformStack.Pop();

                // The match uses Contains, not equality, and the root transform itself is checked
                // too.
                if (currentTransform.name.Contains(name))
                {
                    return currentTransform;
                }

                foreach (Transform childTransform in currentTransform)
                {
                    transformStack.Push(childTransform);
                }
            }

            return null;
        }

        public void PlayEyesAnimation(string stateName)
        {
            // The request is ignored when there is no eyes animator or when it has no state with
            // this name, so a missing state is never passed to Play.
            if (eyesAnimator != null && AnimationUtils.HasState(eyesAnimator, stateName))
            {
                eyesAnimator.Play(stateName);
            }
        }

        private static gs.log.Logger logger = LoggerFactory.GetLogger<BaseCharacter>();
    }
}
