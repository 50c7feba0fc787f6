/*
 * Config asset for a prize track, filled by InitFromJson. It holds the item id counted as prize
 * currency and the checkpoints in their configured order. MaxCurrencyNeeded returns the last
 * checkpoint's required amount. PrizeTrackModel reads these checkpoints by index and passes
 * AnalyticsTrackingId into reward hooks.
 */
using gs;
using gs.data;
using System.Collections.Generic;
using UnityEngine;

namespace Kitty.Shindigs.Common.PrizeTrack
{
    public class PrizeTrackDef : ScriptableObject
    {
        const string PRIZE_CURRENCY_ITEM_ID_PATH = "prizetrack.prizecurrencyitemid.value";

        const string PRIZE_CHECKPOINTS_PATH = "prizetrackcheckpoints";

        [SerializeField]
        private string prizeCurrencyItemId;

        [SerializeField]
        private PrizeCheckpointDef[] prizeCheckpoints;

        public long MaxCurrencyNeeded
        {
            get
            {
                // With no checkpoints, nothing is needed and 0 is returned.
                if (this.prizeCheckpoints == null || this.prizeCheckpoints.Length == 0)
                {
                    return 0L;
                }
                // Uses the last checkpoint as the total, relying on the configured order rather
                // than searching for the largest amount.
                return this.prizeCheckpoints[this.prizeCheckpoints.Length - 1].RequiredCurrencyAmount;
            }
        }

        public string PrizeCurrencyItemId
        {
            get
            {
                return this.prizeCurrencyItemId;
            }
        }

        public PrizeCheckpointDef[] PrizeCheckpoints
        {
            get
            {
                return this.prizeCheckpoints;
            }
        }

        public string AnalyticsTrackingId
        {
            get;
            set;
        }

        public void InitFromJson(System.Collections.Generic.IDictionary<string, object> data)
        {
            System.Collections.Generic.IDictionary<string, object> data2 = data ?? Data.Obj(new object[0]);
            // Stays null when the key is missing.
            this.prizeCurrencyItemId = Data.Opt<string>(data2, "prizetrack.prizecurrencyitemid.value", null);
            // A missing array yields an empty one. Each element is cast directly to a dictionary
            // before parsing.
            this.prizeCheckpoints = Core.GSUtils.OptArray<PrizeCheckpointDef>(data2, "prizetrackcheckpoints", (object x) =>
            {
                return new PrizeCheckpointDef((System.Collections.Generic.IDictionary<string, object>)x);
            }, new PrizeCheckpointDef[0]);
        }
    }
}
