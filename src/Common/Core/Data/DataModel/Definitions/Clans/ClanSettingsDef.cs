/*
 * Reads the clan system settings from the clansettings config branch in one pass at construction.
 * These are the creation cost and currency, text length limits, member count and cooldown,
 * numbered lists of role ids, join permission ids and level requirements, and the values that
 * drive clan search and suggestions. Numbered lists are gathered by PopulateConfigList, which
 * stops at the first missing index or at a fixed cap. Most scalar keys log an error when missing;
 * the suggestion filters are read silently, and the three durations are parsed from formatted time
 * strings with fallbacks.
 */
using System;
using System.Collections.Generic;
using Core;
using gs.data;
using gs.log;

namespace Kitty.DataModel.Clans
{
	public class ClanSettingsDef : BaseDefinition
	{

		private static Logger logger = gs.LoggerFactory.GetLogger <ClanSettingsDef>();

		public const string CONFIG_PATH = "clansettings";
		/// <summary>
		/// Caps for PopulateConfigList: at most role0 to role4, joinpermission0 to joinpermission4,
		/// and levelreq0 to levelreq9.
		/// </summary>
		private const int MAX_ROLES = 5;
		private const int MAX_JOIN_PERMISSIONS = 5;
		private const int MAX_LEVEL_REQS = 10;


		private const string COST_TO_CREATE_KEY = "costtocreate";
		private const string CURRENCY_TO_CREATE_KEY = "currencytocreate";
		private const string PREMIUM_BUY_THROUGH_KEY = "premiumbuythrough";
		private const string JOIN_REQUEST_CHAR_LMIT = "joinrequestcharacterlimit";
		private const string NAME_CHAR_LIMIT = "namecharacterlimit";
		private const string DESCRIPTION_CHAR_LIMIT = "descriptioncharacterlimit";

		private const string ROLE_KEY = "role";
		private const string JOIN_PERMISSION_KEY = "joinpermission";
		private const string MAX_MEMBER_KEY = "maxmembercount";
		private const string REJECTED_COOLDOWN_KEY = "rejectedcooldown";
		private const string LEVEL_REQ_KEY = "levelreq";

		//suggestionsConfig

		private const string SEARCH_LIMIT_KEY        = "searchlimit";
		private const string SUGGEST_LIMIT_TOTAL_KEY = "suggestlimittotal";
		private const string SUGGEST_LIMIT_FRIENDS_KEY = "suggestlimitfriends";
		private const string SUGGEST_ACTIVITY_THRESHOLD = "suggestactivitythreshold";
		private const string SUGGEST_MIN_MEMBERS     = "suggestminmembers";
		private const string SUGGEST_MAX_MEMBERS     = "suggestmaxmembers";
		private const string SUGGEST_JOIN_PERM       = "suggestjoinpermission";
		private const string SUGGEST_MAX_PENDING     = "suggestmaxpending";
		private const string REQUEST_AGAIN_DELAY     = "requestagaindelay";
		private const string SEARCH_COOLDOWN_DELAY   = "searchcooldowndelay";

		private int cachedCostToCreate;
		private string cachedCurrencyToCreate;
		private int cachedPremiumBuyThrough;
		private int cachedJoinReqCharLimit;
		private int cachedNameCharLimit;
		private int cachedDescCharLimit;

		//Suggestions Data
		private int        cachedSearchLimit;
		private int        cachedSuggestLimitTotal;
		private int        cachedSuggestLimitFriends;
		private TimeSpan   cachedSuggestActivityThreshold;
		private int        cachedSuggestMinMembers;
		private int        cachedSuggestMaxMembers;
		private int        cachedSuggestJoinPermission;
		private int        cachedSuggestMaxPendingRequests;
		private TimeSpan   cachedRequestAgainDelay;
		private TimeSpan   cachedSearchCooldownDelay;

		private List<string> cachedRoles;
		private List<string> cachedPermissions;
		private List<int> cachedLevelReqs;
		private int cachedMaxMemberCount;

		/// <summary>
		/// Unlike the suggestion delays, this is a plain int taken from config and is not parsed
		/// into a TimeSpan, so its unit is whatever the config uses.
		/// </summary>
		private int cachedRejectedCooldown;

