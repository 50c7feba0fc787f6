using UnityEngine;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// A world object that goes away on Destroy: at once, or after its animator has played its destroy state.
	/// </summary>
	public abstract class DestroyableWorldObject : MonoBehaviour
	{
		[Tooltip("Animator that plays the object's destroy state (optional)")]
		[SerializeField]
		private Animator animator;

		[Tooltip("Trigger parameter that starts the destroy state")]
		[SerializeField]
		private string destroyParamName = "Destroy";

		[Tooltip("State the object waits to leave before removing itself")]
		[SerializeField]
		private string destroyStateName = "Destroy";

		private bool destroying;

		public void Destroy(bool immediate = false)
		{
			if (destroying)
			{
				return;
			}

			destroying = true;

			if (immediate || animator == null || !animator.isActiveAndEnabled ||
				!animator.HasState(0, Animator.StringToHash(destroyStateName)))
			{
				Object.Destroy(gameObject);
				return;
			}

			Kitty.Events.AnimationStateEvents.RespondExit(animator, destroyStateName, _ => Object.Destroy(gameObject));
			animator.SetTrigger(destroyParamName);
		}
	}
}
