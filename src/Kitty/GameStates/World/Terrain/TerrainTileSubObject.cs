namespace Kitty.GameStates.World.Terrain
{
	/// <summary>
	/// A decoration standing on a terrain tile (a tuft, a rock) that a terrain set spawns. When the tile changes it
	/// is destroyed: at once, or after its animator has played its destroy state.
	/// </summary>
	public class TerrainTileSubObject : DestroyableWorldObject
	{
	}
}
