using UnityEngine;

namespace Kitty.GameStates.World.Regions
{
	/// <summary>
	/// An object shown at a marker of a locked region to hint at what the region holds. It goes away when the region
	/// unlocks: at once, or after its animator has played its destroy state.
	/// </summary>
	public class Teaser : MonoBehaviour
	{
		[Tooltip("Animator that plays the teaser's destroy state (optional)")]
		[SerializeField]
		private Animator animator;

		[Tooltip("Trigger parameter that starts the destroy state")]
		[SerializeField]
		private string destroyParamName = "Destroy";

		[Tooltip("State the teaser waits to leave before removing itself")]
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
