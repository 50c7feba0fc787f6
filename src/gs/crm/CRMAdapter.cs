using System.Collections.Generic;

namespace gs.crm
{
    /// <summary>
    /// The CRM service behind GS.Api.CRM: the events (messages, sales, badges) waiting for a trigger the game fires,
    /// and what the player did with them. An event is a map: "id", "type" ("sale", "deep_link", "map_badge" ...),
    /// "data" (what the game acts on), "popup" (what the popup shows) and optionally "expireAt" (epoch milliseconds).
    /// </summary>
    public interface CRMAdapter
    {
        /// <summary>The events to show for the trigger now, in order; none is an empty list.</summary>
        IList<IDictionary<string, object>> getEvents(string trigger);

        /// <summary>Records what happened to an event: "shown", "click:BUTTON" or "complete".</summary>
        void report(string eventId, string action);
    }
}
