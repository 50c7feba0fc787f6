using System.Collections.Generic;

namespace Kitty.Tracking
{
    /// <summary>Counts of the player's actions by action id (what ActionTracker keeps in the state).</summary>
    public interface IActionTracker
    {
        /// <summary>Adds count to the action's count (or sets it when countIsIncrement is false).</summary>
        void Track(string actionId, long count, bool countIsIncrement = true);

        /// <summary>Tracks the action once; false when it was tracked already.</summary>
        bool TrackIfNotTracked(string actionId, bool runQuestChecks = true);

        long GetTrackCount(string actionId);

        bool HasTracking(string actionId);

        IEnumerable<string> GetTrackingKeysThatContainString(string contents);

        /// <summary>An action id made of parts ("buildings.farm.constructed").</summary>
        string ConstructPath(params string[] pathList);
    }
}
