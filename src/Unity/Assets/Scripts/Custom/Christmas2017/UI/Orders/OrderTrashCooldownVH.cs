/*
 * Shows a trashed slot's remaining cooldown and the premium price to skip it. OrderSlotVH forwards
 * each countdown tick to UpdateView, which redraws both labels from that single time value.
 */
using gs;
using System;


using TMPro;

using Kitty.Managers;
using Kitty.Utils;

using UnityEngine;

namespace Kitty.Shindigs.Custom.Christmas2017.UI
{
    public class OrderTrashCooldownVH : MonoBehaviour
    {
        [SerializeField]
        private TextMeshPro cooldownTimeLabel;
        [SerializeField]
        private TextMeshPro rushButtonLabel;

        public OrderSlotVH ParentVH { get; private set; }

        public void Init(OrderSlotVH parentVH)
        {
            ParentVH = parentVH;
        }

        public void Dispose()
        {
            ParentVH = null;
        }

        public void UpdateView(TimeSpan timeRemaining)
        {
            // A zero or negative remaining time is shown as zero rather than as a negative
            // countdown.
            if (timeRemaining.Ticks > 0)
            {
                cooldownTimeLabel.text = LocalizationUtils.Get("(countdown_timer_dynamic_2fig)", timeRemaining);
            }
            else
            {
                cooldownTimeLabel.text = LocalizationUtils.Get("(countdown_timer_dynamic_2fig)", TimeSpan.Zero);
            }

            // The price is recomputed from the same remaining time on each tick, so it falls as
            // the cooldown runs down.
            long premiumCurrencyCost = EconomyManager.GetRushCost("clan-comp-task-cooldown",
                Convert.ToInt64(timeRemaining.TotalSeconds));

            UpdateCooldownCostLabel(premiumCurrencyCost);
        }

        private void UpdateCooldownCostLabel(long premiumCurrencyCost)
        {
            // A cost of zero or less shows the "free" text instead of a currency amount.
            if (premiumCurrencyCost > 0)
            {
                rushButtonLabel.text = RichTextUtils.GetItNowValueIcon("premium", premiumCurrencyCost);
            }
            else
            {
                rushButtonLabel.text = LocalizationUtils.Get("cost-free");
            }
        }
    }
}
