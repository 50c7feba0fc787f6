/*
 * Animates a parent whose children are the crate hover slots. PlayHoverAnimation turns its
 * Animator back on and starts the Hover state, StopHoverAnimation disables the Animator, and
 * HoverTargetTransforms lists the children.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Kitty.GameStates.World.Buildings
{
    public class TimedOrdersCrateHoverContainer : MonoBehaviour
    {
        public const string ANIM_HOVER = "Hover";

        [SerializeField] private Animator animator = null;

        private List<Transform> hoverTargetTransforms;

        public void PlayHoverAnimation()
        {
            animator.enabled = true;
            animator.Play(ANIM_HOVER);
        }

        public void StopHoverAnimation()
        {
            animator.enabled = false;
        }

        public List<Transform> HoverTargetTransforms
        {
            get
            {
                // The list is built once, on first read, in child order. Children added or removed
                // later are not reflected in it.
                if (hoverTargetTransforms == null)
                {
                    hoverTargetTransforms = new List<Transform>();

                    foreach (Transform child in transform)
                    {
                        hoverTargetTransforms.Add(child);
                    }
                }

                return hoverTargetTransforms;
            }
        }

        public void OnAnimationComplete()
        {

        }
    }
}
