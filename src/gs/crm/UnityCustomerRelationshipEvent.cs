using System;
using System.Collections.Generic;
using gs.popup;

namespace gs.crm
{
    /// <summary>
    /// The CRM events of a Unity game. Besides the popups the factory makes, the game may show an event with a popup of
    /// its own (a custom sale popup or badge); such a popup reports through OnPopupShown and OnButtonClick itself.
    /// </summary>
    public class UnityCustomerRelationshipEvent : CustomerRelationshipEvent
    {
        public UnityCustomerRelationshipEvent(string trigger, IList<IDictionary<string, object>> events, CRMAdapter adapter, PopupFactory popupFactory)
            : base(trigger, events, adapter, popupFactory)
        {
        }

        /// <summary>The game's own popup of the current event was shown.</summary>
        public void OnPopupShown(object sender, EventArgs e)
        {
            ReportShown();
        }

        /// <summary>A button of the game's own popup of the current event was pressed.</summary>
        public void OnButtonClick(object sender, ButtonClickArgs e)
        {
            ReportClick(e);
        }
    }
}
