/*
 * Holds a loot entry (item id, amount and display icon id) that can be read from a data map or
 * built directly, and written back to a map. Setters raise Dirty only when the value actually
 * changes. Nothing in this class ever clears Dirty.
 */
using System;
using System.Collections.Generic;
using Core;
using Core.JSON;

namespace Kitty.DataModel {
    /// <summary>
    /// Small data class that represents a loot entry in multiple non-game situations. Useful for storing loot entries in definitions or receiving them
    /// in requests.
    /// </summary>
    public class LootEntry : IMappable {
        private const string ID_PATH = "id";
        private const string AMOUNT_PATH = "amount";
        private const string ICON_PATH = "icon";
        private const int DEFAULT_AMOUNT = 1;
        private string id;
        private int amount;
        private string displayIconId;

        public LootEntry(object data) {
            if (data == null) {
                throw new ArgumentNullException("data");
            }
            // Null and non-map input are rejected before reading. The id is read with Get, while
            // the amount falls back to 1 and the icon id to an empty string when absent.
            if ((IDictionary<string, object>)gs.data.Data.As(data) == null) {
                throw new ArgumentException("data is not a map", "data");
            }

            id = gs.data.Data.Get<string>(data, ID_PATH);
            amount = gs.data.Data.Opt<int>(data, AMOUNT_PATH, DEFAULT_AMOUNT);
            displayIconId = gs.data.Data.Opt(data, ICON_PATH, string.Empty);
        }

        public LootEntry(string id, int amount = DEFAULT_AMOUNT, string displayIconId = "") {
            this.id = id;
            this.amount = amount;
            this.displayIconId = displayIconId;
        }

        public string Id {
            get { return id; }
            set {
                // Comparing before assigning keeps Dirty unchanged when a setter receives the
                // current value; Amount and DisplayIconId follow the same rule.
                if (id != value) {
                    id = value;
                    Dirty = true;
                }
            }
        }

        public int Amount {
            get { return amount; }
            set {
                if (amount != value) {
                    amount = value;
                    Dirty = true;
                }
            }
        }

        public string DisplayIconId {
            get { return displayIconId; }
            set {
                if (displayIconId != value) {
                    displayIconId = value;
                    Dirty = true;
                }
            }
        }

        public bool Dirty { get; set; }

        public IDictionary<string, object> ToMap() {
            var map = gs.data.Data.Obj();
            gs.data.Data.Set(map, ID_PATH, id);
            // The predicates passed here match the defaults the map constructor uses: amount 1,
            // and a null or empty icon id.
            GSUtils.Set(map, AMOUNT_PATH, amount, DEFAULT_AMOUNT.Equals);
            GSUtils.Set(map, ICON_PATH, displayIconId, string.IsNullOrEmpty);
            return map;
        }
    }
}
