/*
 * Tracks a player's progress along a prize track: the index of the next unclaimed checkpoint,
 * persisted under "cci", compared against the currency count read live from inventory. Claiming a
 * checkpoint grants items for every checkpoint from the current index up to the chosen one, then
 * moves the index past it. Earlier checkpoints' deltas are applied at once, while the chosen
 * checkpoint's deltas are returned to the caller. ClaimAllEarnedRewards claims one checkpoint at a
 * time and applies everything.
 */
using gs;
using gs.data;
using gs.log;
using Kitty.Analytics;
using Kitty.DataModel;
using Kitty.Managers;
using System;
using System.Collections.Generic;

namespace Kitty.Shindigs.Common.PrizeTrack
{
    public class PrizeTrackModel : BaseModel, System.IDisposable
    {
        const string CURRENT_CHECKPOINT_INDEX_PATH = "cci";

        private int currentCheckpointIndex;

        public PrizeTrackDef Def
        {
            get;
            private set;
        }

        public long PrizeCurrencyCollected
        {
            get
            {
                return InventoryManager.InventoryItemCount(this.Def.PrizeCurrencyItemId);
            }
        }

        public int CurrentCheckpointIndex
        {
            get
            {
                return this.currentCheckpointIndex;
            }
            set
            {
                // State is written only when the value changes, and before the cached field is
                // updated.
                if (this.currentCheckpointIndex != value)
                {
                    this.SetStateProperty<int>("cci", value);
                    this.currentCheckpointIndex = value;
                }
            }
        }

        public long CurrentCheckpointTarget
        {
            get
            {
                // A negative index gives 0. An index past the end gives the last checkpoint's
                // amount, so with 3 checkpoints, index 3 reports checkpoint 2's target.
                if (this.CurrentCheckpointIndex < 0)
                {
                    return 0L;
                }
                if (this.CurrentCheckpointIndex >= this.Def.PrizeCheckpoints.Length)
                {
                    return this.Def.PrizeCheckpoints[this.Def.PrizeCheckpoints.Length - 1].RequiredCurrencyAmount;
                }
                return this.Def.PrizeCheckpoints[this.CurrentCheckpointIndex].RequiredCurrencyAmount;
            }
        }

        public long LastCheckpointTarget
        {
            get
            {
                // Reports the previous checkpoint's amount, or 0 at index 0. For example, index 2
                // reports checkpoint 1's target.
                long num = (long)(this.CurrentCheckpointIndex - 1);
                if (num < 0L || num >= (long)this.Def.PrizeCheckpoints.Length)
                {
                    return 0L;
                }
                return this.Def.PrizeCheckpoints[(int)num].RequiredCurrencyAmount;
            }
        }

        public bool HasCollectedAllPrizes
        {
            get
            {
                // True once the index has moved past the last checkpoint.
                return this.CurrentCheckpointIndex >= this.Def.PrizeCheckpoints.Length;
            }
        }

        public bool PrizesReadyToCollect
        {
            get
            {
                // Ready when checkpoints remain and the inventory count has reached the current
                // target.
                return !this.HasCollectedAllPrizes && this.PrizeCurrencyCollected >= this.CurrentCheckpointTarget;
            }
        }

        public PrizeTrackModel(PrizeTrackDef prizeTrackDef, System.Collections.Generic.IDictionary<string, object> state)
        {
            this.Def = prizeTrackDef;
            this.stateData = (state ?? Data.Obj(new object[0]));
            this.CacheGSData();
        }

        protected override void CacheGSData()
        {
            base.CacheGSData();
            // A missing saved index starts the track at checkpoint 0.
            this.currentCheckpointIndex = Data.Opt<int>(this.stateData, "cci", 0);
        }

        public void Dispose()
        {
            this.Def = null;
        }

        public bool TryClaimCheckpointRewards(int checkpointIndex, out IDeltaContext[] rewardContexts)
        {
            rewardContexts = new IDeltaContext[0];
            // Rejects indexes outside the checkpoint array.
            if (checkpointIndex < 0 || checkpointIndex >= this.Def.PrizeCheckpoints.Length)
            {
                return false;
            }
            // Already-claimed checkpoints cannot be claimed again.
            if (checkpointIndex < this.CurrentCheckpointIndex)
            {
                return false;
            }
            // Only the chosen checkpoint's amount is checked, so earlier checkpoints in the range
            // are granted without their own checks.
            if (this.PrizeCurrencyCollected < this.Def.PrizeCheckpoints[checkpointIndex].RequiredCurrencyAmount)
            {
                return false;
            }
            // Example: with the current index at 1 and checkpoint 3 claimed, checkpoints 1 and 2
            // are granted and applied, and checkpoint 3's contexts are returned unapplied.
            for (int i = this.CurrentCheckpointIndex; i <= checkpointIndex; i++)
            {
                PrizeCheckpointDef prizeCheckpointDef = this.Def.PrizeCheckpoints[i];
                if (i == checkpointIndex)
                {
                    rewardContexts = new IDeltaContext[prizeCheckpointDef.PrizeTrackItemDefs.Length];
                }
                for (int j = 0; j < prizeCheckpointDef.PrizeTrackItemDefs.Length; j++)
                {
                    PrizeTrackItemDef prizeTrackItemDef = prizeCheckpointDef.PrizeTrackItemDefs[j];
                    // Each grant carries an analytics hook with the item, the quantity, the
                    // "shindig" and "Collect" labels and the track's tracking id.
                    GameBonusHook hook = new GameBonusHook(prizeTrackItemDef.ItemId, prizeTrackItemDef.Quantity, "shindig", "Collect", this.Def.AnalyticsTrackingId, null, -1);
                    IDeltaContext deltaContext = InventoryManager.AddInventoryItem(prizeTrackItemDef.ItemId, prizeTrackItemDef.Quantity, hook);
                    if (i == checkpointIndex)
                    {
                        // Null contexts are stored as they come, so callers must skip nulls.
                        rewardContexts[j] = deltaContext;
                    }
                    else if (deltaContext != null)
                    {
                        deltaContext.Apply();
                    }
                }
            }
            // The index advances only after all items in the range are granted.
            this.CurrentCheckpointIndex = checkpointIndex + 1;
            return true;
        }

        public void ClaimAllEarnedRewards()
        {
            // Each success sets the index to i + 1, so the loop claims exactly one checkpoint per
            // pass. It stops at the first checkpoint whose amount the currency has not reached.
            for (int i = this.CurrentCheckpointIndex; i < this.Def.PrizeCheckpoints.Length; i++)
            {
                IDeltaContext[] array;
                if (!this.TryClaimCheckpointRewards(i, out array))
                {
                    break;
                }
                if (array != null)
                {
                    foreach (IDeltaContext deltaContext in array)
                    {
                        if (deltaContext != null)
                        {
                            deltaContext.Apply();
                        }
                    }
                }
            }
        }
    }
}
