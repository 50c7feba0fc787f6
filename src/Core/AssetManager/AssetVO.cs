namespace Core.AssetManager
{
	/// <summary>
	/// One entry of the asset manifest: the key the game loads an asset by, and where the asset is.
	/// </summary>
	public class AssetVO
	{
		/// <summary>
		/// The bundle id of an asset that lives in Resources.
		/// </summary>
		public const string RESOURCE_BUNDLE_ID = "[RESOURCE]";

		/// <summary>
		/// The asset key.
		/// </summary>
		public string Id;

		/// <summary>
		/// The Resources path (no extension) of a resource asset.
		/// </summary>
		public string Path;

		/// <summary>
		/// True when the asset is loaded from Resources, false when it comes from an asset bundle.
		/// </summary>
		public bool IsResource;

		/// <summary>
		/// The asset bundle that holds the asset; RESOURCE_BUNDLE_ID for a resource asset.
		/// </summary>
		public string BundleId;

		/// <summary>
		/// The asset's name inside its bundle.
		/// </summary>
		public string AssetName;

		public override string ToString()
		{
			return string.Format("AssetVO(Id: {0}, Path: {1}, IsResource: {2}, BundleId: {3})", Id, Path, IsResource, BundleId);
		}
	}
}
