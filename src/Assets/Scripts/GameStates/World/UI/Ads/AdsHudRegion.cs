/*
 * Adds an ad-options indicator to a HUD region, forwarding the region's Init and Dispose to it and
 * reporting the region as always unlocked.
 */
using System;

using Kitty.Ads;

using UnityEngine;


namespace Kitty.GameStates.World.UI.Ads
{
    public class AdsHudRegion : BasicHudRegion, IDisposable
    {
        [SerializeField]
        [Tooltip("HUD element used to indicate available ad options.")]
        private AdOptionsHudElement adOptions = null;


        public override void Init()
        {
            base.Init();

            // Initialize the ad options system.
            adOptions.Init();
        }

        /// <summary>
        /// Disposes the element before the base cleanup, the reverse of the order used in Init.
        /// </summary>
        public override void Dispose()
        {
            // Disconnect the ad options system.
            adOptions.Dispose();

            base.Dispose();
        }

        public override void Show(bool immediate = false)
        {
            // Marks the region active before the base show runs.
            SetRegionActive(true);
            base.Show(immediate);
        }
        

        protected override bool Unlocked()
        {
            // Always true, so this region is never locked.
            return true;
        }
    }
}
