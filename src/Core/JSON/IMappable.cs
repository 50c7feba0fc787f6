using System.Collections.Generic;

namespace Core.JSON
{
	/// <summary>
	/// An object that can write itself as a JSON-like map (the form gs.data reads and stores).
	/// </summary>
	public interface IMappable
	{
		IDictionary<string, object> ToMap();
	}

	public static class IMappableExtensions
	{
		/// <summary>
		/// The object's map, or null for no object.
		/// </summary>
		public static IDictionary<string, object> ToMapOrNull(this IMappable source)
		{
			return source == null ? null : source.ToMap();
		}
	}
}
