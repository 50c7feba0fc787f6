using System.Collections.Generic;

namespace Core.AssetManager
{
	/// <summary>
	/// Loads assets from downloadable asset bundles. This project has no asset bundles: this base loader answers every
	/// request with a failure that names what was asked for, so that the AssetManager's bundle paths fail cleanly.
	/// A loader that can reach bundles overrides the loading methods.
	/// </summary>
	public class BaseRemoteAssetLoader
	{
		public virtual SyncBundledAssetLoadResult LoadAssetFromAssetBundleSync(AssetVO assetVO)
		{
			return new SyncBundledAssetLoadResult(null, NoBundles("asset '" + assetVO.Id + "' of bundle '" + assetVO.BundleId + "'"));
		}

		public virtual RemoteAssetRequest LoadAssetFromAssetBundleAsync(AssetVO assetVO)
		{
			RemoteAssetRequest request = new RemoteAssetRequest(assetVO);
			request.Fail(NoBundles("asset '" + assetVO.Id + "' of bundle '" + assetVO.BundleId + "'"));
			return request;
		}

		public virtual RemoteBundleRequest PreloadAssetBundlesAsync(List<string> bundleIds)
		{
			RemoteBundleRequest request = new RemoteBundleRequest();
			request.Fail(NoBundles("bundles " + string.Join(", ", bundleIds ?? new List<string>())));
			return request;
		}

		public virtual RemoteAssetManifestRequest LoadAssetManifest(string filename)
		{
			RemoteAssetManifestRequest request = new RemoteAssetManifestRequest();
			request.Fail(NoBundles("manifest '" + filename + "'"));
			return request;
		}

		public virtual bool IsBundleCached(string bundleId)
		{
			return false;
		}

		public virtual void FreeAssetRequest(RemoteAssetRequest request)
		{
			if (request != null)
			{
				request.Dispose();
			}
		}

		public virtual void FreeBundleRequest(RemoteBundleRequest request)
		{
			if (request != null)
			{
				request.Dispose();
			}
		}

		/// <summary>
		/// Stops the loads in progress (this loader has none).
		/// </summary>
		public virtual void Stop()
		{
		}

		public virtual void Dispose()
		{
		}

		private static string NoBundles(string what)
		{
			return "No asset bundles are available: cannot load " + what + ".";
		}
	}
}
