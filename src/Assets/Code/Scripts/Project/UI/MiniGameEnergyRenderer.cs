/*
 * Base component for views that draw a mini-game energy amount.
 */
using UnityEngine;

namespace Kitty.Shindigs.Common.UI
{
	public abstract class MiniGameEnergyRenderer : MonoBehaviour
	{
		public abstract void UpdateRenderer(int energyAmount);
	}
}
