using UnityEngine;
using Core.AsyncTasks;
using Core.AssetManager;

namespace Kitty.Social.Requests
{
	/// <summary>
	/// Loads a texture by asset id.
	/// </summary>
	public class TextureAssetRequest : AsyncTask, IDisplayImageRequest
	{
		private static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger<TextureAssetRequest>();
		
		private string assetId;
		
		public TextureAssetRequest(string assetId) : base(null)
		{
			this.assetId = assetId;
		}
		
		public Texture RetrievedTexture { get; private set; }
		public gs.APIError ErrorResult { get; private set; }

		public override void StartTask()
		{
			// The cached path does not unload anything.
			if (AssetManager.Instance.TryGet(assetId, out Texture texture))
			{
				// Asset is already loaded, assume it is valid and use it
				RetrievedTexture = texture;
				Complete();
			}
			else
			{
				// It's not loaded yet, load the asset and complete when that operation is done
				AssetManager.Instance.LoadAssetAsync(assetId, (AssetLoadProxy loadProxy) =>
				{
					// Read the texture before unloading the load below, since this reference is
					// what the task hands out.
					RetrievedTexture = AssetManager.Instance.Get<Texture>(assetId);
					if (RetrievedTexture != null)
					{
						// Unloading here is consistent with PortraitProxy
						AssetManager.Instance.UnloadAssets(loadProxy.LoadId);
						Complete();
					}
					else
					{
						ErrorResult = new gs.APIError("Failed to load texture with asset ID {0}", assetId);
						Error();
					}
				});
			}
		}

		public override void StopTask()
		{
			// There's no way to stop an asset load operation, so do nothing
			logger.Warn("Stopping {0} will have no effect", this.ToString());
		}
	}
}
