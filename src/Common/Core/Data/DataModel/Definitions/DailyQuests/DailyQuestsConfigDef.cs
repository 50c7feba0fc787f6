/*
 * Holds daily quest system settings taken from a dictionary passed to the constructor, not read
 * through a config path: switches for the system and its post-task offer, the region it requires,
 * the reward type and range, the rollover time, and a backup loot table with its discount range
 * and description. Each value is read once with Data.Opt and a fallback, and the properties return
 * those values unchanged.
 */
using gs.data;
using gs.log;
using System.Collections.Generic;

namespace Kitty.DataModel.DailyQuests
{
	public class DailyQuestsConfigDef
	{
		public const string CONFIG_PATH = "dq_config";

		private const string ENABLED_PATH = "system_enabled";
		private const string OFFER_ENABLED_PATH = "posttaskoffer_enabled";
		private const string SYSTEM_REQUIRED_REGION_ID = "system_required_region";

		private const string SYSTEM_REWARD_TYPE_PATH = "dailyquest_rewardtype";
		private const string SYSTEM_REWARD_MIN_PATH = "dailyquest_minreward";
		private const string SYSTEM_REWARD_MAX_PATH = "dailyquest_maxreward";

		private string cachedSystemRequiredRegionId;

		private const string ROLLOVER_TIME_HOURS_PATH = "dailyquest_rollovertimehours";
		private const string ROLLOVER_TIME_MINS_PATH = "dailyquest_rollovertimemins";

		private const string BACKUP_LOOTTABLE = "dailyquestoffer_backuploottable";
		private const string BACKUP_LOOTTABLE_DISCOUNT_MIN = "dailyquestoffer_backuploottable_discount_min";
		private const string BACKUP_LOOTTABLE_DISCOUNT_MAX = "dailyquestoffer_backuploottable_discount_max";
		private const string BACKUP_LOOTTABLE_DISCOUNT_DESCRIPTION = "dailyquestoffer_backuploottable_description";

		private string cachedBackupLoottable;
		private string cachedBackupLoottableDescription;
		private int cachedBackupLoottableDiscountMin;
		private int cachedBackupLoottableDiscountMax;
		private bool cachedEnabled;
		private bool cachedOfferEnabled;
		private string cachedSystemRewardType;
		private int cachedSystemRewardMin;
		private int cachedSystemRewardMax;
		private int cachedRolloverTimeHours;
		private int cachedRolloverTimeMins;

		public DailyQuestsConfigDef(IDictionary<string, object> data)
		{
			// With null data nothing is read, and every field keeps its C# default: false for the
			// switches, null for the strings and 0 for the numbers.
			if (data != null)
			{
				cachedEnabled                      = Data.Opt(data, ENABLED_PATH, false);
				cachedOfferEnabled                 = Data.Opt(data, OFFER_ENABLED_PATH, false);
				// The cast of null to string gives Data.Opt a typed fallback, so the fallback here
				// is a null string.
				cachedSystemRequiredRegionId       = Data.Opt(data, SYSTEM_REQUIRED_REGION_ID, (string) null);
				cachedSystemRewardType             = Data.Opt(data, SYSTEM_REWARD_TYPE_PATH, (string) null);
				// Minimum and maximum are stored as given, each with a fallback of 0.
				cachedSystemRewardMin              = Data.Opt(data, SYSTEM_REWARD_MIN_PATH, 0);
				cachedSystemRewardMax              = Data.Opt(data, SYSTEM_REWARD_MAX_PATH, 0);
				// Rollover time is kept as separate hour and minute ints; with 4 and 30 configured
				// the two properties return 4 and 30, and combining them into a time of day is
				// left to callers.
				cachedRolloverTimeHours            = Data.Opt(data, ROLLOVER_TIME_HOURS_PATH, 0);
				cachedRolloverTimeMins             = Data.Opt(data, ROLLOVER_TIME_MINS_PATH, 0);
				cachedBackupLoottable              = Data.Opt(data, BACKUP_LOOTTABLE, (string) null);
				cachedBackupLoottableDescription   = Data.Opt(data, BACKUP_LOOTTABLE_DISCOUNT_DESCRIPTION, (string) null);
				// Both discount bounds fall back to 0, so an unconfigured backup loot table
				// reports a range of 0 to 0.
				cachedBackupLoottableDiscountMin   = Data.Opt(data, BACKUP_LOOTTABLE_DISCOUNT_MIN, 0);
				cachedBackupLoottableDiscountMax   = Data.Opt(data, BACKUP_LOOTTABLE_DISCOUNT_MAX, 0);
			}
		}

		#region Properties

		public string SystemRequiredRegionId
		{
			get
			{
				return cachedSystemRequiredRegionId;
			}
		}
		public string BackupLoottable
		{
			get
			{
				return cachedBackupLoottable;
			}
		}

		public string BackupLoottableDescription
		{
			get
			{
				return cachedBackupLoottableDescription;
			}
		}

		public int BackupLoottableDiscountMin
		{
			get
			{
				return cachedBackupLoottableDiscountMin;
			}
		}

		public int BackupLoottableDiscountMax
		{
			get
			{
				return cachedBackupLoottableDiscountMax;
			}
		}

		public bool Enabled
		{
			get
			{
				return cachedEnabled;
			}
		}

		public bool OfferEnabled
		{
			get
			{
				return cachedOfferEnabled;
			}
		}

		public string SystemRewardType
		{
			get
			{
				return cachedSystemRewardType;
			}
		}

		public int SystemRewardMin
		{
			get
			{
				return cachedSystemRewardMin;
			}
		}

		public int SystemRewardMax
		{
			get
			{
				return cachedSystemRewardMax;
			}
		}

		public int RolloverTimeHours
		{
			get
			{
				return cachedRolloverTimeHours;
			}
		}

		public int RolloverTimeMins
		{
			get
			{
				return cachedRolloverTimeMins;
			}
		}

		#endregion
	}
}
