using System.Collections.Generic;
using gs.data;

namespace Kitty.DataModel.Inventory
{
    /// <summary>
    /// How many of one item the player holds: the map {"count": n} at fullStatePath ("inventory.&lt;item id&gt;")
    /// of the player's state. Setting Count writes the state and raises ModelChanged.
    /// </summary>
    public class InventoryItemModel : BaseModel
    {
        public const string COUNT_KEY = "count";

        private readonly string id;

        public InventoryItemModel(string fullStatePath, string id)
        {
            this.fullStatePath = fullStatePath;
            this.id = id;
        }

        public string Id
        {
            get { return id; }
        }

        public string FullStatePath
        {
            get { return fullStatePath; }
        }

        public long Count
        {
            get
            {
                IDictionary<string, object> state = State;
                return state == null ? 0L : Data.Opt<long>(state, COUNT_KEY, 0L);
            }
            set
            {
                SetStateProperty(COUNT_KEY, value);
            }
        }

        /// <summary>Writes an empty item (count 0) at fullStatePath.</summary>
        public void CreateStateData()
        {
            SetStateProperty(COUNT_KEY, 0L);
        }
    }
}
