/*
 * Tests LocalStateTimerProvider, which keeps timers as entries of a dictionary reached through a
 * getter and reads the time from a clock getter, so the tests move time by changing a field.
 * Completion is seen only when Update runs, and a new provider over the same dictionary picks up
 * stored timers by id. WorldTimerManager holds a provider statically and keeps its timers in the
 * player's state.
 */
using System.Collections.Generic;
using gs.data;
using Kitty.Managers;
using Kitty.Timing;
using Xunit;

namespace Kitty.Tests.DataModel
{
    [Collection("Engine")]
    public class TimerTests
    {
        /// <summary>
        /// The clock each test advances by hand; xUnit builds a new instance per test, so now and
        /// timers start fresh.
        /// </summary>
        private long now = 1000000L;
        private readonly Dictionary<string, object> timers = Data.Obj();

        private LocalStateTimerProvider Provider()
        {
            // Each call makes a new provider over the same dictionary and clock, which stands in
            // for a restart.
            return new LocalStateTimerProvider(() => timers, () => now);
        }

        [Fact]
        public void ATimer_CompletesOnceOnTheFirstUpdateAfterItsTime()
        {
            LocalStateTimerProvider provider = Provider();
            List<string> completed = new List<string>();
            ITimer timer = provider.Create(5000L, completed.Add);

            now += 4999L;
            provider.Update();
            Assert.Empty(completed);
            // After 4999 of 5000 nothing has completed and 1 remains.
            Assert.Equal(1L, timer.TimeRemaining);

            now += 10L;
            // The second Update fires no callback: completion is reported once.
            provider.Update();
            provider.Update();
            Assert.Equal(new[] { timer.Id }, completed);
            Assert.True(timer.IsComplete);
            // Remaining and elapsed keep counting past the end: 5009 elapsed gives -9 remaining.
            Assert.Equal(-9L, timer.TimeRemaining);
            Assert.Equal(5009L, timer.TimeElapsed);

            timer.Interval = 2000L;
            // Changing Interval and restarting reuses the timer and its callback, which fires
            // again after the new 2000.
            timer.Start(true);
            now += 2000L;
            provider.Update();
            Assert.Equal(2, completed.Count);
        }

        [Fact]
        public void ATimerKeptInTheState_ResumesAfterARestart_AndCompletesIfItsTimePassedMeanwhile()
        {
            string id = Provider().Create(60000L).Id;
            // The timer's entry sits under its id in the dictionary, with its interval stored.
            Assert.Equal(60000L, Data.Get<long>(timers, id + ".interval"));

            now += 90000L;
            LocalStateTimerProvider restarted = Provider();
            List<string> completed = new List<string>();
            ITimer timer = restarted.Start(id, false, completed.Add);
            // 90000 have passed on a 60000 timer, so the restarted provider sees -30000 remaining
            // and completes it on the next Update.
            Assert.Equal(-30000L, timer.TimeRemaining);
            restarted.Update();

            Assert.Equal(new[] { id }, completed);
            // Starting an id with no stored entry returns null.
            Assert.Null(restarted.Start("no-such-timer", false));
        }

        [Fact]
        public void APausedTimer_KeepsItsRemainingTime_AndDoesNotComplete()
        {
            LocalStateTimerProvider provider = Provider();
            List<string> completed = new List<string>();
            ITimer timer = provider.Create(10000L, completed.Add);

            now += 4000L;
            timer.Paused = true;
            now += 50000L;
            provider.Update();
            Assert.Empty(completed);
            // Paused time isn't counted: 4000 of 10000 had passed, so 6000 remain after 50000
            // more.
            Assert.Equal(6000L, timer.TimeRemaining);

            timer.Paused = false;
            now += 6000L;
            provider.Update();
            Assert.Equal(new[] { timer.Id }, completed);
        }

        [Fact]
        public void DestroyingATimer_RemovesItFromTheState_AndPruningRemovesOnlyUnusedOnes()
        {
            LocalStateTimerProvider provider = Provider();
            ITimer destroyed = provider.Create(1000L);
            ITimer used = provider.Create(1000L);
            List<ITimer> destroyedEvents = new List<ITimer>();
            destroyed.Destroyed += destroyedEvents.Add;

            Assert.True(provider.Destroy(destroyed.Id));
            // Destroy deletes the dictionary entry, raises Destroyed with the timer and makes Get
            // return null.
            Assert.False(timers.ContainsKey(destroyed.Id));
            Assert.Equal(new[] { destroyed }, destroyedEvents);
            Assert.Null(provider.Get(destroyed.Id));

            // These two are written by other provider instances, so provider holds no timer for
            // them.
            string unused = Provider().Create(1000L).Id;
            string preserved = Provider().Create(1000L).Id;
            // Prune removes stored entries the provider holds no timer for, unless they are in the
            // preserved set; here only unused goes.
            Assert.Equal(1, provider.Prune(-1, new HashSet<string> { preserved }));
            Assert.True(timers.ContainsKey(used.Id));
            Assert.True(timers.ContainsKey(preserved));
            Assert.False(timers.ContainsKey(unused));
        }

        [Fact]
        public void TheWorldTimerManager_KeepsTimersInThePlayersState_OnlyWhileAProviderIsSet()
        {
            using (OfflineGame game = new OfflineGame(null))
            {
                // With no provider set, CreateTimer returns null.
                WorldTimerManager.Provider = null;
                Assert.Null(WorldTimerManager.CreateTimer(1000L));

                WorldTimerManager.Provider = WorldTimerManager.LocalStateProvider;
                ITimer timer = WorldTimerManager.CreateTimer(1000L);
                // LocalStateProvider keeps each timer under STATE_PATH.<id> in the game state,
                // including its start.
                Assert.True(Data.Has(game.State, WorldTimerManager.STATE_PATH + "." + timer.Id + ".start"));
                Assert.Same(timer, WorldTimerManager.GetTimer(timer.Id));
                Assert.True(WorldTimerManager.DestroyTimer(timer.Id));
                Assert.Null(WorldTimerManager.GetTimer(timer.Id));
                // Provider is static, so it is cleared again before the game is disposed.
                WorldTimerManager.Provider = null;
            }
        }
    }
}