		public ClanSettingsDef(string id = null) : base(id)
		{
			// For id main the path is clansettings.main.
			this.fullConfigPath = CONFIG_PATH + "." + id;
			CacheGSData();
		}

		protected override void CacheGSData()
		{
			base.CacheGSData();

			if (!TryGetConfigProperty(JOIN_REQUEST_CHAR_LMIT, out cachedJoinReqCharLimit))
			{
				logger.Error ("Missing config property {0}", JOIN_REQUEST_CHAR_LMIT);
			}
			if (!TryGetConfigProperty(NAME_CHAR_LIMIT, out cachedNameCharLimit))
			{
				logger.Error ("Missing config property {0}", NAME_CHAR_LIMIT);
			}
			if (!TryGetConfigProperty(DESCRIPTION_CHAR_LIMIT, out cachedDescCharLimit))
			{
				logger.Error ("Missing config property {0}", DESCRIPTION_CHAR_LIMIT);
			}

			// Each list holds the values of key0, key1 and so on up to the first gap; an empty
			// list is not logged, unlike the missing scalars around it.
			cachedRoles        = PopulateConfigList<string>(ROLE_KEY, MAX_ROLES);
			cachedPermissions  = PopulateConfigList<string>(JOIN_PERMISSION_KEY, MAX_JOIN_PERMISSIONS);
			// Level requirements are read as int, so an entry that TryGetConfigProperty cannot
			// give as an int ends the list at that index.
			cachedLevelReqs    = PopulateConfigList<int>(LEVEL_REQ_KEY, MAX_LEVEL_REQS);

			if (!TryGetConfigProperty(MAX_MEMBER_KEY, out cachedMaxMemberCount))
			{
				logger.Error ("Missing config property {0}", MAX_MEMBER_KEY);
			}

			if (!TryGetConfigProperty(REJECTED_COOLDOWN_KEY, out cachedRejectedCooldown))
			{
				logger.Error ("Missing config property {0}", REJECTED_COOLDOWN_KEY);
			}

			if (!TryGetConfigProperty(COST_TO_CREATE_KEY, out cachedCostToCreate))
			{
				logger.Error ("Missing config property {0}", COST_TO_CREATE_KEY);
			}

			if (!TryGetConfigProperty(CURRENCY_TO_CREATE_KEY, out cachedCurrencyToCreate))
			{
				logger.Error ("Missing config property {0}", CURRENCY_TO_CREATE_KEY);
			}

			if (!TryGetConfigProperty(PREMIUM_BUY_THROUGH_KEY, out cachedPremiumBuyThrough))
			{
				logger.Error ("Missing config property {0}", PREMIUM_BUY_THROUGH_KEY);
			}

			if(!TryGetConfigProperty(SUGGEST_LIMIT_TOTAL_KEY, out cachedSuggestLimitTotal))
			{
				logger.Error ("Missing config property {0}", SUGGEST_LIMIT_TOTAL_KEY);
			}

			if(!TryGetConfigProperty(SUGGEST_LIMIT_FRIENDS_KEY, out cachedSuggestLimitFriends))
			{
				logger.Error ("Missing config property {0}", SUGGEST_LIMIT_FRIENDS_KEY);
			}

			if (!TryGetConfigProperty(SEARCH_LIMIT_KEY, out cachedSearchLimit))
			{
				logger.Error ("Missing config property {0}", SEARCH_LIMIT_KEY);
			}

			// "40w" is passed to Data.Opt as the fallback for an absent key; TimeUtils then turns
			// the formatted string into a TimeSpan.
			cachedSuggestActivityThreshold = TimeUtils.FormattedTimeToTimeSpan(Data.Opt(Config, SUGGEST_ACTIVITY_THRESHOLD, "40w"), true);

			// The four suggestion filters are read without logging, so an absent key goes
			// unreported.
			TryGetConfigProperty(SUGGEST_MIN_MEMBERS, out cachedSuggestMinMembers);
			TryGetConfigProperty(SUGGEST_MAX_MEMBERS, out cachedSuggestMaxMembers);
			TryGetConfigProperty(SUGGEST_JOIN_PERM,   out cachedSuggestJoinPermission);
			TryGetConfigProperty(SUGGEST_MAX_PENDING, out cachedSuggestMaxPendingRequests);
			// Both delays fall back to "0s", a zero-length span, when they are not configured.
			cachedRequestAgainDelay = TimeUtils.FormattedTimeToTimeSpan(Data.Opt(Config, REQUEST_AGAIN_DELAY, "0s"), true);
			cachedSearchCooldownDelay = TimeUtils.FormattedTimeToTimeSpan(Data.Opt(Config, SEARCH_COOLDOWN_DELAY, "0s"), true);
		}

