/*
 * Fires a named trigger on the attached Animator when the object is interacted with, and logs an
 * error instead when the Animator or a trigger of that name is missing. The logger lives in a
 * separate partial part of the same class.
 */
using gs.log;
using System.Linq;
using UnityEngine;

namespace Kitty.GameStates.World.WorldInteractable
{
	public partial class JiggleAnimatorTrigger // logging
	{
		private static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger<JiggleAnimatorTrigger>();
	}
}

namespace Kitty.GameStates.World.WorldInteractable
{
    /// <summary>
    /// Tells the object's animator to do a certain animation.
    /// </summary>
    public partial class JiggleAnimatorTrigger : WorldInteractableMonoBehaviour
    {
        /// <summary>
        /// The name of the trigger parameter to trigger.
        /// </summary>
        [Tooltip("Name of the parameter to trigger")]
        [SerializeField] private string triggerName = "Jiggle";

        /// <summary>
        /// The Animator and its parameters are looked up on every interaction, so a controller
        /// swapped at run time is picked up.
        /// </summary>
        public override void Interact(RaycastHit? hit)
        {
            var animator = this.GetComponent<Animator>();
            if (animator == null)
            {
                logger.Error("No animator attached to an object with a JiggleAnimatorTrigger; jiggle will be ignored.");
                return;
            }

            // The name must belong to a parameter of Trigger type; a bool or float with the same
            // name does not count.
            var triggerParam = animator.parameters.FirstOrDefault(x =>
                x.type == AnimatorControllerParameterType.Trigger && x.name == this.triggerName);
            if (triggerParam == null)
            {
                logger.Error(
                    "No trigger with name {0} found in the animator on an object with a JiggleAnimatorTrigger; jiggle will be ignored.");
                return;
            }

            // Fires the trigger by the found parameter's hash.
            animator.SetTrigger(triggerParam.nameHash);
        }
    }
}
