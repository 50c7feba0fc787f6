/*
 * Track a train attaches to. Init stores the train id and links the optional barrier proxy.
 * Setting Locked to true starts a barrier load, and setting it to false destroys the barrier.
 * Dispose releases the barrier.
 */
using Kitty.Services;
using UnityEngine;

namespace Kitty.GameStates.World.Buildings
{
	public class WorldTrainTrack : MonoBehaviour
	{
		[SerializeField]
		private Transform trainAttachPoint;
		[SerializeField]
		private TrainTrackBarrierProxy barrierProxy;

		private bool locked;
		private string trainId;

		public WorldTrainTrack()
			: base()
		{
		}

		public void Init(string trainId)
		{
			this.trainId = trainId;
			if(this.barrierProxy != null)
			{
				this.barrierProxy.Init(this);
			}
		}

		public void Dispose()
		{
			if(this.barrierProxy != null)
			{
				this.barrierProxy.Dispose();
			}
		}

		public Transform TrainAttachPoint
		{
			get
			{
				return this.trainAttachPoint;
			}
			set
			{
				this.trainAttachPoint = value;
			}
		}

		public bool Locked
		{
			get
			{
				return this.locked;
			}
			set
			{
				// The flag is stored first. The barrier call runs on every set, even when the
				// value is unchanged, so setting true twice calls CreateBarrier twice.
				this.locked = value;

				if(this.barrierProxy != null)
				{
					if(locked)
					{
						this.barrierProxy.CreateBarrier();
					}
					else
					{
						this.barrierProxy.DestroyBarrier();
					}
				}
			}
		}

		public string TrainId
		{
			get
			{
				return this.trainId;
			}
		}
	}
}
