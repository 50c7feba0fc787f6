/*
 * Shows progress toward an action-count order as a localized "n of m" label, a progress bar and a
 * complete or in-progress state. Init stores the owning slot view and Dispose clears it.
 * UpdateView is called by OrderSlotVH for train, balloon and fishing orders and reads the counts
 * fresh from the action tracker on each call.
 */
using gs;
using System;

using TMPro;

using Kitty.DataModel;
using Kitty.UI.State;
using Kitty.Tracking;
using Kitty.Utils;

using UnityEngine;

namespace Kitty.Shindigs.Custom.Christmas2017.UI
{
    public class ActionCountOrderVH : MonoBehaviour, IDisposable
    {
        private const string STATE_IN_PROGRESS = "InProgress";
        private const string STATE_COMPLETE = "Complete";


        [SerializeField]
        private UIProgressBar progressBar;
        [SerializeField]
        private TextMeshPro progressLabel;
        [SerializeField]
        private UIStateController stateController;

        public OrderSlotVH ParentVH { get; private set; }

        public void Init(OrderSlotVH parentVH)
        {
            ParentVH = parentVH;
        }

        public void Dispose()
        {
            ParentVH = null;
        }

        public void UpdateView(Kitty.Orders.Types.ActionCountOrder order)
        {
            // The count is relative to the tracker's current state. Both values are floats, and
            // the "0" format rounds them for display; for example, 2.6 shows as "3".
            float currentAmount = Convert.ToSingle(order.GetRelativeActionCount(ActionTracker.AdaptActionTracker()));
            float targetAmount = Convert.ToSingle(order.Count);

            progressLabel.text = LocalizationUtils.Get(
                "n-of-m",
                new System.Collections.Generic.Dictionary<string, string>
                {
                    { "{NUMERATOR}", currentAmount.ToString("0") },
                    { "{DENOMINATOR}", targetAmount.ToString("0") },
                }
            );

            // Approximately is used because the target is a float. For other targets the ratio is
            // capped at 1, so 7 of 5 gives 1.4, which is clamped to a full bar.
            if (Mathf.Approximately(0f, targetAmount))
            {
                // guard against dividing by zero
                progressBar.value = 0f;
            }
            else
            {
                progressBar.value = Math.Min(currentAmount / targetAmount, 1f);
            }

            // The state comes from the order's own completion check rather than from the bar
            // ratio, so the two are decided separately.
            if (order.GetIsComplete(ActionTracker.AdaptActionTracker()))
            {
                stateController.ChangeState(STATE_COMPLETE);
            }
            else
            {
                stateController.ChangeState(STATE_IN_PROGRESS);
            }
        }
    }
}
