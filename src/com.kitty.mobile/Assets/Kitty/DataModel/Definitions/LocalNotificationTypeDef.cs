using gs;
using gs.data;

#pragma warning disable 1591
namespace Kitty.DataModel
{
    /// <summary>
    /// Def to store config information on each local notification TYPE.
    /// </summary>
    public class LocalNotificationTypeDef : BaseDefinition
    {
        #region Config
        /// <summary>
        /// Config Path to find LocalNotificationTypeDefs
        /// </summary>
        public const string CONFIG_PATH = "localnotificationtypes";

        /// <summary>
        /// Key to check if enabled to be sent.
        /// </summary>
        public const string ENABLED_KEY = "enabled";

        /// <summary>
        /// Key to get the string ID for the description.
        /// </summary>
        public const string DESCRIPTION_STRING_ID_KEY = "descriptionstringid";

        /// <summary>
        /// Key to see if a local notification should be triggered on app startup
        /// </summary>
        public const string TRIGGER_AT_STARTUP_KEY = "triggeratstartup";
        #endregion

        #region Cached Data
        /// <summary>
        /// Filled only by CacheGSData, which runs once from the constructor.
        /// </summary>
        private bool        cachedEnabled;
        private string      cachedDescriptionStringId;
        private bool        cachedTriggerAtStartup;
        #endregion
        
        /// <summary>
        /// Constructor intended for JSON serialization/deserialization.
        /// </summary>
        public LocalNotificationTypeDef(string id)
            : base(id)
        {
            // The path is "localnotificationtypes.<id>".
            fullConfigPath = CONFIG_PATH + '.' + id;
            CacheGSData();
        }

        ///<inheritdoc/>
        protected override void CacheGSData()
        {
            // The read results are not checked, and nothing is logged for a missing key.
            TryGetConfigProperty(ENABLED_KEY, out cachedEnabled, true);
            TryGetConfigProperty(DESCRIPTION_STRING_ID_KEY, out cachedDescriptionStringId, true);
            TryGetConfigProperty(TRIGGER_AT_STARTUP_KEY, out cachedTriggerAtStartup, true);
        }

        /// <summary>
        /// Whether this LocalNotificationTypeDef is enabled
        /// </summary>
        public bool Enabled
        {
            get
            {
                return cachedEnabled;
            }
        }

        /// <summary>
        /// Gets the string id for the Description
        /// </summary>
        public string DescriptionStringId
        {
            get
            {
                return cachedDescriptionStringId;
            }
        }

        /// <summary>
        /// Gets whether to be checked at startup.
        /// </summary>
        public bool TriggerAtStartup
        {
            get
            {
                return cachedTriggerAtStartup;
            }
        }
    }
}
