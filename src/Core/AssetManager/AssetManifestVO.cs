using System.Collections.Generic;

namespace Core.AssetManager
{
	/// <summary>
	/// The asset manifests in use: the embedded one, and the remote one when the downloadable content's manifest
	/// was loaded; with a bundle map of which assets each bundle holds.
	/// </summary>
	public class AssetManifestVO
	{
		public EmbeddedManifestVO EmbeddedManifest;
		public RemoteManifestVO RemoteManifest;

		private readonly Dictionary<string, List<string>> bundleMap = new Dictionary<string, List<string>>();

		/// <summary>
		/// Bundle id to the keys of the assets in that bundle ("[RESOURCE]" for the resource assets).
		/// </summary>
		public Dictionary<string, List<string>> BundleMap
		{
			get { return bundleMap; }
		}

		/// <summary>
		/// Gives the embedded manifest's bundled assets the bundles the remote manifest puts them in, and rebuilds
		/// the bundle map.
		/// </summary>
		public void UpdateBundleMap()
		{
			bundleMap.Clear();
			if (EmbeddedManifest == null || EmbeddedManifest.Game == null || EmbeddedManifest.Game.Assets == null)
			{
				return;
			}
			Dictionary<string, AssetVO> assets = EmbeddedManifest.Game.Assets;
			if (RemoteManifest != null)
			{
				foreach (KeyValuePair<string, List<string>> bundle in RemoteManifest.Bundles)
				{
					foreach (string assetKey in bundle.Value)
					{
						AssetVO assetVO;
						if (assets.TryGetValue(assetKey, out assetVO) && !assetVO.IsResource)
						{
							assetVO.BundleId = bundle.Key;
						}
					}
				}
			}
			foreach (AssetVO assetVO in assets.Values)
			{
				List<string> keys;
				string bundleId = assetVO.BundleId ?? string.Empty;
				if (!bundleMap.TryGetValue(bundleId, out keys))
				{
					keys = new List<string>();
					bundleMap.Add(bundleId, keys);
				}
				keys.Add(assetVO.Id);
			}
		}

		public void Dispose()
		{
			if (RemoteManifest != null)
			{
				RemoteManifest.Dispose();
			}
			RemoteManifest = null;
			EmbeddedManifest = null;
			bundleMap.Clear();
		}
	}
}
