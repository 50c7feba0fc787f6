using System;
using System.Collections.Generic;
using gs.system;

namespace gs.popup
{
    /// <summary>
    /// A popup the library shows for the game (a CRM message, a sale, a badge). The factory that made it calls init
    /// with its data; the popup loads what it shows, then raises PopupLoaded (or PopupLoadFailed). The game places it
    /// (x, y, width, height in screen pixels), shows and hides it, and hears the buttons through onButtonClick with the
    /// button's id ("ok", "click", "purchase", "dismiss" ...). Dispose drops its handlers and what it loaded.
    /// </summary>
    public interface Popup : IDisposable
    {
        double scale { get; set; }

        int x { get; set; }

        int y { get; set; }

        int height { get; set; }

        int width { get; set; }

        /// <summary>The id of the event the popup belongs to.</summary>
        string eventId { get; set; }

        /// <summary>What the popup shows (texts, links, the package of a sale ...).</summary>
        IDictionary<string, object> data { get; set; }

        /// <summary>The files the popup loaded, by name.</summary>
        IDictionary<string, object> assets { get; set; }

        void init(PopupFactory factory, string eventId, IDictionary<string, object> data, List<string> files, SystemServices sys);

        /// <summary>Acts as if the button with that id was pressed.</summary>
        void click(string id);

        void show();

        void hide();

        bool isLoaded();

        bool hasDisplayObject();

        event EventHandler onPopupShown;

        event EventHandler<ButtonClickArgs> onButtonClick;

        event EventHandler<PopupEventArgs> PopupLoaded;

        event EventHandler<PopupEventArgs> PopupLoadFailed;
    }
}
