/*
 * Writes a random integer to the named animator parameter when a state is entered. With min 0 and
 * max 3, the value is 0, 1 or 2, never 3.
 */
using UnityEngine;

namespace Kitty
{
	namespace AnimationNS
	{
		public class IntRandomizer : StateMachineBehaviour
		{
			[SerializeField] private string parameterName;

			[SerializeField] private int inclusiveMin;
			[SerializeField] private int exclusiveMax;

			public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
			{
				animator.SetInteger(parameterName, Random.Range(inclusiveMin, exclusiveMax));
			}
		}
	}
}
