using Kitty.Managers;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// Finds a marker from its id as the data writes it: "placeableid:markerid" is a marker of that placeable
	/// (its building's, "origin" being the placeable itself); a plain id is a marker of the world's grids.
	/// </summary>
	public static class MarkerParser
	{
		public const char SEPARATOR = ':';

		public static IMarker Parse(IMarkerLookup world, string markerId)
		{
			if (string.IsNullOrEmpty(markerId))
			{
				return null;
			}

			int separator = markerId.IndexOf(SEPARATOR);
			if (separator < 0)
			{
				return world != null ? world.GetMarker(markerId) : null;
			}

			string placeableId = markerId.Substring(0, separator);
			string localId = markerId.Substring(separator + 1);

			Placeable placeable = PlaceableManager.GetPlaceable(placeableId);
			return placeable != null ? placeable.GetMarker(localId) : null;
		}
	}
}
