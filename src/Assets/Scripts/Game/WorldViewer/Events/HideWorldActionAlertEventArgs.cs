/*
 * Carries the id of the world action alert to hide; the constructor never sets Anchor, so it stays
 * null.
 */
using System;
using UnityEngine;

namespace Kitty.GameStates.WorldViewer.Events
{
    public class HideWorldActionAlertEventArgs : EventArgs
    {
        public HideWorldActionAlertEventArgs(string alertId)
        {
            AlertId = alertId;
        }

        public string AlertId { get; private set; }
        public GameObject Anchor { get; private set; }
    }
}
