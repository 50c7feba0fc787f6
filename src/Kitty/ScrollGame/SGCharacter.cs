using System.Linq;
using UnityEngine;

namespace Kitty.ScrollGame
{
	/// <summary>
	/// The character of a scroll game's 3D view (SGView3D.GameCharacter): it plays its animator's triggers as the game
	/// moves on and tools are used, and follows the dragged tool (a float parameter, from 0 at the left of the game view
	/// to 1 at the right). Parameters its animator does not have are skipped.
	/// </summary>
	public class SGCharacter : MonoBehaviour
	{
		[SerializeField]
		private Animator animator;

		[SerializeField]
		private string moveStartTrigger = "MoveStart";

		[SerializeField]
		private string useToolTrigger = "UseTool";

		[SerializeField]
		private string idleTrigger = "Idle";

		[SerializeField]
		private string followToolParameter = "ToolX";

		public void TryPlayMoveStart()
		{
			TrySetTrigger(moveStartTrigger);
		}

		public void TryUseTool()
		{
			TrySetTrigger(useToolTrigger);
		}

		public void TryPlayIdle()
		{
			TrySetTrigger(idleTrigger);
		}

		public void TryFollowTool(float xRatio)
		{
			if (HasParameter(followToolParameter))
			{
				animator.SetFloat(followToolParameter, Mathf.Clamp01(xRatio));
			}
		}

		private void TrySetTrigger(string trigger)
		{
			if (HasParameter(trigger))
			{
				animator.SetTrigger(trigger);
			}
		}

		private bool HasParameter(string parameter)
		{
			return animator != null && !string.IsNullOrEmpty(parameter) && animator.parameters.Any(p => p.name == parameter);
		}
	}
}
