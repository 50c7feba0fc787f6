using Core;
using gs;
using gs.data;
using Kitty.Managers;

#pragma warning disable 1591
namespace Kitty.DataModel
{
    /// <summary>
    /// Def to store config information on each local notification.
    /// </summary>
    public class LocalNotificationDef : BaseDefinition
    {
        #region Config
        /// <summary>
        /// Config Path to find LocalNotificationDefs at
        /// </summary>
        public const string CONFIG_PATH = "localnotifications";

        /// <summary>
        /// Key to check if enabled to be sent.
        /// </summary>
        public const string ENABLED_KEY = "enabled";

        /// <summary>
        /// Key for type Id
        /// </summary>
        public const string TYPE_ID_KEY = "typeid";

        /// <summary>
        /// Key for title string id
        /// </summary>
        public const string TITLE_STRING_ID_KEY = "titlestringid";

        /// <summary>
        /// Key for message string id
        /// </summary>
        public const string MESSAGE_STRING_ID_KEY = "messagestringid";

        /// <summary>
        /// Key for if ignore regular cooldown.
        /// </summary>
        public const string IGNORE_GLOBAL_COOLDOWN_KEY = "ignoreglobalcooldown";

        /// <summary>
        /// Key for the fire time.
        /// </summary>
        public const string TRIGGER_TIME_KEY = "triggertime";

        /// <summary>
        /// Key for is recurring.
        /// </summary>
        public const string RECURRING_KEY = "recurring";

        /// <summary>
        /// Key for minimum threshold time. If is recurring and this is optional, it will fire during each time check within this timespan.
        /// </summary>
        public const string MIN_THRESHOLD_TIME_KEY = "minthresholdtime";

        /// <summary>
        /// Key for override the type restriction to forcibly be able to send it.
        /// </summary>
        public const string IGNORE_TYPE_RESTRICTION_KEY = "ignoretyperestriction";

        #endregion

        #region Cached Data
        private bool        cachedEnabled;
        private string      cachedTypeId;
        private string      cachedTitleStringId;
        private string      cachedMessageStringId;
        private bool        cachedIgnoreGlobalCooldown;
        /// <summary>
        /// Stored in seconds. 0 when no trigger time is configured.
        /// </summary>
        private int         cachedTriggerTime;
        #endregion
        
        /// <summary>
        /// Constructor intended for JSON serialization/deserialization.
        /// </summary>
        public LocalNotificationDef(string id)
            : base(id)
        {
            // The path is "localnotifications.<id>".
            fullConfigPath = CONFIG_PATH + '.' + id;
            CacheGSData();
        }

        ///<inheritdoc/>
        protected override void CacheGSData()
        {
            // The read results are not checked, and nothing is logged for a missing key.
            TryGetConfigProperty(ENABLED_KEY, out cachedEnabled, true);
            TryGetConfigProperty(TYPE_ID_KEY, out cachedTypeId, true);
            TryGetConfigProperty(TITLE_STRING_ID_KEY, out cachedTitleStringId, true);
            TryGetConfigProperty(MESSAGE_STRING_ID_KEY, out cachedMessageStringId, true);
            TryGetConfigProperty(IGNORE_GLOBAL_COOLDOWN_KEY, out cachedIgnoreGlobalCooldown, true);
            string timeString;
            TryGetConfigProperty(TRIGGER_TIME_KEY, out timeString, true);
            // An absent or empty trigger time is stored as 0 seconds.
            if (string.IsNullOrEmpty(timeString))
            {
                cachedTriggerTime = 0;
            }
            else
            {
                // The formatted time is converted to seconds once here, so TriggerTime needs no
                // parsing later.
                cachedTriggerTime = TimeUtils.FormattedTimeToSeconds(timeString, true);
            }
        }

        /// <summary>
        /// Whether this LocalNotificationDef is enabled
        /// </summary>
        public bool Enabled
        {
            get
            {
                return cachedEnabled;
            }
        }

        /// <summary>
        /// Gets the type id.
        /// </summary>
        public string TypeId
        {
            get
            {
                return cachedTypeId;
            }
        }

        /// <summary>
        /// Gets the string id for the title
        /// </summary>
        public string TitleStringId
        {
            get
            {
                return cachedTitleStringId;
            }
        }

        /// <summary>
        /// Gets the string id for the message.
        /// </summary>
        public string MessageStringId
        {
            get
            {
                return cachedMessageStringId;
            }
        }

        /// <summary>
        /// Whether this ignores the global cooldown.
        /// </summary>
        public bool IgnoreGlobalCooldown
        {
            get
            {
                return cachedIgnoreGlobalCooldown;
            }
        }

        /// <summary>
        /// Gets the time to fire.
        /// </summary>
        public int TriggerTime
        {
            get
            {
                return cachedTriggerTime;
            }
        }
    }
}
