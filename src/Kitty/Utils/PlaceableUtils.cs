namespace Kitty.Utils
{
	/// <summary>
	/// Helpers for placeables on the world grids.
	/// </summary>
	public static class PlaceableUtils
	{
		/// <summary>
		/// The way a placeable faces. Each step of the enum is a quarter turn clockwise from NORTH; a placeable
		/// facing EAST or WEST covers its footprint with width and height swapped.
		/// </summary>
		public enum Orientation
		{
			NORTH = 0,
			EAST = 1,
			SOUTH = 2,
			WEST = 3
		}

		/// <summary>
		/// The orientation a quarter turn clockwise from the given one.
		/// </summary>
		public static Orientation NextClockwise(Orientation orientation)
		{
			return (Orientation)(((int)orientation + 1) % 4);
		}

		/// <summary>
		/// Whether a placeable with this orientation covers its footprint with width and height swapped.
		/// </summary>
		public static bool IsSideways(Orientation orientation)
		{
			return orientation == Orientation.EAST || orientation == Orientation.WEST;
		}
	}
}
