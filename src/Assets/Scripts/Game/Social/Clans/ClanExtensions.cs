/*
 * Turns a Clan into a string-keyed dictionary of its fields, for code that needs plain map data
 * rather than the Clan type.
 */
using System.Collections.Generic;
using gs.clan;

namespace Kitty.Social.Clans
{
	public static class ClanExtensions
	{
		public static object ToJson(this Clan clan)
		{
			// Each of the nineteen fields maps to a key of the same name. The return type is
			// object, so callers must cast to read it as a map.
			return new Dictionary<string, object>()
			{
				{ "id", clan.id },
				{ "connected", clan.connected },
				{ "createdBy", clan.createdBy },
				{ "createdAt", clan.createdAt },
				{ "updatedBy", clan.updatedBy },
				{ "updatedAt", clan.updatedAt },
				{ "displayName", clan.displayName },
				{ "displayImage", clan.displayImage },
				{ "motto", clan.motto },
				{ "description", clan.description },
				{ "visibility", clan.visibility },
				{ "joinPermission", clan.joinPermission },
				{ "language", clan.language },
				{ "country", clan.country },
				{ "region", clan.region },
				{ "players", clan.players },
				{ "pending", clan.pending },
				{ "banned", clan.banned },
				{ "data", clan.data }
			};
		}
	}
}
