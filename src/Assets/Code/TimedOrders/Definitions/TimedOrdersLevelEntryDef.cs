/*
 * Holds one level's timed-order rewards as Unity-serialized public fields, which
 * TimedOrdersOrderSetEntry copies and reads.
 */
using UnityEngine;
using System;

namespace Kitty.DataModel
{
    [Serializable]
    public class TimedOrdersLevelEntryDef
    {
        [SerializeField]
        public int Level;

        [SerializeField]
        public int MinCoinReward;

        [SerializeField]
        public int MaxCoinReward;

        [SerializeField]
        public int MinXPReward;

        [SerializeField]
        public int MaxXPReward;

        [SerializeField]
        public string RewardId;

        [SerializeField]
        public int RewardCount;

        [SerializeField]
        public string HelpRewardId;

        [SerializeField]
        public int HelpRewardCount;

        /// <summary>
        /// Each index array pairs by position with the array below it, so ItemWeightIndices[i] gets
        /// ItemWeights[i]; the three index arrays point into the item id list.
        /// </summary>
        [SerializeField]
        public short[] ItemWeightIndices;

        [SerializeField]
        public short[] ItemWeights;

        [SerializeField]
        public short[] MinItemIndices;

        [SerializeField]
        public short[] MinItems;

        [SerializeField]
        public short[] MaxItemIndices;

        [SerializeField]
        public short[] MaxItems;
    }
}
