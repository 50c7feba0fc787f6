using System.Collections.Generic;

namespace gs.popup
{
    /// <summary>
    /// Makes the popup of an event from the event's popup data (its "type" says which kind) and the files it needs;
    /// the popup is given back already init'ed (it may still be loading), or null when the factory has no popup of
    /// that kind.
    /// </summary>
    public interface PopupFactory
    {
        Popup create(string eventId, IDictionary<string, object> data, List<string> files);
    }
}
