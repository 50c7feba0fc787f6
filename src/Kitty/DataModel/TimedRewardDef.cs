using Core.Types;
using gs.data;

namespace Kitty.DataModel
{
    /// <summary>
    /// A reward that comes back on a timer (e.g. the world's lockboxes), config "timedrewards.&lt;id&gt;". The
    /// delays are ranges of milliseconds ({"min": ms, "max": ms}) from which each wait is drawn: TriggerDelay
    /// until the reward is ready, TTL how long a ready reward stays (none: until collected), and the cooldowns
    /// after a rejected or expired reward. MarkerIds are the world markers where the reward may appear.
    /// </summary>
    public class TimedRewardDef : BaseDefinition
    {
        public const string CONFIG_PATH = "timedrewards";
        public const string TRIGGER_DELAY_KEY = "triggerdelay";
        public const string TTL_KEY = "ttl";
        public const string REJECT_COOLDOWN_DELAY_KEY = "rejectcooldowndelay";
        public const string EXPIRE_COOLDOWN_DELAY_KEY = "expirecooldowndelay";
        public const string LOOT_TABLE_ID_KEY = "loottableid";
        public const string MARKER_IDS_KEY = "markerids";

        private static readonly Range<long> NO_DELAY = new Range<long>(0L, 0L, true, true);

        private Range<long> cachedTriggerDelay;
        private Range<long> cachedTTL;
        private Range<long> cachedRejectCooldownDelay;
        private Range<long> cachedExpireCooldownDelay;
        private string cachedLootTableId;
        private string[] cachedMarkerIds;

        public TimedRewardDef(string id) : base(id)
        {
            fullConfigPath = CONFIG_PATH + "." + id;
            CacheGSData();
        }

        protected override void CacheGSData()
        {
            base.CacheGSData();
            cachedTriggerDelay = Config.Deserialize(TRIGGER_DELAY_KEY, NO_DELAY);
            cachedTTL = Config.Deserialize(TTL_KEY, (Range<long>)null);
            cachedRejectCooldownDelay = Config.Deserialize(REJECT_COOLDOWN_DELAY_KEY, cachedTriggerDelay);
            cachedExpireCooldownDelay = Config.Deserialize(EXPIRE_COOLDOWN_DELAY_KEY, cachedTriggerDelay);
            TryGetConfigProperty(LOOT_TABLE_ID_KEY, out cachedLootTableId, true);
            cachedMarkerIds = Data.Opt<string[]>(Config, MARKER_IDS_KEY, new string[0]);
        }

        public Range<long> TriggerDelay
        {
            get { return cachedTriggerDelay; }
        }

        public bool HasTTL
        {
            get { return cachedTTL != null; }
        }

        public Range<long> TTL
        {
            get { return cachedTTL; }
        }

        public Range<long> RejectCooldownDelay
        {
            get { return cachedRejectCooldownDelay; }
        }

        public Range<long> ExpireCooldownDelay
        {
            get { return cachedExpireCooldownDelay; }
        }

        public string LootTableId
        {
            get { return cachedLootTableId; }
        }

        public string[] MarkerIds
        {
            get { return cachedMarkerIds; }
        }
    }
}
