/*
 * Runs the quest manager over a two-quest config in an offline game. Each test writes values into
 * game.State and then calls RunChecks, so the manager re-evaluates its unlock and completion
 * expressions against that state. The results are read back through GetQuestState, GetRawProgress
 * and the state document.
 */
using System.Collections.Generic;
using gs;
using gs.data;
using gs.quest;
using Kitty.Tests.DataModel;
using Xunit;

namespace Kitty.Tests.Quests
{
    [Collection("Engine")]
    public class QuestRuleTests
    {
        // quest definitions as the game's config keeps them (BaseQuestDef.CONFIG_PATH)
        private static Dictionary<string, object> Config()
        {
            // build-bakery completes once its tracking count reaches 1. bake-bread unlocks only
            // when build-bakery's state is at least 4 and the account level at least 2. It needs 3
            // bread, and because manualcomplete is set it waits for CompleteManualQuest.
            return Data.Obj("__gs", Data.Obj("quests", Data.Obj(
                "build-bakery", Data.Obj(
                    "questmodeltype", "sub",
                    "completion", Data.Obj("req-1", Data.Obj("eval", "tracking.buildings.bakery.constructed.count", "target", 1))),
                "bake-bread", Data.Obj(
                    "questmodeltype", "sub",
                    "manualcomplete", true,
                    "unlock", Data.Obj("eval", "quests.build-bakery.state >= 4 && account.level >= 2"),
                    "completion", Data.Obj("req-1", Data.Obj("eval", "inventory.bread.count", "target", 3))))));
        }

        private static int StateOf(DefaultQuestManager quests, string id)
        {
            // Reads the quest's state entry, or -1 when its data has none.
            return Data.Opt<int>(quests.GetQuestState(id), "state", -1);
        }

        [Fact]
        public void AQuest_UnlocksWhenTheQuestItRequiresIsCompleted()
        {
            using (OfflineGame game = new OfflineGame(Config(), Data.Obj("account", Data.Obj("level", 2))))
            {
                DefaultQuestManager quests = (DefaultQuestManager)GS.Api.QuestManager;
                // Level 2 already meets half of bake-bread's unlock, but build-bakery's state does
                // not meet the other half yet, so bake-bread stays LOCKED.
                quests.RunChecks();
                Assert.True(quests.ActivateQuest("build-bakery"));
                quests.Update();
                Assert.Equal((int)GSEnum.QuestState.ACTIVE, StateOf(quests, "build-bakery"));
                Assert.Equal((int)GSEnum.QuestState.LOCKED, StateOf(quests, "bake-bread"));

                Data.Set(game.State, "tracking.buildings.bakery.constructed.count", 1L);
                // One bakery meets the target of 1, and build-bakery has no manualcomplete flag,
                // so this check moves it straight to TURNED_IN. That state satisfies the >= 4
                // clause and unlocks bake-bread.
                quests.RunChecks();

                Assert.Equal((int)GSEnum.QuestState.TURNED_IN, StateOf(quests, "build-bakery"));
                Assert.Equal((int)GSEnum.QuestState.AVAILABLE, StateOf(quests, "bake-bread"));
                // The new state is also written into the game's state document, not only held by
                // the manager.
                Assert.Equal((int)GSEnum.QuestState.AVAILABLE, Data.Get<int>(game.State, "quests.bake-bread.state"));
            }
        }

        [Fact]
        public void AManualQuest_WaitsUntilItIsCompleted_AndAnnouncesIt()
        {
            // build-bakery's saved state 5 already passes the >= 4 unlock clause, so bake-bread is
            // checked only on its bread count.
            Dictionary<string, object> state0 = Data.Obj(
                "account", Data.Obj("level", 2),
                "quests", Data.Obj("build-bakery", Data.Obj("state", 5), "bake-bread", Data.Obj("state", 2)));
            using (OfflineGame game = new OfflineGame(Config(), state0))
            {
                DefaultQuestManager quests = (DefaultQuestManager)GS.Api.QuestManager;
                List<string> changed = new List<string>();
                quests.OnQuestStateChanged += (sender, e) => changed.Add(((QuestEventArgs)e).Id);

                Data.Set(game.State, "inventory.bread.count", 2L);
                quests.RunChecks();
                // Two bread is below the target of 3, so a manual completion is refused; progress
                // is still recorded under req-1.
                Assert.False(quests.CompleteManualQuest("bake-bread"));
                Assert.Equal(2L, Data.Get<long>(quests.GetRawProgress("bake-bread"), "req-1.progress"));

                Data.Set(game.State, "inventory.bread.count", 3L);
                quests.RunChecks();
                // With manualcomplete set, reaching the target stops at COMPLETED instead of
                // turning in.
                Assert.Equal((int)GSEnum.QuestState.COMPLETED, StateOf(quests, "bake-bread"));

                Assert.True(quests.CompleteManualQuest("bake-bread"));
                Assert.Equal((int)GSEnum.QuestState.TURNED_IN, StateOf(quests, "bake-bread"));
                // Only two announcements are expected in the whole run; the partial-progress check
                // at two bread adds none.
                Assert.Equal(new[] { "bake-bread", "bake-bread" }, changed);
            }
        }
    }
}
