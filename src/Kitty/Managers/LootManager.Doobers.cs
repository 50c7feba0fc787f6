using System.Collections.Generic;
using Kitty.DataModel;
using Kitty.GameStates;
using Kitty.GameStates.World;
using Kitty.GameStates.World.Doobers;
using Kitty.GameStates.WorldViewer.UI;
using UnityEngine;

namespace Kitty.Managers
{
    /// <summary>
    /// The doobers of loot: an item the player got flies from where it was got to the HUD element that counts it
    /// (xp, coins, gems, the goods or building materials storage, else the shop button), and the loot's context is
    /// applied when it arrives.
    /// </summary>
    public static partial class LootManager
    {
        public const string GOODS_STORAGE_TYPE = "goods";
        public const string BUILDING_MATERIALS_STORAGE_TYPE = "build-mat";

        /// <summary>
        /// The HUD element a doober of the item flies to, in the world viewer shown now; null when none is shown.
        /// </summary>
        public static IDooberReceiver GetLootDooberReceiver(string itemId)
        {
            WorldViewerUI ui = WorldViewerUI.Instance;
            if (ui == null)
            {
                return null;
            }

            if (itemId == DooberManager.XP_ITEM_ID)
            {
                return ui.XpDooberReceiver;
            }
            if (itemId == CurrencyType.SOFT)
            {
                return ui.SoftCurrencyDooberReceiver;
            }
            if (itemId == CurrencyType.PREMIUM)
            {
                return ui.PremiumCurrencyDooberReceiver;
            }

            ItemDef itemDef = ItemManager.GetItemDef(itemId);
            string storageType = itemDef != null ? itemDef.StorageType : null;
            if (storageType == GOODS_STORAGE_TYPE)
            {
                return ui.GoodsStorageDooberReceiver;
            }
            if (storageType == BUILDING_MATERIALS_STORAGE_TYPE)
            {
                return ui.BuildingMaterialsStorageDooberReceiver;
            }
            return ui.HudShopButtonDooberReceiver;
        }

        /// <summary>
        /// A doober of count items flying from startPosition (UI space) to the item's HUD element; context (the
        /// loot's change, may be null) is applied when it arrives. depth, when not -1, is the doober's widget depth
        /// (to show it over a popup). Null when no doober could be made (the context is applied at once then).
        /// </summary>
        public static Doober CreateTweeningLootDoober(IContext context, string itemId, long count, Vector3 startPosition, int depth = -1)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data[DooberManager.ITEM_ID_KEY] = itemId;
            data[DooberManager.ITEM_QUANTITY_KEY] = (int)count;

            DooberParams dooberParams = new DooberParams()
            {
                Context = context,
                Data = data,
                Icon = ItemManager.GetIconAssetKey(itemId),
                StartPosUIWorldSpace = startPosition,
                Receiver = GetLootDooberReceiver(itemId)
            };
            if (depth != -1)
            {
                dooberParams.Depth = depth;
            }

            return DooberManager.Instance.AddTweeningDoober(dooberParams);
        }
    }
}
