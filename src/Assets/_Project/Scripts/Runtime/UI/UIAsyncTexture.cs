/*
 * A UITexture that shows a texture by asset id, loading it asynchronously through AssetManager
 * when needed. Setting TextureAssetId unloads any previous load, clears the texture, shows a
 * LoadingWidget and starts a load whose id is kept in iconLoadId. OnTextureLoadComplete ignores
 * any other load, applies the texture, fades alpha from 0 to MaxTweenAlpha and raises
 * IconLoadComplete. mainTextureModifiedManually records an outside write to mainTexture so that
 * setting the same id again restores the asset.
 */
using System;
using gs.log;
using Core.AssetManager;
using Kitty.GameStates.World;
using UnityEngine;

namespace Kitty.UI
{
    public class UIAsyncTexture : UITexture
    {
        #region Constants

        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<UIAsyncTexture>();

        public static readonly float TWEEN_ALPHA_SPEED = 0.2f;

        #endregion

        #region Member Fields
        private string textureAssetId;
        /// <summary>
        /// -1 means no load is outstanding.
        /// </summary>
        private int iconLoadId = -1;
        private bool wasAlreadyLoaded;
        private float maxTweenAlpha = 1f;
        private bool mainTextureModifiedManually = false;
        private LoadingWidget loadingWidget;

        public event EventHandler<TextureLoadCompleteEventArgs> IconLoadComplete = delegate { };
        #endregion

        #region Methods

        // Public API
        public void SetTextureAssetId( string textureAssetId )
        {
            // A texture AssetManager already holds is applied at once, with no loading widget,
            // fade or IconLoadComplete event; any other id goes through the TextureAssetId setter.
            if( string.IsNullOrEmpty(textureAssetId) )
            {
                TextureAssetId = null;
                return;
            }

            Texture loadedTexture;
            var loaded = AssetManager.Instance.TryGet<Texture>(textureAssetId, out loadedTexture);

            if ( loaded )
            {
                this.textureAssetId = textureAssetId;
                SetMainTexture_Internal( loadedTexture );
            }
            else
            {
                TextureAssetId = textureAssetId;
            }
        }

        #region Getter/Setters
        public float MaxTweenAlpha
        {
            get { return maxTweenAlpha; }
            // Clamped to 0..1, e.g. 1.5 becomes 1.
            set { maxTweenAlpha = Mathf.Clamp01(value); }
        }

		public string TextureAssetId
		{
			get { return this.textureAssetId; }
			set
			{
                // Reassigning the current id does nothing unless mainTexture was overwritten from
                // outside, in which case the asset is loaded again.
                if (value != textureAssetId || mainTextureModifiedManually)
					{
                    textureAssetId = value;

						if (iconLoadId != -1)
						{
							AssetManager.Instance.UnloadAssets(iconLoadId);
							iconLoadId = -1;
						}

						SetMainTexture_Internal(null);

						if (!string.IsNullOrEmpty(value))
						{
							if (AssetManager.Instance.ManifestHasKey(value))
							{
								TryAddLoadingWidget();

								Texture loadedTexture;
                                // Recorded before the load starts so IconLoadComplete can report
                                // whether the texture was already available.
                                wasAlreadyLoaded = AssetManager.Instance.TryGet<Texture>(value, out loadedTexture);

								var loadProxy = AssetManager.Instance.LoadAssetAsync(
									value,
									OnTextureLoadComplete);
								iconLoadId = loadProxy.LoadId;
							}
							else
							{
								// An id missing from the manifest is logged and dropped, leaving
								// the texture empty.
								logger.Warn("AssetId: {0} is not defined", this.textureAssetId);
								this.textureAssetId = null;
							}
						}
					}
			}
		}

        private void TryAddLoadingWidget()
        {
            if (loadingWidget != null)
            {
                return;
            }

            loadingWidget = LoadingWidget.GetAndSetParent(this);
        }

        private void TryRemoveLoadingWidget()
        {
            if (loadingWidget != null)
            {
                LoadingWidget.Free(loadingWidget);
                loadingWidget = null;
            }
        }

        public override Texture mainTexture
        {
            get { return base.mainTexture; }
            set
            {
                TryRemoveLoadingWidget();

                // Marks outside writes; SetMainTexture_Internal writes base.mainTexture directly
                // and clears the flag, so only callers outside this class set it.
                mainTextureModifiedManually = true;

                base.mainTexture = value;
            }
        }

        #endregion

        #region Callbacks
        private void OnTextureLoadComplete(AssetLoadProxy loadProxy)
        {
            // Results of superseded loads are ignored, e.g. when the id changed while a load was
            // still pending.
            if (loadProxy.LoadId != iconLoadId)
                return;

            // Unity's overloaded equality reports a destroyed component as null; the load is then
            // released instead of applied.
            if (this == null)
            {
                AssetManager.Instance.UnloadAssets(iconLoadId);
                iconLoadId = -1;
                return;
            }

			SetMainTexture_Internal( AssetManager.Instance.Get<Texture>(textureAssetId) );

            LeanTween.value(gameObject, 0f, maxTweenAlpha, TWEEN_ALPHA_SPEED)
                .setOnUpdate(UpdateAlpha);

            IconLoadComplete(this, new TextureLoadCompleteEventArgs(wasAlreadyLoaded));

            TryRemoveLoadingWidget();
        }

        private void UpdateAlpha(float value)
        {
            alpha = value;
        }

        private void CancelTween()
        {
            LeanTween.cancel (gameObject);
        }
        #endregion

		#endregion

		#region Unity methods

		protected override void Awake ()
		{
			base.Awake ();

			// On build the UITexture may be assigned a mainTexture,
			//  if it is we grab the name of the texture for the texture asset id
            if (mainTexture != null)
			{
				// Using the prebuilt texture's name as the id means assigning that same id later
				// does not start a reload.
				textureAssetId = mainTexture.name;
			}
		}

        private void OnDestroy()
        {
            CancelTween();

            // Releases any load still held by this component before it goes away.
            if (iconLoadId != -1)
            {
                AssetManager.Instance.UnloadAssets(iconLoadId);
                iconLoadId = -1;
            }

            TryRemoveLoadingWidget();
        }

        private void SetMainTexture_Internal( Texture texture )
        {
            mainTextureModifiedManually = false;

            base.mainTexture = texture;
        }
        #endregion
	}
}
