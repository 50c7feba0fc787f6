using Kitty.GameStates.WorldViewer.UI;
using UnityEngine;

namespace Kitty.GameStates.World.UI
{
	/// <summary>The HUD's shop button as the place where doobers of placeable items (buildings, decorations) fly to.</summary>
	public class HudShopButtonDooberReceiver : MonoBehaviour, IDooberReceiver
	{
		private const string HIT_REACT_ANIM = "HUDHitReact";

		[SerializeField] private Transform dooberDestination;
		[SerializeField] private Animation hitReactAnimation;

		public Transform DooberDestination
		{
			get { return dooberDestination != null ? dooberDestination : transform; }
		}

		public void PrepareToReceiveDoober()
		{
		}

		public void PlayHitReact()
		{
			if (hitReactAnimation != null && hitReactAnimation.GetClip(HIT_REACT_ANIM) != null)
			{
				hitReactAnimation.Play(HIT_REACT_ANIM);
			}
		}
	}
}
