namespace Kitty.GameStates.World.Regions
{
	/// <summary>
	/// An object shown at a marker of a locked region to hint at what the region holds. It goes away when the region
	/// unlocks: at once, or after its animator has played its destroy state.
	/// </summary>
	public class Teaser : DestroyableWorldObject
	{
	}
}
