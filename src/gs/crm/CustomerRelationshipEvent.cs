using System;
using System.Collections.Generic;
using gs.data;
using gs.popup;

namespace gs.crm
{
    /// <summary>
    /// The chain of CRM events waiting for one trigger. hasNext() moves to the next event of the chain (the first one on
    /// the first call) and says whether there is one; type, data, popup and expireAt are those of the current event.
    /// complete() records that the player took the current event's offer. The popup of an event is made by the
    /// PopupFactory from the event's "popup" map; the player seeing it and pressing its buttons is reported to the CRM.
    /// </summary>
    public class CustomerRelationshipEvent
    {
        public const string ID_PATH = "id";
        public const string TYPE_PATH = "type";
        public const string DATA_PATH = "data";
        public const string POPUP_PATH = "popup";
        public const string FILES_PATH = "files";
        public const string EXPIRE_AT_PATH = "expireAt";

        private readonly IList<IDictionary<string, object>> events;
        private readonly CRMAdapter adapter;
        private readonly PopupFactory popupFactory;
        private int index = -1;
        private Popup currentPopup;

        public CustomerRelationshipEvent(string trigger, IList<IDictionary<string, object>> events, CRMAdapter adapter, PopupFactory popupFactory)
        {
            this.trigger = trigger;
            this.events = events ?? new List<IDictionary<string, object>>();
            this.adapter = adapter;
            this.popupFactory = popupFactory;
        }

        /// <summary>The trigger the chain was found for.</summary>
        public string trigger { get; private set; }

        public string id
        {
            get { return Data.Opt<string>(Current, ID_PATH, null); }
        }

        public string type
        {
            get { return Data.Opt<string>(Current, TYPE_PATH, null); }
        }

        public IDictionary<string, object> data
        {
            get { return Data.Opt<IDictionary<string, object>>(Current, DATA_PATH, null); }
        }

        /// <summary>When the current event's offer ends, in epoch milliseconds; 0 when it does not end.</summary>
        public long expireAt
        {
            get { return Data.Opt<long>(Current, EXPIRE_AT_PATH, 0L); }
        }

        /// <summary>The current event's popup, made on first use; null when there is no event, no popup data or no factory.</summary>
        public Popup popup
        {
            get
            {
                if (currentPopup == null && Current != null && popupFactory != null)
                {
                    IDictionary<string, object> popupData = Data.Opt<IDictionary<string, object>>(Current, POPUP_PATH, null);
                    if (popupData != null)
                    {
                        List<string> files = new List<string>();
                        foreach (object file in Data.Opt<IList<object>>(Current, FILES_PATH, new List<object>()))
                        {
                            files.Add(Convert.ToString(file));
                        }
                        currentPopup = popupFactory.create(id, popupData, files);
                        if (currentPopup != null)
                        {
                            currentPopup.onPopupShown += OnFactoryPopupShown;
                            currentPopup.onButtonClick += OnFactoryPopupButtonClick;
                        }
                    }
                }
                return currentPopup;
            }
        }

        /// <summary>Moves to the next event of the chain; false when the chain is done.</summary>
        public bool hasNext()
        {
            DropPopup();
            if (index < events.Count)
            {
                index++;
            }
            return index < events.Count;
        }

        /// <summary>The player took the current event's offer.</summary>
        public void complete()
        {
            Report("complete");
        }

        protected void ReportShown()
        {
            Report("shown");
        }

        protected void ReportClick(ButtonClickArgs e)
        {
            Report("click:" + (e != null ? e.id : null));
        }

        protected IDictionary<string, object> Current
        {
            get { return index >= 0 && index < events.Count ? events[index] : null; }
        }

        protected void Report(string action)
        {
            string eventId = id;
            if (adapter != null && eventId != null)
            {
                adapter.report(eventId, action);
            }
        }

        private void OnFactoryPopupShown(object sender, EventArgs e)
        {
            ReportShown();
        }

        private void OnFactoryPopupButtonClick(object sender, ButtonClickArgs e)
        {
            ReportClick(e);
        }

        private void DropPopup()
        {
            if (currentPopup != null)
            {
                currentPopup.onPopupShown -= OnFactoryPopupShown;
                currentPopup.onButtonClick -= OnFactoryPopupButtonClick;
                currentPopup = null;
            }
        }
    }
}
