using UnityEngine;

namespace Core.AssetManager
{
	/// <summary>
	/// A request to the remote asset loader that a coroutine can yield on until it is done, then read whether it failed.
	/// </summary>
	public abstract class RemoteRequest : CustomYieldInstruction
	{
		public bool isDone { get; private set; }

		public bool isError
		{
			get { return error != null; }
		}

		/// <summary>
		/// What went wrong, or null.
		/// </summary>
		public string error { get; private set; }

		public override bool keepWaiting
		{
			get { return !isDone; }
		}

		public void Succeed()
		{
			isDone = true;
		}

		public void Fail(string message)
		{
			error = message ?? "unknown error";
			isDone = true;
		}

		public virtual void Dispose()
		{
		}
	}

	/// <summary>
	/// A request for one asset from an asset bundle.
	/// </summary>
	public class RemoteAssetRequest : RemoteRequest
	{
		public RemoteAssetRequest(AssetVO assetVO)
		{
			AssetVO = assetVO;
		}

		public AssetVO AssetVO { get; private set; }

		/// <summary>
		/// The loaded asset, or null.
		/// </summary>
		public Object Asset { get; set; }

		public override void Dispose()
		{
			Asset = null;
		}
	}

	/// <summary>
	/// A request to download asset bundles onto the device.
	/// </summary>
	public class RemoteBundleRequest : RemoteRequest
	{
	}

	/// <summary>
	/// A request for the remote asset manifest.
	/// </summary>
	public class RemoteAssetManifestRequest : RemoteRequest
	{
		/// <summary>
		/// The manifest's text (see RemoteManifestVO).
		/// </summary>
		public string Data { get; set; }

		public override void Dispose()
		{
			Data = null;
		}
	}

	/// <summary>
	/// The result of loading a bundled asset synchronously.
	/// </summary>
	public class SyncBundledAssetLoadResult
	{
		public SyncBundledAssetLoadResult(RemoteAssetRequest requestHandle, string error)
		{
			RequestHandle = requestHandle;
			Error = error;
		}

		public RemoteAssetRequest RequestHandle { get; private set; }

		public string Error { get; private set; }

		public bool Success
		{
			get { return Error == null; }
		}
	}
}
