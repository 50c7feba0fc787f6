using UnityEngine;

namespace Kitty.GameStates.World.Buildings
{
	/// <summary>
	/// A list of sprites kept as an asset: a road's tile sprites, one for each way its neighbours join it.
	/// </summary>
	[CreateAssetMenu(fileName = "SpriteList", menuName = "Kitty/Sprite List")]
	public class SpriteList : ScriptableObject
	{
		[SerializeField]
		private Sprite[] sprites = new Sprite[0];

		public Sprite[] Sprites
		{
			get { return sprites; }
		}
	}
}
