using UnityEngine;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// A named spot in the world (in a grid's Markers container or in a placeable) that characters, spawners and
	/// teasers are placed at.
	/// </summary>
	public interface IMarker
	{
		string Id { get; }

		Transform Transform { get; }
	}

	/// <summary>
	/// Something that holds markers and finds them by id (a world, a sector, a grid, a placeable).
	/// </summary>
	public interface IMarkerLookup
	{
		IMarker GetMarker(string id);
	}
}
