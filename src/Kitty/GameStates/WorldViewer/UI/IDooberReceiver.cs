using UnityEngine;

namespace Kitty.GameStates.WorldViewer.UI
{
	/// <summary>
	/// A UI object that doobers fly to (a HUD counter, a menu slot): it is told before a doober sets off,
	/// gives the transform the doober tweens to, and reacts when the doober arrives.
	/// </summary>
	public interface IDooberReceiver
	{
		Transform DooberDestination { get; }

		void PrepareToReceiveDoober();

		void PlayHitReact();
	}
}
