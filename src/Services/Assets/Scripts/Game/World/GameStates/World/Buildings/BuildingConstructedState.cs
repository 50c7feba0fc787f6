/*
 * Wraps the present shown when a building finishes construction. Create instantiates the prefab by
 * ASSET_ID and returns its BuildingConstructedState. Enter and Exit play the enter and open
 * animator states from their start. The AnimatorProxy's completion callbacks are turned into
 * EnterCompleteEvent and ExitCompleteEvent. Awake subscribes to the proxy, so animatorProxy has to
 * be assigned in the inspector. Dispose unsubscribes and clears both events but leaves the
 * GameObject in place.
 */
namespace Kitty.GameStates.World.Buildings
{
    using Core.AssetManager;
    using gs.log;
    using System;
    using UnityEngine;

    public class BuildingConstructedState : MonoBehaviour
    {
        // Events
        public event Action EnterCompleteEvent;
        public event Action ExitCompleteEvent;

        // Inspector
        [SerializeField] private Animator animator;
        [SerializeField] private Kitty.Utils.AnimatorProxy animatorProxy;

        // Constants
        public const string ASSET_ID = "BuildingConstructedPresent";

        private const string ANIMATION_NAME_ENTER = "enter";
        private const string ANIMATION_NAME_EXIT = "open";
        private const string ANIMATION_NAME_IDLE = "idle";

        // Fields
        protected static gs.log.Logger logger = gs.LoggerFactory.GetLogger<BuildingConstructedState>();

        #region Static functions

        public static BuildingConstructedState Create()
        {
            GameObject go = AssetManager.Instance.Instantiate<GameObject>(ASSET_ID);
            if(go == null)
            {
                logger.Error("Cannot find building constructed state");
                return null;
            }

            BuildingConstructedState state = go.GetComponent<BuildingConstructedState>();
            if(state == null)
            {
                // The instance is destroyed before returning null, so a failed Create leaves
                // nothing in the scene.
                UnityEngine.Object.Destroy(go);
                logger.Error("building construced state with asset id {0} is missing component", ASSET_ID);
                return null;
            }

            return state;
        }

        #endregion

        #region MonoBehaviour API

        protected void Awake()
        {
            animatorProxy.AnimationComplete += OnAnimationComplete;
        }

        public void Dispose()
        {
            animatorProxy.AnimationComplete -= OnAnimationComplete;
            // Nulling both events releases every outside subscriber in one step.
            EnterCompleteEvent = null;
            ExitCompleteEvent = null;
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Any other name, including idle, is ignored.
        /// </summary>
        private void OnAnimationComplete(string animationId)
        {
            switch(animationId)
            {
                case ANIMATION_NAME_ENTER:
                    if(EnterCompleteEvent != null)
                    {
                        EnterCompleteEvent();
                    }
                    break;

                case ANIMATION_NAME_EXIT:
                    if(ExitCompleteEvent != null)
                    {
                        ExitCompleteEvent();
                    }
                    break;
            }
        }

        #endregion

        #region Public functions
        
        /// <summary>
        /// Call to set into the enter state, this will cause the animation to play.
        /// </summary>
        public void Enter()
        {
            PlayAnimation(ANIMATION_NAME_ENTER);
        }

        /// <summary>
        /// Call to set into the exit state, this will cause the animation to play.
        /// </summary>
        public void Exit()
        {
            PlayAnimation(ANIMATION_NAME_EXIT);
        }

        #endregion

        #region Private implementation

        private void PlayAnimation(string animationName)
        {
            if(animator == null)
            {
                return;
            }

            // Enter or Exit on a hidden present makes it visible. activeSelf checks only this
            // object, not its parents.
            if(!this.gameObject.activeSelf)
            {
                this.gameObject.SetActive(true);
            }

            // Layer 0 at normalized time 0 restarts the state from its first frame even when it is
            // already playing, so calling Enter twice replays it.
            animator.Play(animationName, 0, 0f);
        }

        #endregion
    }
}
