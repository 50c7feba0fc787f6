/*
 * Switches the animator's culling mode when a state is entered and again when it is exited, using
 * two modes set in the inspector. This lets one animation state run with different culling from
 * the rest of the controller.
 */
using UnityEngine;

namespace Kitty
{
	namespace AnimationNS
	{
		public class DisableAnimationCulling : StateMachineBehaviour
		{
			[SerializeField] AnimatorCullingMode modeOnEnter;
			[SerializeField] AnimatorCullingMode modeOnExit;

			public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
			{
				animator.cullingMode = modeOnEnter;
			}

			public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
			{
				animator.cullingMode = modeOnExit;
			}
		}
	}
}
