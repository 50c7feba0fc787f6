using System;
using System.Collections.Generic;
using gs.data;

namespace Kitty.Timing
{
    /// <summary>
    /// A timer kept in a map of the player's state: {"start": ms since the epoch, "interval": ms, "paused":
    /// remaining ms while paused}. The clock gives the current time in ms since the epoch.
    /// </summary>
    public class StateTimer : ITimer
    {
        public const string START_KEY = "start";
        public const string INTERVAL_KEY = "interval";
        public const string PAUSED_KEY = "paused";

        private readonly IDictionary<string, object> state;
        private readonly Func<long> clock;
        private bool running;
        private bool completed;

        public StateTimer(string id, IDictionary<string, object> state, Func<long> clock)
        {
            Id = id;
            this.state = state;
            this.clock = clock;
        }

        public event Action<string> Complete;

        public event Action<ITimer> Destroyed;

        public string Id { get; private set; }

        public IDictionary<string, object> State
        {
            get { return state; }
        }

        public long Interval
        {
            get { return Data.Opt<long>(state, INTERVAL_KEY, 0L); }
            set { Data.Set(state, INTERVAL_KEY, value); }
        }

        public long TimeRemaining
        {
            get
            {
                if (Paused)
                {
                    return Data.Opt<long>(state, PAUSED_KEY, 0L);
                }
                return StartTime + Interval - clock();
            }
        }

        public long TimeElapsed
        {
            get { return Interval - TimeRemaining; }
        }

        public bool Paused
        {
            get { return Data.Has(state, PAUSED_KEY); }
            set
            {
                if (value == Paused)
                {
                    return;
                }
                if (value)
                {
                    Data.Set(state, PAUSED_KEY, TimeRemaining);
                }
                else
                {
                    long remaining = TimeRemaining;
                    Data.Del(state, PAUSED_KEY);
                    Data.Set(state, START_KEY, clock() + remaining - Interval);
                }
            }
        }

        /// <summary>True once the timer completed, and for a timer restored from the state whose time has passed (so that
        /// a timer that ran out while the game was closed is seen complete when it is loaded again).</summary>
        public bool IsComplete
        {
            get { return completed || (!running && !IsDestroyed && !Paused && Data.Has(state, START_KEY) && TimeRemaining <= 0); }
            private set { completed = value; }
        }

        public bool IsDestroyed { get; private set; }

        /// <summary>When the countdown started, in ms since the epoch.</summary>
        public long StartTime
        {
            get { return Data.Opt<long>(state, START_KEY, clock()); }
        }

        /// <summary>Runs the timer: from now when restart (or when it has no start yet), else from its start.</summary>
        public void Start(bool restart)
        {
            if (IsDestroyed)
            {
                return;
            }
            if (restart || !Data.Has(state, START_KEY))
            {
                Data.Del(state, PAUSED_KEY);
                Data.Set(state, START_KEY, clock());
            }
            else
            {
                Paused = false;
            }
            IsComplete = false;
            running = true;
        }

        public void Update()
        {
            if (!running || completed || IsDestroyed || Paused || TimeRemaining > 0)
            {
                return;
            }
            IsComplete = true;
            Action<string> handler = Complete;
            if (handler != null)
            {
                handler(Id);
            }
        }

        public void DispatchDestroyed()
        {
            if (IsDestroyed)
            {
                return;
            }
            IsDestroyed = true;
            running = false;
            Action<ITimer> handler = Destroyed;
            if (handler != null)
            {
                handler(this);
            }
        }

        public void Dispose()
        {
            running = false;
            Complete = null;
            Destroyed = null;
        }
    }
}
