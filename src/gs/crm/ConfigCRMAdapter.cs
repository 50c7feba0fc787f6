using System.Collections.Generic;
using gs.data;
using gs.log;

namespace gs.crm
{
    /// <summary>
    /// The CRM when the game configures none: the campaigns come with the game config, "crm.&lt;trigger&gt;" being the
    /// list of events (maps as CRMAdapter describes) waiting for that trigger. An event whose offer the player took
    /// ("complete") or whose "expireAt" has passed is not given again.
    /// </summary>
    public class ConfigCRMAdapter : CRMAdapter
    {
        public const string CONFIG_PATH = "crm";

        private static readonly Logger logger = LoggerFactory.GetLogger("gs.crm.ConfigCRMAdapter");

        private readonly HashSet<string> completed = new HashSet<string>();

        public IList<IDictionary<string, object>> getEvents(string trigger)
        {
            List<IDictionary<string, object>> result = new List<IDictionary<string, object>>();
            IDictionary<string, object> config = GS.Api != null ? GS.Api.Config : null;
            IDictionary<string, object> campaigns = Data.Opt<IDictionary<string, object>>(config, CONFIG_PATH, null);
            if (campaigns == null || !campaigns.ContainsKey(trigger))
            {
                return result;
            }
            long now = (long)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc)).TotalMilliseconds;
            foreach (object entry in Data.Opt<IList<object>>(campaigns, trigger, new List<object>()))
            {
                IDictionary<string, object> crmEvent = entry as IDictionary<string, object>;
                if (crmEvent == null)
                {
                    continue;
                }
                long expireAt = Data.Opt<long>(crmEvent, CustomerRelationshipEvent.EXPIRE_AT_PATH, 0L);
                string id = Data.Opt<string>(crmEvent, CustomerRelationshipEvent.ID_PATH, null);
                if ((expireAt > 0 && expireAt < now) || (id != null && completed.Contains(id)))
                {
                    continue;
                }
                result.Add(crmEvent);
            }
            return result;
        }

        public void report(string eventId, string action)
        {
            logger.Debug("CRM event {0}: {1}", eventId, action);
            if (action == "complete")
            {
                completed.Add(eventId);
            }
        }
    }
}
