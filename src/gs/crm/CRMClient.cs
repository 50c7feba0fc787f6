using System.Collections.Generic;
using gs.log;
using gs.popup;

namespace gs.crm
{
    /// <summary>
    /// GS.Api.CRM: checkForEvent(trigger) gives the chain of events waiting for a trigger, or null when there is none.
    /// The events come from the CRMAdapter service ("gs.crm.CRMAdapter" in the descriptor's "di"); with none
    /// configured the library's default, ConfigCRMAdapter, gives the campaigns of the game config. Popups of events are
    /// made by the PopupFactory service (by default UnityPopupFactory).
    /// </summary>
    public class CRMClient
    {
        private static readonly Logger logger = LoggerFactory.GetLogger("gs.crm.CRMClient");

        private readonly CRMAdapter adapter;
        private readonly PopupFactory popupFactory;

        public CRMClient(CRMAdapter adapter = null, PopupFactory popupFactory = null)
        {
            this.adapter = adapter;
            this.popupFactory = popupFactory;
        }

        public CustomerRelationshipEvent checkForEvent(string trigger)
        {
            if (adapter == null || string.IsNullOrEmpty(trigger))
            {
                return null;
            }
            IList<IDictionary<string, object>> events = adapter.getEvents(trigger);
            if (events == null || events.Count == 0)
            {
                return null;
            }
            logger.Debug("Trigger {0}: {1} event(s)", trigger, events.Count);
            return new UnityCustomerRelationshipEvent(trigger, events, adapter, popupFactory);
        }
    }
}
