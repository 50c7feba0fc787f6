/*
 * Component on a spawned barrier instance that holds a settable link back to the proxy that
 * created it.
 */
using Kitty.Services;
using UnityEngine;

namespace Kitty.GameStates.World.Buildings
{
	public class TrainTrackBarrier : MonoBehaviour
	{
		private TrainTrackBarrierProxy parentProxy;

		public TrainTrackBarrier()
			: base()
		{
		}

		public TrainTrackBarrierProxy ParentProxy
		{
			get
			{
				return this.parentProxy;
			}
			set
			{
				this.parentProxy = value;
			}
		}
	}
}
