using System.Collections.Generic;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// A two dimensional grid of cells (a sector's ground or a placeable's footprint). Cell indices run row by row:
	/// index = x + y * Width. A rotated placeable's grid maps an index to the cell that lies there once turned.
	/// </summary>
	public interface IGrid
	{
		string Id { get; set; }

		int Width { get; }

		int Height { get; }

		List<ICell> Cells { get; }

		int GetOrientedCellIndex(int index);
	}
}
