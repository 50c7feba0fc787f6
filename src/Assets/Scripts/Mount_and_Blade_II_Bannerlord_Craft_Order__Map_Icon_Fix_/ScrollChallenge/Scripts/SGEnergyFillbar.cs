/*
 * Base for views that redraw an energy display from SetFillbar.
 */
using UnityEngine;

namespace Kitty.ScrollGame
{
	public abstract class SGEnergyFillbar : MonoBehaviour
	{
		public abstract void SetFillbar(float energy);
	}
}