		/// <summary>
		/// Reads key+i for i from 0 up to max-1 and stops at the first index that fails. With role0
		/// and role1 present, role2 missing and max 5, it returns two items and never reads role3
		/// or role4, even if they are set. Numbering starts at 0 here, while CharacterBarkDef
		/// starts at 1.
		/// </summary>
		private List<T> PopulateConfigList<T>(string key, int max)
		{
			var lst = new List<T>();
			for(int i = 0; i < max; ++i)
			{
				T item;
				if (TryGetConfigProperty(key+i, out item))
				{
					lst.Add(item);
				}
				else
				{
					break;
				}
			}
			return lst;
		}

		public int CostToCreate
		{
			get
			{
				return this.cachedCostToCreate;
			}
		}

		public string CurrencyToCreate
		{
			get
			{
				return this.cachedCurrencyToCreate;
			}
		}

		public int PremiumBuyThrough
		{
			get
			{
				return this.cachedPremiumBuyThrough;
			}
		}

		public int JoinRequestCharacterLimit
		{
			get
			{
				return this.cachedJoinReqCharLimit;
			}
		}

		public int NameCharacterLimit
		{
			get
			{
				return this.cachedNameCharLimit;
			}
		}

		public int DescriptionCharacterLimit
		{
			get
			{
				return this.cachedDescCharLimit;
			}
		}

		public int RejectedRequestCooldown
		{
			get
			{
				return this.cachedRejectedCooldown;
			}
		}

		/// <summary>
		/// The list built during caching is returned itself, so a change made by one caller is seen
		/// by every other reader of this definition.
		/// </summary>
		public List<string> RoleIds
		{
			get
			{
				return this.cachedRoles;
			}
		}

		public List<string> PermissionIds
		{
			get
			{
				return this.cachedPermissions;
			}
		}

		public List<int> LevelReqs
		{
			get
			{
				return this.cachedLevelReqs;
			}
		}

		public int MaxMemberCount
		{
			get
			{
				return this.cachedMaxMemberCount;
			}
		}

		public int SearchLimit
		{
			get
			{
				return cachedSearchLimit;
			}
		}

		public int SuggestLimitTotal
		{
			get
			{
				return cachedSuggestLimitTotal;
			}
		}

		public int SuggestLimitFriends
		{
			get
			{
				return cachedSuggestLimitFriends;
			}
		}

		public TimeSpan SuggestActivityThreshold
		{
			get
			{
				return cachedSuggestActivityThreshold;
			}
		}

		public int SuggestMinMembers
		{
			get
			{
				return cachedSuggestMinMembers;
			}
		}

		public int SuggestMaxMembers
		{
			get
			{
				return cachedSuggestMaxMembers;
			}
		}

		/// <summary>
		/// A raw int from config; it is not converted to a join permission enum as
		/// ClanPermissionDef does.
		/// </summary>
		public int SuggestJoinPermission
		{
			get
			{
				return cachedSuggestJoinPermission;
			}
		}

		public int SuggestMaxPendingRequests
		{
			get
			{
				return cachedSuggestMaxPendingRequests;
			}
		}

		public TimeSpan RequestAgainDelay
		{
			get
			{
				return cachedRequestAgainDelay;
			}
		}

		public TimeSpan SearchCooldownDelay
		{
			get
			{
				return cachedSearchCooldownDelay;
			}
		}
	}
}
