/*
 * Plays out the removal of a locked-region scene object through its animator. On start it gives
 * the animator a random float. Destroy either removes the object at once, or fires the destroy
 * trigger and removes the object only when the animator leaves the destroy state.
 */
using Kitty.Events;
using UnityEngine;
using System;

namespace Kitty.GameStates.World.Regions
{
	public class LockedStateObject : MonoBehaviour
	{
		[Tooltip("Animator that is updated by terrain events")]
		[SerializeField]
		private Animator animator;

		[Tooltip("Float parameter that will be set to a random value between 0.0 and 1.0 on start")]
		[SerializeField]
		private string randomParamName = "Random";

		[Tooltip("Trigger parameter that will be set when this object is destroyed")]
		[SerializeField]
		private string destroyParamName = "Destroy";

		[Tooltip("State name for which this object will wait to exit before removing itself from the scene")]
		[SerializeField]
		private string destroyStateName = "Destroy";

		public void Destroy(bool immediate = false)
		{
			if (immediate)
			{
				GameObject.Destroy(this.gameObject);
			}
			else
			{
				// The exit callback is registered before the trigger is set, so it is already in
				// place when the destroy state plays and then exits.
				AnimationStateEvents.RespondExit(this.animator, destroyStateName, _ =>
				{
					GameObject.Destroy(this.gameObject);
				});
				this.animator.SetTrigger(destroyParamName);
			}
		}

		private void Start()
		{
			this.animator.SetFloat(randomParamName, UnityEngine.Random.value);
		}
	}
}
