using UnityEngine;

namespace Core.AssetManager
{
	/// <summary>
	/// A pending asynchronous asset load that a coroutine can yield on; it ends when Complete is called.
	/// </summary>
	public class AssetLoadRequest : CustomYieldInstruction
	{
		/// <summary>
		/// The loaded asset, or null when the load failed.
		/// </summary>
		public Object asset;

		public bool isDone { get; private set; }

		public override bool keepWaiting
		{
			get { return !isDone; }
		}

		public void SetAsset(Object loadedAsset)
		{
			asset = loadedAsset;
		}

		public void Complete()
		{
			isDone = true;
		}
	}
}
