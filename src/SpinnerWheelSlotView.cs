/*
 * Shows one spinner wheel slot. Setting Claimed or IconAssetId stores the value and reapplies the
 * view, switching the state controller between Collected and Available and loading the icon
 * texture only while the slot is unclaimed.
 */
using Kitty.UI;
using Kitty.UI.State;
using UnityEngine;

namespace Kitty.GameStates.World.Buildings.Spinner
{
    public class SpinnerWheelSlotView : MonoBehaviour
    {
        public const string STATE_COLLECTED = "Collected";
        public const string STATE_AVAILABLE = "Available";

        public bool Claimed
        {
            set
            {
                claimed = value;
                Refresh();
            }
        }

        public string IconAssetId
        {
            set
            {
                iconAssetId = value;
                Refresh();
            }
        }

        [SerializeField] private UIStateController uiStateController;
        [SerializeField] private UIAsyncTexture uiAsyncTexture;

        private bool claimed;
        private string iconAssetId;

        private void Refresh()
        {
            uiStateController.ChangeState(claimed ? STATE_COLLECTED : STATE_AVAILABLE);

            // A claimed slot leaves the texture untouched; the icon is set again once the slot is
            // available.
            if (claimed == false)
            {
                uiAsyncTexture.SetTextureAssetId(iconAssetId);
            }
        }
    }
}
