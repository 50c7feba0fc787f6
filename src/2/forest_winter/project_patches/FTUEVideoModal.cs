/*
 * Shows a first-time video inside a modal panel. Init turns the video id into an asset id, loads
 * and instantiates that asset, and parents its FTUEVideo under the container. It then registers a
 * back-button handler and the panel, and starts playback. Skip and the back button both ask the
 * video to show its continue button; the back button falls through to continuing when the video
 * declines. Continuing forwards to the caller's callback, and Dispose undoes the registrations and
 * unloads the loaded asset.
 */
using UnityEngine;
using Core;
using Core.AssetManager;

namespace Kitty.GameStates.World.UI
{
    public class FTUEVideoModal : MonoBehaviour
    {
        public const string ASSET_ID = "FTUEVideoPopup";
        private const string VIDEO_ASSET_ID_FORMAT = "FTUEVideo{0}";

        [SerializeField]
        private UIPanel panel;

        [SerializeField]
        private Transform videoContainerTransform;
        
        private FTUEVideo ftueVideo;
        private System.Action onContinuePressed;
        private SyncAssetLoadResult syncAssetLoadResult;

        /// <summary>
        /// Returns false when loading, instantiating or finding the FTUEVideo component fails. In
        /// those cases the modal stays inactive, because it is only activated after every check
        /// passes.
        /// </summary>
        public bool Init(string videoId, System.Action onContinuePressed)
        {
            gameObject.SetActive(false);

            string videoAssetId = string.Format(VIDEO_ASSET_ID_FORMAT, videoId);

            syncAssetLoadResult = AssetManager.Instance.LoadAssetSync(videoAssetId);
            if(!syncAssetLoadResult.Success)
            {
                return false;
            }

            GameObject go = null;
            if (!AssetManager.Instance.TryInstantiate(videoAssetId, out go))
            {
                return false;
            }

            ftueVideo = go.GetComponent<FTUEVideo>();
            if (ftueVideo == null)
            {
                return false;
            }

            gameObject.SetActive(true);
            ftueVideo.transform.SetParent(videoContainerTransform, false);
            // The video gets the modal's own OnContinuePressed, not the caller's callback, so the
            // back handler is removed before the caller is notified.
            ftueVideo.Init(OnContinuePressed);
            this.onContinuePressed = onContinuePressed;

            InputManager.Instance.BackButtonPressed += OnBackButtonPressed;

            Kitty.Managers.PanelManager.AddPanel(panel, true);

            ftueVideo.Play();

            return true;
        }

        /// <summary>
        /// Only checks that the manifest lists the formatted id; nothing is loaded.
        /// </summary>
        public static bool ValidateVideo(string videoId)
        {
            string videoAssetId = string.Format(VIDEO_ASSET_ID_FORMAT, videoId);
            return AssetManager.Instance.ManifestHasKey(videoAssetId);
        }
        
        public void Dispose()
        {
            if (ftueVideo != null)
            {
                ftueVideo.Dispose();
            }

            InputManager.Instance.BackButtonPressed -= OnBackButtonPressed;

            Kitty.Managers.PanelManager.RemovePanel(panel);

            this.onContinuePressed = null;

            if(syncAssetLoadResult.AssetLoadProxy != null)
            {
                AssetManager.Instance.UnloadAssets(syncAssetLoadResult.AssetLoadProxy.LoadId);
            }
        }

        public void OnSkipPressed()
        {
            TrySkip();
        }

        public void OnContinuePressed()
        {
            // probably don't need to remove the back button handler since this is largely disposed of at this point
            // but just to be safe
            InputManager.Instance.BackButtonPressed -= OnBackButtonPressed;
            if(onContinuePressed != null)
            {
                onContinuePressed();
            }
        }

        private bool TrySkip()
        {            
            return ftueVideo.TryShowContinueButton();
        }

        /// <summary>
        /// TrySkip is false when the video does not show its continue button; the back press then
        /// acts as continue.
        /// </summary>
        private void OnBackButtonPressed(object sender, System.EventArgs e)
        {
            if(!TrySkip())
            {
                OnContinuePressed();
            }
        }
    }
}
