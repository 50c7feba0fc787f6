/*
 * Event data for showing a world action alert: its id, the GameObject it is anchored to, an offset
 * from that anchor, and a LocalOnly flag, all fixed at construction.
 */
using System;
using UnityEngine;

namespace Kitty.GameStates.WorldViewer.Events
{
    public class ShowWorldActionAlertEventArgs : EventArgs
    {
        public ShowWorldActionAlertEventArgs(string alertId, GameObject anchor, Vector3 offset, bool localOnly)
        {
            AlertId = alertId;
            Anchor = anchor;
            Offset = offset;
            LocalOnly = localOnly;
        }

        public string AlertId { get; private set; }
        public GameObject Anchor { get; private set; }
        public Vector3 Offset { get; private set; }
        public bool LocalOnly { get; private set; }
    }
}
