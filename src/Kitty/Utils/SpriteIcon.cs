using Core.AssetManager;
using UnityEngine;

namespace Kitty.Utils
{
	/// <summary>
	/// An item's icon shown on a sprite renderer in the world: the icon's texture is loaded by its asset key and shown
	/// once loaded (the renderer is hidden until then), and unloaded when another icon is shown or on Unload.
	/// </summary>
	public class SpriteIcon
	{
		private readonly SpriteRenderer renderer;
		private AssetLoadProxy loadProxy;

		public SpriteIcon(SpriteRenderer renderer)
		{
			this.renderer = renderer;
		}

		public string AssetKey { get; private set; }

		/// <summary>
		/// Shows the icon with that asset key (none for null).
		/// </summary>
		public void Show(string assetKey)
		{
			Unload();
			AssetKey = assetKey;
			if (renderer == null)
			{
				return;
			}

			renderer.enabled = false;
			if (!string.IsNullOrEmpty(assetKey))
			{
				loadProxy = AssetManager.Instance.LoadAssetAsync(assetKey, OnLoaded, null, false);
			}
		}

		public void Unload()
		{
			if (loadProxy != null)
			{
				AssetManager.Instance.UnloadAssets(loadProxy.LoadId);
				loadProxy = null;
			}
			AssetKey = null;
		}

		private void OnLoaded(AssetLoadProxy proxy)
		{
			if (proxy != loadProxy)
			{
				return;
			}

			Texture2D texture = AssetManager.Instance.Get<Texture>(AssetKey) as Texture2D;
			if (texture != null)
			{
				renderer.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
				renderer.enabled = true;
			}
		}
	}
}
