using System;
using System.Collections.Generic;
using gs.data;
using gs.system;
using UnityEngine;

namespace gs.popup
{
    /// <summary>
    /// A CRM popup in a Unity scene, made by UnityPopupFactory from the event's "popup" map: a "Title" and a "Body"
    /// label ("title", "body") and a button child per id in "buttons" (by default "ok" and "dismiss"); a click on a
    /// button reports that id through onButtonClick. It is loaded at once; show and hide activate its object.
    /// </summary>
    public class UnityPopup : MonoBehaviour, Popup
    {
        private const string TITLE_PATH = "title";
        private const string BODY_PATH = "body";
        private const string BUTTONS_PATH = "buttons";

        public double scale { get; set; }
        public int x { get; set; }
        public int y { get; set; }
        public int height { get; set; }
        public int width { get; set; }
        public string eventId { get; set; }
        public IDictionary<string, object> data { get; set; }
        public IDictionary<string, object> assets { get; set; }

        public event EventHandler onPopupShown;
        public event EventHandler<ButtonClickArgs> onButtonClick;
        public event EventHandler<PopupEventArgs> PopupLoaded;
        public event EventHandler<PopupEventArgs> PopupLoadFailed;

        public void init(PopupFactory factory, string eventId, IDictionary<string, object> data, List<string> files, SystemServices sys)
        {
            this.eventId = eventId;
            this.data = data;
            this.assets = new Dictionary<string, object>();
            scale = 1.0;
            AddLabel("Title", Data.Opt<string>(data, TITLE_PATH, ""));
            AddLabel("Body", Data.Opt<string>(data, BODY_PATH, ""));
            IList<object> buttons = Data.Opt<IList<object>>(data, BUTTONS_PATH, new List<object> { "ok", "dismiss" });
            foreach (object id in buttons)
            {
                GameObject button = new GameObject(Convert.ToString(id));
                button.transform.SetParent(transform, false);
                button.AddComponent<Button>().Init(this, Convert.ToString(id));
            }
        }

        public void click(string id)
        {
            if (onButtonClick != null)
            {
                onButtonClick(this, new ButtonClickArgs(id));
            }
        }

        public void show()
        {
            gameObject.SetActive(true);
            if (onPopupShown != null)
            {
                onPopupShown(this, EventArgs.Empty);
            }
        }

        public void hide()
        {
            if (this != null)
            {
                gameObject.SetActive(false);
            }
        }

        public bool isLoaded()
        {
            return true;
        }

        public bool hasDisplayObject()
        {
            return true;
        }

        public void Dispose()
        {
            if (this != null)
            {
                Destroy(gameObject);
            }
        }

        private void AddLabel(string name, string text)
        {
            GameObject label = new GameObject(name);
            label.transform.SetParent(transform, false);
            label.AddComponent<TMPro.TextMeshPro>().text = text;
        }

        /// <summary>A button of the popup: a click reports its id.</summary>
        public class Button : MonoBehaviour
        {
            private UnityPopup popup;
            private string id;

            public void Init(UnityPopup popup, string id)
            {
                this.popup = popup;
                this.id = id;
            }

            public void OnClick()
            {
                popup.click(id);
            }
        }
    }
}
