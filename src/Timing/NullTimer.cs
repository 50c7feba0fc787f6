/*
 * Timer that never runs: it keeps the id, interval and completion flag given at construction,
 * ignores subscriptions so its events are never raised, and makes every control method a no-op.
 * TimeRemaining always equals the interval and TimeElapsed is always zero; IsDestroyed is never
 * assigned and stays false.
 */
using System;

namespace Kitty.Timing
{
    public class NullTimer : ITimer
    {
        public NullTimer(string id, long interval, bool isComplete)
        {
            this.Id = id;
            this.interval = interval;
            this.IsComplete = isComplete;
        }

        public event Action<string> Complete
        {
            add { }
            remove { }
        }

        public event Action<ITimer> Destroyed
        {
            add { }
            remove { }
        }

        public string Id { get; private set; }

        private long interval;
        public long Interval
        {
            get
            {
                return interval;
            }
            // Writes are discarded, so Interval keeps its constructor value.
            set { }
        }
        public long TimeRemaining { get { return Interval; } }
        public long TimeElapsed { get { return 0; } }

        /// <summary>
        /// Paused is stored but affects nothing.
        /// </summary>
        public bool Paused { get; set; }
        public bool IsComplete { get; private set; }
        public bool IsDestroyed { get; }

        public void Dispose()
        {
        }

        public void Update()
        {
        }

        public void Start(bool restart)
        {
        }

        public void DispatchDestroyed()
        {
        }
    }
}
