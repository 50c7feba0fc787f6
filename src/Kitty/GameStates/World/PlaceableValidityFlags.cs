using System;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// Which of a grid's placement checks to leave out when testing where a placeable may go. Default runs every
	/// check (unlocked region, inside the grid, no other placeable there, cell types that accept the placeable);
	/// ValidatePlaceableCellFlag adds the check that every cell under it has the PLACEABLE flag.
	/// </summary>
	[Flags]
	public enum PlaceableValidityFlags
	{
		Default = 0,
		IgnoreRegion = 1 << 0,
		IgnoreWorldBounds = 1 << 1,
		IgnoreBoundsOccupied = 1 << 2,
		IgnoreTypeCompatibility = 1 << 3,
		ValidatePlaceableCellFlag = 1 << 4
	}
}
