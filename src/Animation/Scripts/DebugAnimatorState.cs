using UnityEngine;

namespace Core.Animation
{
	/// <summary>
	/// Prints out notes about entering or exiting a state when invoked,
	/// and can pause the game when it happens.
	/// </summary>
	public class DebugAnimatorState : StateMachineBehaviour
	{
		[SerializeField]
		private bool pauseOnEnter;

		[SerializeField]
		private bool pauseOnExit;

		[SerializeField]
		private bool logOnEnter = true;

		[SerializeField]
		private bool logOnExit = true;

		/// <summary>
		/// Debug.Break pauses the editor; logging runs first so the entry is written before the
		/// pause. The hash is logged because AnimatorStateInfo carries no state name.
		/// </summary>
		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			if (logOnEnter)
			{
				Debug.LogFormat("OnStateEnter for {0}, hash {1} on layer {2}", animator.gameObject.name, stateInfo.shortNameHash, layerIndex);
			}

			if (pauseOnEnter)
			{
				Debug.Break();
			}
		}

		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			if (logOnExit)
			{
				Debug.LogFormat("OnStateExit for {0}, hash {1} on layer {2}", animator.gameObject.name, stateInfo.shortNameHash, layerIndex);
			}

			if (pauseOnExit)
			{
				Debug.Break();
			}
		}
	}
}
