/*
 * Per-frame update data: the current time and the elapsed frame time.
 */
using System;
using UnityEngine;

namespace Kitty.Timing
{
	public class UpdateEventArgs : EventArgs
	{
		public UpdateEventArgs()
		{}
		public DateTime Now { get; set; }
		public float DeltaTime { get; set; }
	}
}
