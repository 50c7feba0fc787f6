/*
 * Event data that carries the AdReward for a new offer, set once in the constructor.
 */
namespace Kitty.Ads
{
    using System;
    using Core.AdManager.Rewards;

    public class NewOfferRewardReceivedEventArgs : EventArgs
    {
        public NewOfferRewardReceivedEventArgs(AdReward reward)
        {
            Reward = reward;
        }

        public AdReward Reward { get; private set; }
    }
}
