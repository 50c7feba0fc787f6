using UnityEngine;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// Something that covers a rectangle of cells on a grid. Grid space bounds are in cells (x, y of the anchor cell,
	/// width and height as the placeable is turned); world space bounds are on the ground plane (x, z), with the
	/// grids' convention of a negative height (the rect runs from the top edge towards -z).
	/// </summary>
	public interface IPlaceable
	{
		int AnchorCellIndex { get; set; }

		int CellWidth { get; }

		int CellHeight { get; }

		Rect CellBounds { get; }

		Rect WorldBounds { get; }

		Rect ExpandedWorldBounds { get; }

		string PlaceableTypeId { get; }
	}
}
