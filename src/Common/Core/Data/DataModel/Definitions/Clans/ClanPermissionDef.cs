/*
 * Reads one clan join permission option from the clanpermission config branch: its display id,
 * description, join button text and the matching gs.clan.JoinPermission value. The permission is
 * stored in config as a string and converted to the enum once, during caching. Each missing key
 * logs an error naming that key, and construction carries on.
 */
using gs.log;
using gs.data;
using Core;

namespace Kitty.DataModel.Clans
{
	public class ClanPermissionDef : BaseDefinition
	{
		private static Logger logger = gs.LoggerFactory.GetLogger<ClanPermissionDef>();

		public const string CONFIG_PATH = "clanpermission";

		private const string DISPLAY_ID_KEY        = "displayid";
		private const string GS_PERMISSION_KEY     = "gspermission";
		private const string JOIN_BUTTON_TEXT_KEY  = "joinbuttontext";
		private const string DESCRIPTION_KEY       = "description";

		private string cachedDisplayId;
		private string cachedDescription;
		private string cachedJoinButtonText;
		private gs.clan.JoinPermission cachedGSPermission;


		public ClanPermissionDef(string id = null) : base(id)
		{
			this.fullConfigPath = CONFIG_PATH + "." + id;
			CacheGSData();
		}

		protected override void CacheGSData()
		{
			base.CacheGSData();

			if (!TryGetConfigProperty(DISPLAY_ID_KEY, out cachedDisplayId))
			{
				logger.Error ("Missing config property {0}", DISPLAY_ID_KEY);
			}

			if (!TryGetConfigProperty(DESCRIPTION_KEY, out cachedDescription))
			{
				logger.Error ("Missing config property {0}", DESCRIPTION_KEY);
			}

			if (!TryGetConfigProperty(JOIN_BUTTON_TEXT_KEY, out cachedJoinButtonText))
			{
				logger.Error ("Missing config property {0}", JOIN_BUTTON_TEXT_KEY);
			}

			string permissionStr;
			if (TryGetConfigProperty(GS_PERMISSION_KEY, out permissionStr))
			{
				// default(JoinPermission) is passed to EnumUtils as the fallback value for the
				// conversion.
				cachedGSPermission = EnumUtils.StringToEnum<gs.clan.JoinPermission>(permissionStr, default(gs.clan.JoinPermission));
			}
			else
			{
				// When the key is absent the field keeps its own default, the enum value 0,
				// without going through EnumUtils.
				logger.Error ("Missing config property {0}", GS_PERMISSION_KEY);
			}
		}

		public string DisplayId
		{
			get
			{
				return this.cachedDisplayId;
			}
		}

		public string Description
		{
			get
			{
				return this.cachedDescription;
			}
		}

		public string JoinButtonText
		{
			get
			{
				return this.cachedJoinButtonText;
			}
		}

		public gs.clan.JoinPermission GSPermission
		{
			get
			{
				return this.cachedGSPermission;
			}
		}
	}
}
