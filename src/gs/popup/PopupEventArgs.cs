using System;

namespace gs.popup
{
    /// <summary>A popup loaded, or failed to load; popup may be null when the sender is the popup itself.</summary>
    public class PopupEventArgs : EventArgs
    {
        public PopupEventArgs(Popup popup)
        {
            this.popup = popup;
        }

        public Popup popup { get; private set; }
    }
}
