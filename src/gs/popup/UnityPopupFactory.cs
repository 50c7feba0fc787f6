using System.Collections.Generic;
using gs.util;

namespace gs.popup
{
    /// <summary>
    /// The PopupFactory of a Unity game: a CRM event's popup is a new root GameObject (hidden until shown) holding a
    /// UnityPopup built from the event's "popup" map.
    /// </summary>
    public class UnityPopupFactory : PopupFactory
    {
        private readonly GSGameObjectFactory objects;

        public UnityPopupFactory(GSGameObjectFactory objects = null)
        {
            this.objects = objects ?? new UnityGameObjectFactory();
        }

        public Popup create(string eventId, IDictionary<string, object> data, List<string> files)
        {
            UnityEngine.GameObject root = objects.Create("CRMPopup-" + eventId);
            root.SetActive(false);
            UnityPopup popup = root.AddComponent<UnityPopup>();
            popup.init(this, eventId, data, files, null);
            return popup;
        }
    }
}
