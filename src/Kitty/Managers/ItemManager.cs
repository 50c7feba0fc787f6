using System;
using System.Collections.Generic;
using System.Linq;
using gs;
using gs.data;
using gs.log;
using Kitty.DataModel;
using Kitty.Utils;

namespace Kitty.Managers
{
    /// <summary>
    /// All item definitions by id. LoadDefs reads every item section of the config: "items" (plain items such as
    /// the currencies and xp, whose kind is their "itemtype") and the sections of the item classes (goods, fish,
    /// characters, buildings ...), each item made by its class with the section's kind. Ids are unique across
    /// sections.
    /// </summary>
    public static partial class ItemManager
    {
        public const string ITEMS_CONFIG_PATH = "items";

        /// <summary>An amount of an item.</summary>
        public class ItemVO
        {
            public ItemVO(string id, int quantity)
            {
                Id = id;
                Quantity = quantity;
            }

            public string Id { get; private set; }

            public int Quantity { get; set; }

            /// <summary>The item's definition, or null when there is none.</summary>
            public ItemDef ItemDef
            {
                get { return GetItemDef(Id); }
            }
        }

        private static readonly Logger logger = LoggerFactory.GetLogger("Kitty.Managers.ItemManager");

        private static readonly Dictionary<string, ItemDef> itemDefs = new Dictionary<string, ItemDef>();

        /// <summary>Reads all item definitions from the config (again).</summary>
        public static void LoadDefs()
        {
            itemDefs.Clear();
            LoadSection(ITEMS_CONFIG_PATH, ItemDef.ItemType.Inventory, id => new ItemDef(id, ITEMS_CONFIG_PATH));
            LoadClassSections();
            logger.Info("Loaded {0} item definitions", itemDefs.Count);
        }

        // The sections of the ItemDef subclasses.
        static partial void LoadClassSections();

        /// <summary>Adds a definition made outside the config sections (it replaces one with the same id).</summary>
        public static void AddItemDef(ItemDef def)
        {
            itemDefs[def.Id] = def;
        }

        public static ItemDef GetItemDef(string itemId)
        {
            ItemDef def;
            if (itemId == null || !itemDefs.TryGetValue(itemId, out def))
            {
                return null;
            }
            return def;
        }

        /// <summary>The definition if it is a T, else null.</summary>
        public static T GetItemDef<T>(string itemId) where T : ItemDef
        {
            return GetItemDef(itemId) as T;
        }

        public static IEnumerable<T> GetItemDefs<T>() where T : ItemDef
        {
            return itemDefs.Values.OfType<T>().ToList();
        }

        public static IEnumerable<ItemDef> GetItemDefs(ItemDef.ItemType type)
        {
            return itemDefs.Values.Where(def => def.Type == type).ToList();
        }

        /// <summary>The item's kind; Inventory for an unknown item.</summary>
        public static ItemDef.ItemType GetItemType(string itemId)
        {
            ItemDef def = GetItemDef(itemId);
            if (def == null)
            {
                logger.Warn("Unknown item {0}", itemId);
                return ItemDef.ItemType.Inventory;
            }
            return def.Type;
        }

        /// <summary>The asset key of the item's icon, or null for an unknown item.</summary>
        public static string GetIconAssetKey(string itemId)
        {
            ItemDef def = GetItemDef(itemId);
            if (def == null)
            {
                logger.Warn("No icon for unknown item {0}", itemId);
                return null;
            }
            return def.IconAssetId;
        }

        /// <summary>The item's description text, or null when it has none.</summary>
        public static string GetItemDescription(ItemDef def)
        {
            if (def == null || string.IsNullOrEmpty(def.Description))
            {
                return null;
            }
            return LocalizationUtils.Get(def.Description);
        }

        private static void LoadSection(string configPath, ItemDef.ItemType type, Func<string, ItemDef> create)
        {
            Client api = GS.Api;
            IDictionary<string, object> section = api == null ? null : Data.Opt<IDictionary<string, object>>(api.Config, configPath, null);
            if (section == null)
            {
                return;
            }
            foreach (string id in section.Keys.ToList())
            {
                if (itemDefs.ContainsKey(id))
                {
                    logger.Error("Item {0} of {1} is already defined; skipped", id, configPath);
                    continue;
                }
                ItemDef def = create(id);
                def.SetSectionType(type);
                itemDefs.Add(id, def);
            }
        }
    }
}
