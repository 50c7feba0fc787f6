namespace Kitty.GameStates.World
{
	/// <summary>
	/// One cell of a grid: its index in the grid, the placeable standing on it (if any), its flags and cell type.
	/// </summary>
	public interface ICell
	{
		/// <summary>
		/// A cell type id that accepts every placeable (as does an empty one).
		/// </summary>
		const string EMPTY_ID = "empty";

		/// <summary>
		/// The cell type id of a cell that has no type.
		/// </summary>
		const string EMPTY_STR = "";

		int Index { get; set; }

		IGrid ParentGrid { get; set; }

		string PlaceableId { get; set; }

		Cell.CellFlags Flags { get; set; }

		string CellTypeId { get; set; }

		string CellTypePrefabId { get; set; }
	}
}
