/*
 * A HUD region that holds a sale badge and a starter pack badge. It always counts as unlocked,
 * starts inactive after Init and hides both badges whenever it is set inactive.
 */
using Kitty.GameStates.World.UI.Sales;
using UnityEngine;

namespace Kitty.GameStates.World
{
    public class SalesHudRegion : HudRegion
    {
        [SerializeField] private CRMSaleBadge saleButton;
        
        [SerializeField] private CRMStarterPackBadge starterPackButton;
        

        public CRMSaleBadge SaleBadge
        {
            get { return saleButton; }
        }


        public CRMStarterPackBadge StarterPackBadge
        {
            get { return starterPackButton; }
        }

        public override void Show(bool immediate = false)
        {
            // Calls that arrive while the region is already active do nothing. The base Show is
            // always asked for a non-immediate show, whatever the argument says.
            if (!IsActive)
            {
                SetRegionActive(true);
                base.Show(false);
            }
        }

        public override void Dispose()
        {
            // Disposing each badge detaches its CRM event and clears its listeners.
            saleButton.Dispose();
            starterPackButton.Dispose();
        }

        public override void Init()
        {
            base.Init();

            SetRegionActive(false);
        }

        protected override void SetRegionActive(bool active)
        {
            if(!active)
            {
                saleButton.hide();
                starterPackButton.hide();
            }
        }

        protected override bool Unlocked()
        {
            return true;
        }
    }
}
