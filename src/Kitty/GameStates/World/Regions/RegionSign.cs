using UnityEngine;

namespace Kitty.GameStates.World.Regions
{
	/// <summary>
	/// The sign standing at the next region the player can unlock. It shows whether the player can afford the
	/// region (through its sign sprite's UI states); the owl carries it on to the next region after an unlock.
	/// </summary>
	public class RegionSign : MonoBehaviour
	{
		[SerializeField]
		private RegionSignSprite signSprite;

		private bool affordable;

		public bool Affordable
		{
			get { return affordable; }
			set
			{
				affordable = value;
				if (signSprite != null)
				{
					signSprite.SetSignState(true, value);
				}
			}
		}
	}
}
