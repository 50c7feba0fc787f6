/*
 * A badge for a CRM sale event that shows an optional countdown to the event's expiry and
 * dismisses the event when the countdown ends. The countdown is keyed by this badge: UpdateView
 * creates it and hide destroys it.
 */
using gs.crm;
using gs.popup;
using gs.system;
using Kitty.Managers;
using Kitty.UI;
using Kitty.Utils;
using Core;
using UnityEngine.EventSystems;
using UnityEngine.Events;

using System;
using System.Security.Cryptography;
using TMPro;
using UnityEngine;

namespace Kitty.GameStates.World.UI.Sales
{
    public class CRMSaleBadge : CustomCRMPopup
    {
        [SerializeField] protected GameObject newBadge;
        [SerializeField] protected TextMeshPro headerLabel;
        [SerializeField] protected TextMeshPro timerLabel;


        public override void show()
        {
            base.show();
        }

        public override void hide()
        {
            base.hide();
            CountdownController.DestroyCountdown(this);
        }

        public override void UpdateView()
        {
            if (HasCountdown)
            {
                timerLabel.gameObject.SetActive(true);
                // expireAt is read as a millisecond timestamp. On each tick, OnTimerUpdate writes
                // the remaining time into the label.
                CountdownController.CreateCountdown(this, DateUtils.FromTimestampMS(crmEvent.expireAt),
                    OnTimerUpdate, OnTimerComplete);
            }
            else
            {
                timerLabel.gameObject.SetActive(false);
            }
        }

        protected void OnTimerUpdate(object key, TimeSpan timeRemaining)
        {
            timerLabel.text = RichTextUtils.TimerString(timeRemaining);
        }

        protected void OnTimerComplete(object key)
        {
            // The dismissal goes through only while an event is still attached.
            OnDismiss();
        }
    }
}
