using System;
using System.Collections.Generic;
using System.Linq;
using Core.AssetManager;

namespace Kitty.Utils
{
    /// <summary>
    /// Downloads ahead of need the asset bundles that the remote asset manifest lists, so that later loads find
    /// them on the device.
    /// </summary>
    public static class AssetBundleUtils
    {
        /// <summary>
        /// Preloads the remote manifest's bundles that are not yet cached (every bundle when includeCached is true).
        /// Calls onSuccess at once when there is nothing to preload, and onFailure with the error when the
        /// download fails (or there is no remote asset loader).
        /// </summary>
        public static void PreloadRequiredAssetBundles(Action onSuccess, Action<string> onFailure, bool includeCached)
        {
            AssetManager assetManager = AssetManager.Instance;
            RemoteManifestVO remoteManifest = assetManager.AssetManifestVO != null ? assetManager.AssetManifestVO.RemoteManifest : null;
            BaseRemoteAssetLoader loader = assetManager.RemoteAssetLoader;

            List<string> bundleIds = remoteManifest == null
                ? new List<string>()
                : remoteManifest.Bundles.Keys.Where(id => includeCached || loader == null || !loader.IsBundleCached(id)).ToList();

            if (bundleIds.Count == 0)
            {
                if (onSuccess != null)
                {
                    onSuccess();
                }
                return;
            }

            assetManager.PreloadAssetBundlesAsync(bundleIds, onSuccess, onFailure);
        }
    }
}
