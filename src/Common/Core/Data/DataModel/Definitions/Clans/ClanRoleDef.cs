/*
 * Reads one clan role from the clanroles config branch: display id, gs.clan.Rank, maximum number
 * of holders, a color string and whether the role can kick. The rank is converted from its config
 * string once during caching. The color string is kept raw and is parsed with Unity's ColorUtility
 * each time Color is read. Each missing key logs an error naming the key, and the remaining keys
 * are still read.
 */
using gs.log;
using gs.data;
using Core;
using UnityEngine;

namespace Kitty.DataModel.Clans
{
	public class ClanRoleDef : BaseDefinition
	{
		private gs.log.Logger logger = gs.LoggerFactory.GetLogger<ClanRoleDef>();

		public const string CONFIG_PATH = "clanroles";

		private const string DISPLAY_ID_KEY = "displayid";
		private const string GS_RANK_KEY = "gsrank";
		private const string MAX_NUMBER_KEY = "maxnumber";
		private const string COLOR_KEY = "color";
		private const string CAN_KICK_KEY = "cankick";

		private string cachedDisplayId;
		private gs.clan.Rank cachedGSRank;
		private int cachedMaxNumber;
		private string cachedColor;
		private bool cachedCanKick;

		public ClanRoleDef(string id = null) : base(id)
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

			string rankStr;
			if (TryGetConfigProperty(GS_RANK_KEY, out rankStr))
			{
				// Member is passed as the fallback for the conversion, while a missing key instead
				// leaves the field at the enum's zero value, which need not be Member.
				cachedGSRank = EnumUtils.StringToEnum<gs.clan.Rank>(rankStr, gs.clan.Rank.Member);
			} 
			else
			{
				logger.Error ("Missing config property {0}", GS_RANK_KEY);
			}


			if (!TryGetConfigProperty(MAX_NUMBER_KEY, out cachedMaxNumber))
			{
				logger.Error ("Missing config property {0}", MAX_NUMBER_KEY);
			}

			if (!TryGetConfigProperty(COLOR_KEY, out cachedColor))
			{
				logger.Error ("Missing config property {0}", COLOR_KEY);
			}

			if (!TryGetConfigProperty(CAN_KICK_KEY, out cachedCanKick))
			{
				logger.Error ("Missing config property {0}", CAN_KICK_KEY);
			}
		}

		public string DisplayId
		{
			get
			{
				return this.cachedDisplayId;
			}
		}

		public gs.clan.Rank GSRank
		{
			get
			{
				return this.cachedGSRank;
			}
		}

		public int MaxNumber
		{
			get
			{
				return this.cachedMaxNumber;
			}
		}

		public Color Color
		{
			get
			{
				//Get Conversion from hex string to color
				Color color = Color.cyan;
				// The stored string is parsed on every access as an HTML color string, such as
				// "#FF0000" or a color name.
				ColorUtility.TryParseHtmlString(this.cachedColor, out color);
				return color;
			}
		}

		public bool CanKick
		{
			get
			{
				return this.cachedCanKick;
			}
		}
	}
}
