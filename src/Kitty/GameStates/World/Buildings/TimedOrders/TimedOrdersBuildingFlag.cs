/*
 * Sets up a flag model for an order set: it tints the flag material and picks a starting animation
 * from the set's state. A null set or WaitingToLoad plays the exit idle, and Loading plays the
 * enter idle. Filled starts the idle after a random delay through a coroutine. Init must run
 * before PlayAnimation, because Init caches the Animator.
 */
using System.Collections;
using Kitty.DataModel;
using UnityEngine;

namespace Kitty.GameStates.World.Buildings
{
    public class TimedOrdersBuildingFlag : MonoBehaviour
    {
        public const string ANIM_ENTER = "Enter";
        public const string ANIM_ENTER_IDLE = "EnterIdle";
        public const string ANIM_EXIT = "Exit";
        public const string ANIM_EXIT_IDLE = "ExitIdle";
        public const string ANIM_IDLE = "Idle";
        public const string ANIM_OPEN = "Open";

        /// <summary>
        /// Written to the shader's "_tint" property on every material whose name contains
        /// COLOR_REPLACEMENT_MATERIAL.
        /// </summary>
        [SerializeField] private Color32 flagColor = new Color32();

        private const string COLOR_REPLACEMENT_MATERIAL = "train_diffuse";

        private Animator animator;
        private SkinnedMeshRenderer meshRenderer;

        public void Init(TimedOrdersOrderSetModel orderSetModel)
        {
            animator = GetComponent<Animator>();
            meshRenderer = GetComponentInChildren<SkinnedMeshRenderer>(true);

            // A null set leaves the materials untinted and only plays the exit idle pose.
            if (orderSetModel == null)
            {
                PlayAnimation(ANIM_EXIT_IDLE);

                return;
            }

            // The match uses Contains rather than equality, since Unity renames renderer material
            // instances with an " (Instance)" suffix.
            foreach (Material material in meshRenderer.materials)
            {
                if (material.name.Contains(COLOR_REPLACEMENT_MATERIAL) == true)
                {
                    material.SetColor("_tint", flagColor);
                }
            }

            switch (orderSetModel.OrderSetState)
            {
                case TimedOrdersOrderSetModel.States.WaitingToLoad:
                {
                    PlayAnimation(ANIM_EXIT_IDLE);
                }
                break;
                case TimedOrdersOrderSetModel.States.Loading:
                {
                    PlayAnimation(ANIM_ENTER_IDLE);
                }
                break;

                case TimedOrdersOrderSetModel.States.Filled:
                {
                    // A random start offset of 0 to 1 s keeps several filled flags out of step.
                    // Any state other than these three plays nothing.
                    PlayDelayedAnimation(Random.Range(0f, 1f), ANIM_IDLE);
                }
                break;
            }
        }

        public void PlayAnimation(string animationName)
        {
            animator.Play(animationName);
        }

        public void PlayDelayedAnimation(float delay, string animationName)
        {
            // StartCoroutine needs an active GameObject. The pending play is dropped if the object
            // is disabled before the delay ends.
            StartCoroutine(PlayDelayedAnimationInternal(delay, animationName));
        }

        private IEnumerator PlayDelayedAnimationInternal(float delay, string animationName)
        {
            yield return new WaitForSeconds(delay);
            PlayAnimation(animationName);
        }
    }
}
