using System.Collections.Generic;

namespace gs.crm
{
    /// <summary>A CRM with no campaigns (the editor, or no CRM server): no trigger has events.</summary>
    public class NullCRMAdapter : CRMAdapter
    {
        public IList<IDictionary<string, object>> getEvents(string trigger)
        {
            return new List<IDictionary<string, object>>();
        }

        public void report(string eventId, string action)
        {
        }
    }
}
