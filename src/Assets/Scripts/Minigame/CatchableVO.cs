using UnityEngine;
using Kitty.DataModel;

namespace Kitty.ScrollGame
{
    /*
     * ValueObject for a catchable
     * Contains data on what itemId was caught (if anything) and
     * if it was caught or not
     */
    public class CatchableVO
    {
        public CatchableVO() { }
        /// <summary>
        /// Amount defaults to zero and both flags to false. This is the shape RevealCatchable
        /// returns for a reward that is shown but not yet caught.
        /// </summary>
        public CatchableVO(string itemId, int itemAmount = 0, bool greatCatch = false, bool caught = false)
        {
            ItemId = itemId;
            ItemAmount = itemAmount;
            GreatCatch = greatCatch;
            Caught = caught;
        }

        public string ItemId { get; set; }
        public int ItemAmount { get; set; }
        public bool GreatCatch { get; set; }
        public bool Caught { get; set; }

        // the delta context for the caught item if one was given
        public IDeltaContext DeltaContext { get; set;}

        /// <summary>
        /// Returns the four value fields to the state the parameterless constructor leaves them in.
        /// DeltaContext is not touched here.
        /// </summary>
        public void Dispose()
        {
            ItemId = null;
            ItemAmount = 0;
            GreatCatch = false;
            Caught = false;
        }
    }
}
