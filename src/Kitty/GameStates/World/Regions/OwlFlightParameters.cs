using System;
using UnityEngine;

namespace Kitty.GameStates.World.Regions
{
	/// <summary>
	/// How the owl carries the region sign: how long the flight takes, how high it arcs, and the owl's animator actions.
	/// </summary>
	[Serializable]
	public class OwlFlightParameters
	{
		[Tooltip("Seconds the flight from one region to the next takes")]
		[SerializeField]
		private float duration = 2f;

		[Tooltip("Height of the flight's arc above the straight line")]
		[SerializeField]
		private float arcHeight = 3f;

		[Tooltip("Character action played while flying")]
		[SerializeField]
		private string flyAction = "Fly";

		[Tooltip("Character action played on landing")]
		[SerializeField]
		private string landAction = "Land";

		public float Duration
		{
			get { return duration; }
		}

		public float ArcHeight
		{
			get { return arcHeight; }
		}

		public string FlyAction
		{
			get { return flyAction; }
		}

		public string LandAction
		{
			get { return landAction; }
		}
	}
}
