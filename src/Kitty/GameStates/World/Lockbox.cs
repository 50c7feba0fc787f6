/*
 * Wraps a lockbox Animator so callers can check for and play named states on layer 0 and be told
 * when one finishes. Init must run first: it caches the transform, stores the definition, hides
 * the optional camera and subscribes to the animator proxy's AnimationComplete event, which
 * Dispose removes again. PlayAnimation records the state and its callback in currentAnimation, and
 * OnAnimationComplete later invokes and clears it.
 */
using Core;
using Core.AssetManager;
using gs;
using gs.log;
using Kitty.DataModel;
using Kitty.Utils;
using System;
using UnityEngine;

namespace Kitty.GameStates.World
{
    /// <summary>
    /// APIs on Lockboxes for accessing its functionality are defined here.
    ///
    /// It's essential that supported animations be defined on the state so that callers of the PlayAnimation command will have
    /// a clear understanding of how to call and what to expect.
    /// </summary>
    public class Lockbox : MonoBehaviour
    {
        private static gs.log.Logger logger = LoggerFactory.GetLogger<Lockbox>();

        #region Public Consts

        public const string ASSET_ID = "Lockbox";

        public const string ANIMATION_ID_IDLE = "idle";
        public const string ANIMATION_ID_ENTER = "enter";
        public const string ANIMATION_ID_SPAWNING_COMPLETE = "spawningComplete";
        public const string ANIMATION_ID_EXIT = "exit";

        /// <summary>
        /// PlayAnimation skips any of these that HasAnimation does not find on layer 0.
        /// </summary>
        public static readonly string[] ANIMATION_IDS_SPAWN_ITEM = new string[] { "spawnitem_1", "spawnitem_2", "spawnitem_3", "spawnitem_4" };

        #endregion


        #region Serialized Fields And Public Members

        [SerializeField]
        private Animator lockboxAnimator;

        [SerializeField]
        private AnimatorProxy lockboxAnimatorProxy;

        [SerializeField]
        private Camera lockboxCamera;

        #endregion


        #region Private Members

        private Transform cachedTransform;
        private LockboxDef lockboxDef;
        /// <summary>
        /// The animation and end callback from the last successful PlayAnimation, or null when none
        /// is pending. A later PlayAnimation replaces it, so the earlier callback is never invoked.
        /// </summary>
        private AnimationUtils.AnimationInfo currentAnimation;

        #endregion


        #region Properties

        public Transform CachedTransform
        {
            get { return cachedTransform; }
        }

        public Camera Camera
        {
            get { return lockboxCamera; }
        }

        public LockboxDef LockboxDef
        {
            get { return lockboxDef; }
        }

        public AnimatorProxy AnimatorProxy
        {
            get { return lockboxAnimatorProxy; }
        }

        #endregion


        #region Initialization And Cleanup
        /// <summary>
        /// Throws if lockboxAnimatorProxy is unassigned, since it is subscribed to without a check;
        /// the camera is optional.
        /// </summary>
        public void Init(LockboxDef lockboxDef)
        {
            this.cachedTransform = transform;
            this.lockboxDef = lockboxDef;

            if (lockboxCamera != null)
            {
                lockboxCamera.gameObject.SetActive(false);            
            }            

            lockboxAnimatorProxy.AnimationComplete += OnAnimationComplete;
        }

        public void Dispose()
        {
            lockboxAnimatorProxy.AnimationComplete -= OnAnimationComplete;
            lockboxAnimatorProxy.ClearAllEvents();
        }

        #endregion


        #region Animation

        /// <summary>
        /// Looks the state up by its name hash on layer 0 only; returns false when no animator is
        /// assigned.
        /// </summary>
        public bool HasAnimation(string animationName)
        {
            return (lockboxAnimator != null) && lockboxAnimator.HasState(0, Animator.StringToHash(animationName));
        }

        /// <summary>
        /// With no animator it logs a warning. An unknown name is skipped silently, leaving any
        /// pending animation in place and never calling animationEndCallback.
        /// </summary>
        public void PlayAnimation(string animationName, Action<string> animationEndCallback = null)
        {
            if (lockboxAnimator == null)
            {
                logger.Warn("No animator found for Lockbox");
                return;
            }

            if (HasAnimation(animationName))
            {
                currentAnimation = new AnimationUtils.AnimationInfo(animationName, animationEndCallback);
                // Restarts the state from normalized time 0, even if it is already playing.
                lockboxAnimator.Play(animationName, 0, 0.0f);

                // Update to start the animation. Just to ensure that the animation starts to play before any
                // modifications are made that can affect the state of the animation.
                lockboxAnimator.Update(0.0f);
            }
        }

        #endregion

        #region Event Handlers
        
        /// <summary>
        /// Ignores its argument and passes the name stored by PlayAnimation to the callback. The
        /// field is cleared after the callback returns, so an animation started inside that
        /// callback loses its own callback.
        /// </summary>
        public void OnAnimationComplete(string animationName)
        {
            if (currentAnimation != null)
            {
                if (currentAnimation.AnimationEndCallback != null)
                {
                    currentAnimation.AnimationEndCallback(currentAnimation.AnimationName);
                }

                currentAnimation = null;
            }
        }

        #endregion

        #region Asset Loading

        /// <summary>
        /// Asks the AssetManager to unload the assets under the proxy's LoadId; a null proxy does
        /// nothing.
        /// </summary>
        private void UnloadAssetLoadProxy(AssetLoadProxy assetLoadProxy)
        {
            if (assetLoadProxy != null)
            {
                AssetManager.Instance.UnloadAssets(assetLoadProxy.LoadId);
                assetLoadProxy = null;
            }
        }
        #endregion
    }
}
