using System;

namespace gs.popup
{
    /// <summary>A button of a popup was pressed: id names the button ("ok", "click", "purchase", "dismiss" ...).</summary>
    public class ButtonClickArgs : EventArgs
    {
        public ButtonClickArgs(string id)
        {
            this.id = id;
        }

        public string id { get; private set; }
    }
}
