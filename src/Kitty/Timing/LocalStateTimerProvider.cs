/*
 * Creates, finds, starts, deletes and prunes timers whose data lives in the map that timersState
 * returns, read again on every call. Each loaded id gets one StateTimer wrapper in live. Get
 * compares that wrapper's map with the one now in the state and replaces the wrapper when the
 * state was swapped. Live timers raise Complete only when this provider's Update is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using gs.data;
using gs.log;

namespace Kitty.Timing
{
    /// <summary>
    /// Timers kept in the player's state, in the map that timersState gives (one StateTimer map per id), so
    /// that they survive a restart: a timer restored after its time passed completes on the next Update.
    /// </summary>
    public class LocalStateTimerProvider : ITimerProvider
    {
        private static readonly Logger logger = gs.LoggerFactory.GetLogger<LocalStateTimerProvider>();

        private readonly Func<IDictionary<string, object>> timersState;
        private readonly Func<long> clock;
        /// <summary>
        /// Wrappers for timers created or loaded since construction, keyed by id; ids not in here
        /// are the ones Prune may remove.
        /// </summary>
        private readonly Dictionary<string, StateTimer> live = new Dictionary<string, StateTimer>();

        /// <param name="timersState">The map of timers in the state (created when missing), or null when there is no state.</param>
        /// <param name="clock">The current time in ms since the epoch.</param>
        public LocalStateTimerProvider(Func<IDictionary<string, object>> timersState, Func<long> clock)
        {
            this.timersState = timersState;
            this.clock = clock;
        }

        public ITimer Create(long interval, Action<string> onComplete = null)
        {
            // Read on every call because the state map may be replaced; null means there is no
            // state to store into.
            IDictionary<string, object> timers = timersState();
            if (timers == null)
            {
                logger.Error("Cannot create a timer: no state");
                return null;
            }
            // A new 32-hex-digit id without dashes (format "N").
            string id = Guid.NewGuid().ToString("N");
            Dictionary<string, object> timerState = Data.Obj(StateTimer.INTERVAL_KEY, interval);
            // The new map is put into the state before the wrapper is made, so the wrapper and the
            // state share one map.
            timers[id] = timerState;
            StateTimer timer = new StateTimer(id, timerState, clock);
            live[id] = timer;
            if (onComplete != null)
            {
                timer.Complete += onComplete;
            }
            // Restart sets the start to the clock now; a 60000 ms timer created at clock 1000
            // completes on the first Update at or after 61000.
            timer.Start(true);
            return timer;
        }

        public ITimer Get(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            StateTimer timer;
            IDictionary<string, object> timers = timersState();
            IDictionary<string, object> timerState = timers == null ? null : Data.Opt<IDictionary<string, object>>(timers, id, null);
            if (live.TryGetValue(id, out timer))
            {
                // The same map object means the state was not reloaded, so the existing wrapper
                // and its subscribers stay valid.
                if (timerState == timer.State)
                {
                    return timer;
                }
                // The state was replaced (a reload): the old timer is gone.
                live.Remove(id);
                timer.DispatchDestroyed();
            }
            if (timerState == null)
            {
                return null;
            }
            // A wrapper made here is not running. IsComplete still reports a timer whose time has
            // passed, but Complete is raised only after Start.
            timer = new StateTimer(id, timerState, clock);
            live[id] = timer;
            return timer;
        }

        public ITimer Start(string id, bool restart, Action<string> onComplete = null)
        {
            ITimer timer = Get(id);
            if (timer == null)
            {
                logger.Error("Cannot start timer {0}: there is no such timer", id);
                return null;
            }
            if (onComplete != null)
            {
                // Removing the callback first keeps it from being attached twice when Start is
                // called again with it.
                timer.Complete -= onComplete;
                timer.Complete += onComplete;
            }
            timer.Start(restart);
            return timer;
        }

        public bool Destroy(string id)
        {
            ITimer timer = Get(id);
            if (timer == null)
            {
                return false;
            }
            // The live entry and the state map are both removed before DispatchDestroyed, so a
            // Destroyed handler that calls Get gets null.
            live.Remove(id);
            IDictionary<string, object> timers = timersState();
            if (timers != null)
            {
                timers.Remove(id);
            }
            timer.DispatchDestroyed();
            // Dispose runs after the event and clears the handlers, so subscribers hear of the
            // destruction before they are dropped.
            timer.Dispose();
            return true;
        }

        public int Prune(int maxRemovalCount, ICollection<string> keysToPreserve)
        {
            IDictionary<string, object> timers = timersState();
            if (timers == null)
            {
                return 0;
            }
            // Unused means present in the state, never loaded through this provider, and not
            // preserved. With state ids a, b and c, b live and c preserved, only a is unused.
            List<string> unused = timers.Keys
                .Where(id => !live.ContainsKey(id) && (keysToPreserve == null || !keysToPreserve.Contains(id)))
                .ToList();
            // A negative max removes all unused timers; otherwise only the first maxRemovalCount
            // in key order go, so 5 unused with max 2 removes 2.
            if (maxRemovalCount >= 0 && unused.Count > maxRemovalCount)
            {
                unused.RemoveRange(maxRemovalCount, unused.Count - maxRemovalCount);
            }
            foreach (string id in unused)
            {
                timers.Remove(id);
            }
            if (unused.Count > 0)
            {
                logger.Info("Pruned {0} unused timers", unused.Count);
            }
            return unused.Count;
        }

        public void Update()
        {
            // Copied to a list because a Complete handler may create or destroy timers, which
            // changes live.
            foreach (StateTimer timer in live.Values.ToList())
            {
                timer.Update();
            }
        }
    }
}
