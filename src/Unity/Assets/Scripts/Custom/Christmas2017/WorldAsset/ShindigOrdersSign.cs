/*
 * Shows the icon of a required good on a world sign by loading its texture asynchronously and
 * turning it into a sprite. SetItem starts the load. DisposeIcon unloads the current asset. The
 * load callback ignores any result that no longer belongs to the latest request.
 */
using Core.AssetManager;
using Kitty.DataModel;
using Kitty.UI.State;
using UnityEngine;

namespace Kitty.Shindigs.Custom.Christmas2017.WorldAsset
{
    public class ShindigOrdersSign : MonoBehaviour
    {
        [SerializeField]
        public UIStateController orderTypeState;
        [SerializeField]
        public UIStateController badgeState;
        [SerializeField]
        private SpriteRenderer requiredItemSpriteRenderer;

        // private vars
        private Sprite requiredItemSprite;

        /// <summary>
        /// Holds the pending or loaded icon request; its identity is compared in the load callback
        /// to discard stale results.
        /// </summary>
        private AssetLoadProxy requiredItemAssetLoadProxy;

        public GoodsDef showingGood { get; private set; }

        public void SetItem(GoodsDef good)
        {
            // Goods are compared by reference, so repeated calls with the same good do not reload
            // the icon.
            if (showingGood != good)
            {
                // DisposeIcon clears showingGood, so it is set again only after the new load has
                // been requested.
                DisposeIcon();
                requiredItemAssetLoadProxy = AssetManager.Instance.LoadAssetAsync(good.IconAssetId, OnRequiredIconLoaded);
                showingGood = good;
            }
        }

        public void DisposeIcon()
        {
            showingGood = null;
            UnloadIconAsset(requiredItemAssetLoadProxy);
            // The field is cleared here because the assignment inside UnloadIconAsset changes only
            // its parameter.
            requiredItemAssetLoadProxy = null;
        }

        private void UnloadIconAsset(AssetLoadProxy assetLoadProxy)
        {
            if (assetLoadProxy != null)
            {
                AssetManager.Instance.UnloadAssets(assetLoadProxy.LoadId);
                assetLoadProxy = null;
            }
        }

        /// <summary>
        /// asyncload callback to assign the loaded sprite
        /// </summary>
        /// <param name="assetLoadProxy"></param>
        private void OnRequiredIconLoaded(AssetLoadProxy assetLoadProxy)
        {
            // If SetItem was called again before this load finished, the earlier callback no
            // longer matches the stored proxy and is ignored.
            if (requiredItemAssetLoadProxy != assetLoadProxy)
            {
                return;
            }

            // The sprite may be null when the texture is missing, and the renderer is enabled
            // either way.
            requiredItemSprite = GetSpriteFromAssetLoadProxy(assetLoadProxy);
            requiredItemSpriteRenderer.sprite = requiredItemSprite;
            requiredItemSpriteRenderer.enabled = true;
        }

        /// <summary>
        /// helper fun to create a sprite for this level from the preloaded AssetLoadProxy
        /// </summary>
        /// <param name="assetLoadProxy"></param>
        /// <returns></returns>
        private Sprite GetSpriteFromAssetLoadProxy(AssetLoadProxy assetLoadProxy)
        {
            if (assetLoadProxy == null)
            {
                return null;
            }

            // Only the first asset key of the request is used. The texture is named after that key
            // and turned into a full-size sprite pivoted at its center.
            var texture = AssetManager.Instance.Get<Texture>(assetLoadProxy.AssetKeys[0]);
            if (texture == null)
            {
                return null;
            }
            texture.name = assetLoadProxy.AssetKeys[0];
            var sprite = Sprite.Create(texture as Texture2D,
                new Rect(0, 0, texture.width, texture.height),
                new Vector2(0.5f, 0.5f));
            return sprite;
        }
    }
}
