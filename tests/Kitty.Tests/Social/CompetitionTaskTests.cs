/*
 * Checks the competition tasks' bucket rules over a config with a turn-in task and a harvest task.
 * It creates tasks from their definitions, and it also builds them from state maps to set up
 * filled buckets and help requests directly. Each test releases the static managers it used in a
 * finally block, so later tests in the Engine collection start fresh.
 */
using System.Collections.Generic;
using System.Linq;
using gs.data;
using Kitty.Managers;
using Kitty.Social.Competitions;
using Kitty.Tests.DataModel;
using Xunit;

namespace Kitty.Tests.Social
{
    [Collection("Engine")]
    public class CompetitionTaskTests
    {
        private static Dictionary<string, object> Config()
        {
            // turnin-wheat draws each bucket size from 4 to 6 wheat. harvest-corn's minimum and
            // maximum are both 10, so its size is fixed at 10.
            return Data.Obj(
                "items", Data.Obj(
                    "wheat", Data.Obj("itemtype", "inventory"),
                    "corn", Data.Obj("itemtype", "inventory")),
                "tasks", Data.Obj(
                    "turnin-wheat", Data.Obj(
                        "taskid", "turnin-wheat", "difficulty", "medium", "duration", "2h", "type", "turnin",
                        "minlevel", 1L, "maxlevel", 99L,
                        "bucket", Data.Obj("argument", "wheat", "min", 4L, "max", 6L)),
                    "harvest-corn", Data.Obj(
                        "taskid", "harvest-corn", "difficulty", "easy", "duration", "0s", "type", "harvest",
                        "minlevel", 1L, "maxlevel", 99L,
                        "bucket", Data.Obj("argument", "corn", "min", 10L, "max", 10L))));
        }

        private static Dictionary<string, object> StateWithWheat(long wheat)
        {
            // Puts the given wheat count at inventory.wheat.count in the starting state.
            return Data.Obj("inventory", Data.Obj("wheat", Data.Obj("count", wheat)));
        }

        [Fact]
        public void ATurnInTask_HasThreeBucketsSizedWithinItsDefinition_AndOtherTasksOneBucketToReach()
        {
            using (new OfflineGame(Config()))
            {
                try
                {
                    // The second argument is the task's points, read back as Points after the
                    // round trip below.
                    Task turnIn = Task.Create(ClanDataManager.GetTaskDef("turnin-wheat"), 30);
                    Task harvest = Task.Create(ClanDataManager.GetTaskDef("harvest-corn"), 10);

                    Assert.Equal(TaskDef.TURN_IN_BUCKET_COUNT, turnIn.BucketStates.Length);
                    // Each of the turn-in buckets is drawn separately within 4–6, and TotalSize is
                    // their sum; three buckets of 4, 6 and 5 give 15, for example.
                    Assert.All(turnIn.BucketStates, bucket => Assert.InRange(bucket.Size, 4, 6));
                    Assert.Equal(turnIn.BucketStates.Sum(bucket => bucket.Size), turnIn.TotalSize);
                    Assert.Single(harvest.BucketStates);
                    Assert.Equal(10, harvest.TotalSize);

                    // The task as the state and the server keep it reads back the same.
                    Task copy = new Task(turnIn.ToMap());
                    Assert.Equal("turnin-wheat", copy.DefId);
                    Assert.Equal(30, copy.Points);
                    Assert.Equal(turnIn.BucketStates.Select(b => b.Size), copy.BucketStates.Select(b => b.Size));
                }
                finally
                {
                    ClanDataManager.Dispose();
                }
            }
        }

        [Fact]
        public void ABucket_CanBeFilledOnlyWhileEmptyAndWhenThePlayerHoldsItsSizeOfTheItem()
        {
            using (new OfflineGame(Config(), StateWithWheat(5)))
            {
                try
                {
                    // Started so that CanBucketBeFilled can read the player's 5 wheat.
                    InventoryManager.Init();
                    Task task = new Task(Data.Obj(
                        "id", "t1", "defid", "turnin-wheat", "points", 30L, "helpbucket", -1L,
                        "buckets", Data.Arr(
                            Data.Obj("size", 5L),
                            Data.Obj("size", 6L),
                            Data.Obj("size", 4L, "filledby", "player-1"))));

                    // Bucket 0 needs 5 and the player holds 5, so it can be filled. Bucket 1 needs
                    // 6, which is more than held. Bucket 2 already has a filler. Index 3 is past
                    // the last bucket and yields false rather than an exception.
                    Assert.True(task.CanBucketBeFilled(0));
                    Assert.False(task.CanBucketBeFilled(1));
                    Assert.False(task.CanBucketBeFilled(2));
                    Assert.False(task.CanBucketBeFilled(3));
                    // Only the filled bucket counts, so the filled size is 4.
                    Assert.Equal(4, task.FilledSize);
                    Assert.False(task.AllBucketsFilled);
                }
                finally
                {
                    InventoryManager.Dispose();
                    ClanDataManager.Dispose();
                }
            }
        }

        [Fact]
        public void HelpIsAskedOnceForAnEmptyBucketOfATurnInTask_AndStaysOpenUntilAClanMateFillsIt()
        {
            using (new OfflineGame(Config()))
            {
                try
                {
                    Task open = Task.Create(ClanDataManager.GetTaskDef("turnin-wheat"), 30);
                    Task harvest = Task.Create(ClanDataManager.GetTaskDef("harvest-corn"), 10);
                    // A fresh turn-in task with empty buckets may ask for help; a harvest task
                    // never can.
                    Assert.True(open.CanRequestHelp);
                    Assert.False(harvest.CanRequestHelp);

                    // helpbucket 1 points at the second bucket, which is still empty; -1 in the
                    // earlier test means no request.
                    Dictionary<string, object> asked = Data.Obj(
                        "id", "t1", "defid", "turnin-wheat", "points", 30L, "helpbucket", 1L,
                        "buckets", Data.Arr(Data.Obj("size", 5L, "filledby", "me"), Data.Obj("size", 5L), Data.Obj("size", 5L)));
                    CompetitionPlayerData waiting = new CompetitionPlayerData(Data.Obj("task", asked));
                    // Once help is asked, the task cannot ask again while the request is open.
                    Assert.False(waiting.Task.CanRequestHelp);
                    Assert.True(waiting.HelpRequested);

                    // The path's numeric segment indexes into the buckets array. Filling bucket 1
                    // ends the request when the map is read again.
                    Data.Set(asked, "buckets.1.filledby", "clan-mate");
                    CompetitionPlayerData helped = new CompetitionPlayerData(Data.Obj("task", asked));
                    Assert.False(helped.HelpRequested);
                }
                finally
                {
                    ClanDataManager.Dispose();
                }
            }
        }
    }
}
