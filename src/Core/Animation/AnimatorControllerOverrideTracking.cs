using System.Runtime.CompilerServices;
using UnityEngine;

namespace Core.Animation
{
	/// <summary>
	/// Remembers, per animator, which controller the animator was switched away from and the asset load id of the
	/// controller it runs now, so that a later switch can go back and unload the loaded one (SwitchToController).
	/// </summary>
	public static class AnimatorControllerOverrideTracking
	{
		/// <summary>
		/// The override state of one animator.
		/// </summary>
		public class OverrideInfo
		{
			/// <summary>
			/// The controller to go back to, or null when the animator runs its own controller.
			/// </summary>
			public RuntimeAnimatorController ReturnToController { get; private set; }

			/// <summary>
			/// The asset load id of the controller the animator runs now, or -1 when it was not loaded for an override.
			/// </summary>
			public int LoadId { get; private set; }

			public OverrideInfo()
			{
				LoadId = -1;
			}

			/// <summary>
			/// The animator now runs a controller loaded under loadId, and goes back to returnToController later.
			/// </summary>
			public void Track(RuntimeAnimatorController returnToController, int loadId)
			{
				ReturnToController = returnToController;
				LoadId = loadId;
			}

			public void Clear()
			{
				ReturnToController = null;
				LoadId = -1;
			}
		}

		private static readonly ConditionalWeakTable<Animator, OverrideInfo> infos = new ConditionalWeakTable<Animator, OverrideInfo>();

		/// <summary>
		/// The animator's override state (a cleared one the first time).
		/// </summary>
		public static OverrideInfo Get(Animator animator)
		{
			return infos.GetValue(animator, a => new OverrideInfo());
		}
	}
}
