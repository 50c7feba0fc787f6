using System;
using System.Collections.Generic;

namespace Kitty.Timing
{
    /// <summary>Makes and keeps timers by id (WorldTimerManager.Provider).</summary>
    public interface ITimerProvider
    {
        /// <summary>A new timer of interval milliseconds, started now; onComplete is added to its Complete.</summary>
        ITimer Create(long interval, Action<string> onComplete = null);

        /// <summary>The timer with that id, or null.</summary>
        ITimer Get(string id);

        /// <summary>Starts the timer with that id (see ITimer.Start), adding onComplete; null when there is none.</summary>
        ITimer Start(string id, bool restart, Action<string> onComplete = null);

        /// <summary>Deletes the timer with that id; returns false when there was none.</summary>
        bool Destroy(string id);

        /// <summary>
        /// Deletes stored timers that nothing has asked for since the provider started and whose id is not in
        /// keysToPreserve, at most maxRemovalCount of them (all when negative). Returns the number deleted.
        /// </summary>
        int Prune(int maxRemovalCount, ICollection<string> keysToPreserve);

        /// <summary>Completes the timers whose time has passed.</summary>
        void Update();
    }
}
