using System;
using System.Collections.Generic;

namespace Kitty.ScrollGame
{
	/// <summary>
	/// Makes the definition of a chunk's catchable from its type and config: kinds of catchable register their
	/// definition class by type; a catchable with no type, or a type nobody registered, is a plain CatchableDef.
	/// </summary>
	public static class CatchableDefFactory
	{
		private static readonly Dictionary<string, Func<object, CatchableDef>> creators = new Dictionary<string, Func<object, CatchableDef>>();

		public static void Register(string type, Func<object, CatchableDef> create)
		{
			creators[type] = create;
		}

		public static CatchableDef Get(string type, object config)
		{
			Func<object, CatchableDef> create;
			if (type != null && creators.TryGetValue(type, out create))
			{
				return create(config);
			}
			return new CatchableDef(config);
		}
	}
}
