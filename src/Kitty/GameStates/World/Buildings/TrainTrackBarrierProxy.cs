/*
 * Spawns and removes a track barrier. CreateBarrier starts an async asset load, and the callback
 * instantiates the barrier under this proxy and links it back. DestroyBarrier destroys the
 * instance and unloads the load. Init stores the track that is exposed through TrainTrack.
 */
using Core;
using Core.AssetManager;
using UnityEngine;

namespace Kitty.GameStates.World.Buildings
{
	public class TrainTrackBarrierProxy : MonoBehaviour
	{
		public const string BARRIER_ASSET_ID = "TrainTrackBarrier";

		private TrainTrackBarrier barrier;
		private AssetLoadProxy assetLoadProxy;
		private WorldTrainTrack trainTrack;

		public TrainTrackBarrierProxy()
			: base()
		{
		}

		public void Init(WorldTrainTrack trainTrack)
		{
			this.trainTrack = trainTrack;
		}

		public void Dispose()
		{
			DestroyBarrier();
		}

		public void CreateBarrier()
		{
			this.assetLoadProxy = AssetManager.Instance.LoadAssetAsync(
				BARRIER_ASSET_ID,
				OnBarrierLoaded
			);
		}

		public void DestroyBarrier()
		{
			if(this.barrier != null)
			{
				Destroy(barrier.gameObject);
				this.barrier = null;
			}

			if(this.assetLoadProxy != null)
			{
				// Unloading by load id releases the asset, even when the load is still pending.
				AssetManager.Instance.UnloadAssets(this.assetLoadProxy.LoadId);
				this.assetLoadProxy = null;
			}
		}

		private void OnBarrierLoaded(AssetLoadProxy assetLoadProxy)
		{
			// If DestroyBarrier or another CreateBarrier has run since this load began, the stored
			// proxy differs, so this stale callback spawns nothing.
			if(assetLoadProxy != this.assetLoadProxy)
			{
				return;
			}
			this.barrier = AssetManager.Instance.Instantiate<GameObject>(BARRIER_ASSET_ID).GetComponent<TrainTrackBarrier>();
			this.barrier.transform.SetParent(this.transform, false);
			this.barrier.ParentProxy = this;
		}

		public WorldTrainTrack TrainTrack
		{
			get
			{
				return this.trainTrack;
			}
		}
	}
}
