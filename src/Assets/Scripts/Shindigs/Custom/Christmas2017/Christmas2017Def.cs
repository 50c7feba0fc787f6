/*
 * Holds the fixed configuration for the Christmas 2017 event. It keeps the prize track definition
 * and the inventory item id that counts as minigame energy. Both are set once in the constructor
 * from values the caller supplies.
 */
using System.Collections.Generic;

using Kitty.Shindigs.Common.PrizeTrack;

namespace Kitty.Shindigs.Custom.Christmas2017
{
    public class Christmas2017Def
    {
        public const string PRIZE_TRACK_PATH = "prizetrack";

        #region Members
        public PrizeTrackDef PrizeTrack { get; private set; }
        public string MinigameEnergyItemId { get; private set; }
        #endregion Members

        #region Constructor
        public Christmas2017Def(IDictionary<string, object> data, PrizeTrackDef prizeTrackDef, string minigameEnergyItemId)
        {
            PrizeTrack = prizeTrackDef;
            MinigameEnergyItemId = minigameEnergyItemId;
        }
        #endregion Constructor
    }
}
