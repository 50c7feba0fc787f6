/*
 * Holds the settings for launching one doober. Destination and Depth wrap backing fields so that
 * an unset value falls back to a default.
 */
using System;
using System.Collections.Generic;
using Kitty.DataModel;
using Kitty.GameStates.WorldViewer.UI;
using UnityEngine;

namespace Kitty.GameStates.World.Doobers
{
	public struct DooberParams
	{
		private Transform destinationOverride;

		private bool usingDepthOverride;

		private int depth;

		public IContext Context { get; set; }

		public IDictionary<string, object> Data { get; set; }

		public string Icon { get; set; }

		public float IconScale { get; set; }

		public Vector3 StartPosUIWorldSpace { get; set; }

		public Transform Destination
		{
			get
			{
				// An explicit destination wins; otherwise the receiver's DooberDestination is
				// used, and the result is null when neither is set.
				return ((destinationOverride != null) || (Receiver == null)) ? destinationOverride : Receiver.DooberDestination;
			}
			set
			{
				destinationOverride = value;
			}
		}

		public IDooberReceiver Receiver { get; set; }

		public Action<Doober> OnComplete { get; set; }

		public int Depth
		{
			get
			{
				// -1 means no depth was set; any assignment, even -1, switches the override on,
				// and a default struct reports -1.
				return (!usingDepthOverride) ? (-1) : depth;
			}
			set
			{
				depth = value;
				usingDepthOverride = true;
			}
		}

		public DooberBonusType BonusType { get; set; }
	}
}
