/*
 * Loads an asset by id, instantiates it as a ScriptableObject and exposes it as an
 * IShindigController. Load failure, a non-ScriptableObject asset and a wrong type each end the
 * task with Error and a ShindigsErrorCodes code. Once the load succeeds, LoadHandle lets the
 * caller release the loaded assets by disposing it.
 */
using System;
using Core.AsyncTasks;
using Core.AssetManager;
using UnityEngine;

namespace Kitty.Shindigs
{
	public class ManagedControllerLoadTask : AsyncTask, ILoadShindigControllerTask
	{
		private class DisposableHandle : IDisposable
		{
			private int loadId;

			public DisposableHandle(int loadId)
			{
				this.loadId = loadId;
			}

			public void Dispose()
			{
				// A negative id marks the handle as already released, so calling Dispose a second
				// time does nothing.
				if (loadId >= 0)
				{
					AssetManager.Instance.UnloadAssets(loadId);
					loadId = -1;
				}
			}
		}

		private readonly string assetId;

		public IShindigController Controller { get; private set; }
		public IDisposable LoadHandle { get; private set; }

		public ManagedControllerLoadTask(string assetId) : base(null)
		{
			this.assetId = assetId;
		}

		public override void StartTask()
		{
			AssetManager.Instance.LoadAssetAsync(assetId, OnLoadSuccess, OnLoadFailure);
		}

		private void OnLoadSuccess(AssetLoadProxy proxy)
		{
			// The handle is made before the checks, so the load can still be released even when
			// the task then errors on a malformed asset.
			LoadHandle = new DisposableHandle(proxy.LoadId);

			ScriptableObject obj;
			if (!AssetManager.Instance.TryInstantiate(assetId, out obj))
			{
				AsyncTaskError = new AsyncTaskError(
					string.Format("Asset with ID '{0}' is not a ScriptableObject", assetId),
					ShindigsErrorCodes.MALFORMED_CONTROLLER_ASSET);
				Error();
				return;
			}

			// An object of the wrong type gives null through the as cast and goes to the
			// MALFORMED_CONTROLLER_ASSET branch.
			Controller = obj as IShindigController;
			if (Controller == null)
			{
				AsyncTaskError = new AsyncTaskError(
					string.Format("Asset with ID '{0}' is not an instance of IShindigController", assetId),
					ShindigsErrorCodes.MALFORMED_CONTROLLER_ASSET);
				Error();
				return;
			}

			Complete();
		}

		private void OnLoadFailure(AssetLoadError error)
		{
			AsyncTaskError = new AsyncTaskError(
				string.Format("Asset with ID '{0}' failed to load: code {1}; message: {2}", assetId,
					error.Code, error.Message),
				ShindigsErrorCodes.CONTROLLER_LOAD_FAILURE);
			Error();
		}
	}
}
