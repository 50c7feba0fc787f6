/*
 * One prize item id and quantity on a checkpoint. The item's catalog definition is looked up
 * through ItemManager on first access and cached.
 */
using Kitty.DataModel;
using Kitty.Managers;
using System;
using UnityEngine;

namespace Kitty.Shindigs.Common.PrizeTrack
{
    [Serializable]
    public class PrizeTrackItemDef
    {
        [SerializeField]
        private string itemId;

        [SerializeField]
        private int quantity;

        /// <summary>
        /// Not serialized, so the lookup is cached only for the current instance.
        /// </summary>
        private ItemDef itemDef;

        public string ItemId
        {
            get
            {
                return this.itemId;
            }
        }

        public int Quantity
        {
            get
            {
                return this.quantity;
            }
        }

        public ItemDef ItemDef
        {
            get
            {
                // A null lookup result is not cached, so the lookup repeats on the next access.
                if (this.itemDef == null)
                {
                    this.itemDef = ItemManager.GetItemDef(this.itemId);
                }
                return this.itemDef;
            }
        }

        public PrizeTrackItemDef(string itemId, int quantity)
        {
            this.itemId = itemId;
            this.quantity = quantity;
        }
    }
}
