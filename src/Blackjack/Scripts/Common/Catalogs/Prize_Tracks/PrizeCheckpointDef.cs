/*
 * Reads one prize-track checkpoint from a config dictionary: the currency amount needed to reach
 * it and its prize items, taken from numbered keys. The class is Serializable so its cached fields
 * can be stored inside a PrizeTrackDef asset.
 */
using gs;
using gs.data;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Kitty.Shindigs.Common.PrizeTrack
{
    [Serializable]
    public class PrizeCheckpointDef
    {
        const string REQUIRED_CURRENCY_AMOUNT_PATH = "requiredcurrencyamount";

        const string PRIZE_ITEM_ID_PATH_FORMAT = "prizeitemid{0}";

        const string PRIZE_ITEM_QUANTITY_PATH_FORMAT = "prizeitemquantity{0}";

        [SerializeField]
        private long cachedRequiredCurrencyAmount;

        [SerializeField]
        private PrizeTrackItemDef[] cachedPrizeTrackItemDefs;

        public long RequiredCurrencyAmount
        {
            get
            {
                return this.cachedRequiredCurrencyAmount;
            }
        }

        public PrizeTrackItemDef[] PrizeTrackItemDefs
        {
            get
            {
                return this.cachedPrizeTrackItemDefs;
            }
        }

        /// <summary>
        /// Leaves the amount at 0 and the prize array null.
        /// </summary>
        public PrizeCheckpointDef()
        {
        }

        public PrizeCheckpointDef(System.Collections.Generic.IDictionary<string, object> data)
        {
            System.Collections.Generic.IDictionary<string, object> data2 = data ?? Data.Obj(new object[0]);
            // A missing amount becomes 0.
            this.cachedRequiredCurrencyAmount = Data.Opt<long>(data2, "requiredcurrencyamount", 0L);
            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, int>> list = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, int>>();
            // Numbered keys start at 1 and stop at the first missing or empty id. With only
            // prizeitemid1 and prizeitemid3 present, just item 1 is read.
            int num = 1;
            string text = Data.Opt<string>(data2, string.Format("prizeitemid{0}", num.ToString()), null);
            while (!string.IsNullOrEmpty(text))
            {
                // A missing quantity for an existing id defaults to 1.
                list.Add(new System.Collections.Generic.KeyValuePair<string, int>(text, Data.Opt<int>(data2, string.Format("prizeitemquantity{0}", num.ToString()), 1)));
                num++;
                text = Data.Opt<string>(data2, string.Format("prizeitemid{0}", num.ToString()), null);
            }
            // Pairs become PrizeTrackItemDef objects in key-number order.
            this.cachedPrizeTrackItemDefs = list.Select((System.Func<System.Collections.Generic.KeyValuePair<string, int>, PrizeTrackItemDef>) (x =>
            {
                return new PrizeTrackItemDef(x.Key, x.Value);
            })).ToArray<PrizeTrackItemDef>();
        }
    }
}
