/*
 * Checks that claiming on a PrizeTrackModel pays prizes into the inventory through
 * InventoryManager and moves the stored checkpoint index forward. Each test seeds the candy cane
 * count through state0, loads item definitions and starts the inventory, then builds the track
 * from an in-memory PrizeTrackDef and a fresh state dictionary.
 */
using System.Collections.Generic;
using gs.data;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.Shindigs.Common.PrizeTrack;
using Kitty.Tests.DataModel;
using UnityEngine;
using Xunit;

namespace Kitty.Tests.Events
{
    // A shindig's prize track: checkpoints of prize currency collected (candy canes, an inventory item), each paying
    // out its prizes once claimed; the track keeps the next checkpoint to claim ("cci") in the event's state.
    [Collection("Engine")]
    public class PrizeTrackTests
    {
        /// <summary>
        /// Only item types are configured; the prizes are inventory items so their counts can be
        /// read back.
        /// </summary>
        private static Dictionary<string, object> Config()
        {
            return Data.Obj(
                "items", Data.Obj(
                    "soft", Data.Obj("itemtype", "currency"),
                    "candycane", Data.Obj("itemtype", "inventory"),
                    "sled", Data.Obj("itemtype", "inventory"),
                    "hat", Data.Obj("itemtype", "inventory")));
        }

        private static PrizeTrackDef Track()
        {
            PrizeTrackDef def = ScriptableObject.CreateInstance<PrizeTrackDef>();
            // The currency id sits in a "value" field and each checkpoint numbers its prizes; a
            // prize without a quantity key counts as 1, as the hat counts show.
            def.InitFromJson(Data.Obj(
                "prizetrack", Data.Obj("prizecurrencyitemid", Data.Obj("value", "candycane")),
                "prizetrackcheckpoints", Data.Arr(
                    Data.Obj("requiredcurrencyamount", 100L, "prizeitemid1", "sled", "prizeitemquantity1", 1L),
                    Data.Obj("requiredcurrencyamount", 200L, "prizeitemid1", "hat", "prizeitemid2", "sled", "prizeitemquantity2", 2L),
                    Data.Obj("requiredcurrencyamount", 300L, "prizeitemid1", "hat"))));
            return def;
        }

        private static OfflineGame GameWithCandyCanes(long count)
        {
            OfflineGame game = new OfflineGame(Config(), Data.Obj("inventory", Data.Obj("candycane", Data.Obj("count", count))));
            ItemManager.LoadDefs();
            // Definitions are loaded before InventoryManager starts over the seeded inventory.
            InventoryManager.Init();
            return game;
        }

        [Fact]
        public void ACheckpointIsClaimedOnceItsCurrencyIsCollected_AndClaimingItPaysTheCheckpointsBeforeIt()
        {
            using (GameWithCandyCanes(250))
            {
                Dictionary<string, object> state = Data.Obj();
                PrizeTrackModel track = new PrizeTrackModel(Track(), state);
                IDeltaContext[] rewards;

                // 250 collected passes the first target of 100, so prizes are ready; checkpoint 2
                // needs 300 and can't be claimed.
                Assert.True(track.PrizesReadyToCollect);
                Assert.Equal(100L, track.CurrentCheckpointTarget);
                Assert.False(track.TryClaimCheckpointRewards(2, out rewards));

                // Claiming index 1 also pays index 0: two reward contexts, sled 1 + 2 = 3 and hat
                // 1, and cci moves to 2.
                Assert.True(track.TryClaimCheckpointRewards(1, out rewards));
                Assert.Equal(2, rewards.Length);
                Assert.Equal(2, track.CurrentCheckpointIndex);
                Assert.Equal(2L, Data.Get<long>(state, "cci"));
                Assert.Equal(3L, InventoryManager.InventoryItemCount("sled"));
                Assert.Equal(1L, InventoryManager.InventoryItemCount("hat"));

                // A checkpoint before the current index is already paid and can't be claimed
                // again.
                Assert.False(track.TryClaimCheckpointRewards(0, out rewards));
                Assert.False(track.PrizesReadyToCollect);
                // LastCheckpointTarget is the last claimed one's 200 and CurrentCheckpointTarget
                // the next one's 300, which 250 hasn't reached.
                Assert.Equal(200L, track.LastCheckpointTarget);
                Assert.Equal(300L, track.CurrentCheckpointTarget);
            }
        }

        [Fact]
        public void ClaimingAllEarnedRewards_StopsAtTheFirstCheckpointNotReached_AndTheLastOneCompletesTheTrack()
        {
            using (GameWithCandyCanes(150))
            {
                Dictionary<string, object> state = Data.Obj();
                PrizeTrackModel track = new PrizeTrackModel(Track(), state);

                // 150 covers only the 100 checkpoint, so claiming stops at index 1 with one sled.
                track.ClaimAllEarnedRewards();
                Assert.Equal(1, track.CurrentCheckpointIndex);
                Assert.Equal(1L, InventoryManager.InventoryItemCount("sled"));
                Assert.False(track.HasCollectedAllPrizes);

                // Reaching 300 lets the remaining two be claimed, which completes the track.
                InventoryManager.AddInventoryItem("candycane", 150);
                track.ClaimAllEarnedRewards();
                Assert.True(track.HasCollectedAllPrizes);
                Assert.False(track.PrizesReadyToCollect);
                // A new model over the same state resumes at index 3, read from cci.
                Assert.Equal(3, new PrizeTrackModel(Track(), state).CurrentCheckpointIndex);
            }
        }
    }
}
