/*
 * Holds default clan values read from the single clandefaults config node: minimum level, maximum
 * members and join permission. The id given to the constructor is passed to the base but is not
 * part of the path, so every instance reads the same node.
 */
using gs.data;
using System.Collections.Generic;

namespace Kitty.DataModel.Clans
{
	public class ClanDefaultsDef : BaseDefinition
	{
		public const string CONFIG_PATH    = "clandefaults";
		public const string MIN_LEVEL_KEY  = "minlevel";
		public const string MAX_MEMBERS_KEY = "maxmembers";
		public const string JOIN_PERMISSION_KEY = "joinpermission";
		public const string DEFAULT_BADGE_KEY = "defaultbadge";
		public const string SETTING_ID_KEY = "settingid";

		private int cachedMinLevel;
		private int cachedMaxMembers;
		private string cachedPermission;

		public ClanDefaultsDef(string id = null) : base(id)
		{
			this.fullConfigPath = CONFIG_PATH;
			CacheGSData();
		}

		protected override void CacheGSData()
		{
			base.CacheGSData();

			TryGetConfigProperty(MIN_LEVEL_KEY, out cachedMinLevel);
			TryGetConfigProperty(MAX_MEMBERS_KEY, out cachedMaxMembers);
			TryGetConfigProperty(JOIN_PERMISSION_KEY, out cachedPermission);
		}

		/// <summary>
		/// Returns the base class Config dictionary as it is, rather than any of the fields cached
		/// below.
		/// </summary>
		public Dictionary<string, object> DefaultItems
		{
			get
			{
				return this.Config;
			}
		}

		public int MinLevel
		{
			get
			{
				return this.cachedMinLevel;
			}
		}

		public int MaxMembers
		{
			get
			{
				return this.cachedMaxMembers;
			}
		}

		public string Permission
		{
			get
			{
				return this.cachedPermission;
			}
		}
	}
}
