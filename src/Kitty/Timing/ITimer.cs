using System;

namespace Kitty.Timing
{
    /// <summary>
    /// A countdown of Interval milliseconds from its start. TimeRemaining goes below zero once the time has
    /// passed; Complete is raised (with the timer's id) once the time has passed while the timer runs.
    /// </summary>
    public interface ITimer : IDisposable
    {
        event Action<string> Complete;

        event Action<ITimer> Destroyed;

        string Id { get; }

        /// <summary>The length of the countdown in milliseconds.</summary>
        long Interval { get; set; }

        /// <summary>Milliseconds left; negative when the time has passed.</summary>
        long TimeRemaining { get; }

        /// <summary>Milliseconds since the start.</summary>
        long TimeElapsed { get; }

        /// <summary>A paused timer keeps its remaining time and does not complete.</summary>
        bool Paused { get; set; }

        bool IsComplete { get; }

        bool IsDestroyed { get; }

        /// <summary>Raises Complete if the time has passed (once per start).</summary>
        void Update();

        /// <summary>Runs the timer: from now when restart, else from its stored start.</summary>
        void Start(bool restart);

        void DispatchDestroyed();
    }
}
