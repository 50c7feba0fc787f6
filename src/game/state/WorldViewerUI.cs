/*
 * Serves as the abstract base for the world view's UI container: subclasses supply the panels,
 * doober receivers and loading panel, and this class wires the shared behaviour. Reset must run
 * before use, since it publishes the static Instance and hands the panels to PanelManager; Dispose
 * undoes this and releases the character dialog. LoadAndShow loads a menu asset asynchronously and
 * unloads it once the menu reports it is done. The CharacterDialog property loads one dialog
 * synchronously on first access and reuses it until Dispose.
 */
using UnityEngine;
using System;
using Kitty.Managers;
using gs;
using gs.log;
using Core.AssetManager;
using Kitty.GameStates.World;
using Kitty.GameStates.World.UI;
using Core;
using Kitty.UI;
using Kitty.GameStates.World.UI.Dialog;

namespace Kitty.GameStates
{
    public abstract class WorldViewerUI : BaseGameStateContainer
    {
        /// <summary>
        /// Set by Reset and cleared by Dispose, so the container that reset most recently is the
        /// one Instance returns.
        /// </summary>
        protected static WorldViewerUI instance;

        public abstract InvalidActionManager InvalidActionManager { get; }

        /// <summary>
        /// Event names this container dispatches or reacts to; of these, OnStateMachineEvent
        /// handles only ON_RECEIVED_OFFER_REWARD.
        /// </summary>
        public const string ON_GIVE_FOCUS = "OnGiveFocus";
        public const string ON_MANAGE_FEEDING = "OnManageFeeding";
        public const string ON_RECEIVED_OFFER_REWARD = "OnReceivedOfferReward";

        public abstract WorldViewer.UI.IDooberReceiver XpDooberReceiver { get;}
        public abstract WorldViewer.UI.IDooberReceiver PremiumCurrencyDooberReceiver {get;}
        public abstract WorldViewer.UI.IDooberReceiver SoftCurrencyDooberReceiver {get;}
        public abstract WorldViewer.UI.IDooberReceiver GoodsStorageDooberReceiver { get; }
        public abstract WorldViewer.UI.IDooberReceiver BuildingMaterialsStorageDooberReceiver { get; }
        public abstract WorldViewer.UI.IDooberReceiver HudShopButtonDooberReceiver { get; }

        public abstract UIPanel BackgroundPanel { get; }
        public abstract UIPanel ForegroundPanel { get; }
        public abstract UIPanel VeilPanel { get; }

        public abstract IDisposable ShowLoadingPanel();
        public abstract void UpdatePlaceableShopBadge();
        public abstract void ShowBuildingMaterialsStorageIcon(bool showWarningFullAnim = false);
        public abstract void ShowGoodsStorageIcon(bool showWarningFullAnim = false);

        protected WorldViewerUI() {
        }

        public static WorldViewerUI Instance { get { return WorldViewerUI.instance; } }

        protected Transform cachedTransform;

        private static readonly gs.log.Logger logger = LoggerFactory.GetLogger<WorldViewerUI>();

        override public void Reset()
        {
            base.Reset();

            // Publishing the instance here is what lets commands reach the dialog through
            // WorldViewerUI.Instance.
            instance = this;
            cachedTransform = this.transform;
            // The overlay panel comes from the game state controller's overlay container rather
            // than from this class, so that container must already carry a UIPanel when Reset
            // runs.
            Managers.PanelManager.Init(this.BackgroundPanel, this.ForegroundPanel, KittyGameStateController.Instance.OverlayContainer.GetComponent<UIPanel>(), VeilPanel);
        }

        override public void Dispose()
        {
            base.Dispose();

            // Unloads the asset that the CharacterDialog getter loaded; nulling the proxy keeps a
            // second Dispose from unloading it again.
            if(characterDialogLoadProxy != null)
            {
                AssetManager.Instance.UnloadAssets(characterDialogLoadProxy.LoadId);
                characterDialogLoadProxy = null;
            }
            // The gameObject check covers a dialog whose object Unity has already destroyed;
            // detaching before Destroy takes it out of this hierarchy at once, since Destroy
            // itself completes at frame end.
            if(characterDialog != null && characterDialog.gameObject != null)
            {
                characterDialog.Dispose();
                characterDialog.transform.SetParent(null);
                Destroy(characterDialog.gameObject);
            }
            // Cleared in every case so the next CharacterDialog access loads a fresh dialog.
            characterDialog = null;
            // Clears the static reference only while it still points here, so disposing an older
            // container does not erase a newer one's registration.
            if(instance == this)
            {
                instance = null;
            }
        }

        override public void OnStateMachineEvent(string eventType, PropertyContainer data)
        {
            switch(eventType)
            {
                case ON_RECEIVED_OFFER_REWARD:
                // Forwards the event data to the popup queue under the offerwallreward key; any
                // other event type falls through the switch and is ignored.
                Kitty.Managers.PopupManager.Queue.Push("offerwallreward", null, null, data, string.Empty);
                break;
            }
        }

        public void GiveFocus(WorldViewer.IFocusHandler focusHandler)
        {
            // Handlers read the focus handler back from the "focusHandler" key of the event data.
            DispatchEvent(ON_GIVE_FOCUS, new PropertyContainer("focusHandler", focusHandler));
        }

        /// <summary>
        /// onCompleted(false) fires on load failure, while onCompleted(true) fires only when init's
        /// close callback is later invoked, not when the menu appears; the caller's init must keep
        /// and call that callback to destroy the menu and unload its asset.
        /// </summary>
        public void LoadAndShow<T>(string assetId, Action<T, Action> init, Action<bool> onCompleted) where T : Kitty.UI.BaseMenu
        {
            var loadingPanelHandle = ShowLoadingPanel();
            AssetManager.Instance.LoadAssetAsync(assetId, (proxy) => {
                // The loading panel is released on both the success path and the error path.
                loadingPanelHandle.Dispose();
                var menu = AssetManager.Instance.Instantiate<GameObject>(assetId).GetComponent<T>();
                // Parenting with worldPositionStays false keeps the prefab's local layout under
                // this container.
                menu.transform.SetParent(transform, false);
                init(menu, delegate {
                    Destroy(menu.gameObject);
                    AssetManager.Instance.UnloadAssets(proxy.LoadId);
                    onCompleted(true);
                });
                // Show runs after init so the menu is configured before it is displayed.
                menu.Show();
            }, error =>
            {
                logger.Error("Unable to load menu of type {0}: {1}", typeof(T).Name, error);
                loadingPanelHandle.Dispose();
                onCompleted(false);
            });
        }

        private AssetLoadProxy characterDialogLoadProxy = null;
        public CharacterDialog CharacterDialog
        {
            get
            {
                // A failed load, instantiate or component lookup leaves the field null, so every
                // later access retries and returns null again until one succeeds.
                if(characterDialog == null)
                {
                    SyncAssetLoadResult result = AssetManager.Instance.LoadAssetSync(CharacterDialog.ASSET_KEY);
                    if(!result.Success)
                    {
                        logger.Error("Unable to load {0} with error {1}.", CharacterDialog.ASSET_KEY, result.AssetLoadError.Message);
                        return null;
                    }
                    
                    GameObject prefabInstance;
                    if (!AssetManager.Instance.TryInstantiate<GameObject>(CharacterDialog.ASSET_KEY, out prefabInstance))
                    {
                        logger.Error("Could not instantiate object with asset id '{0}'", CharacterDialog.ASSET_KEY);
                        return null;
                    }

                    characterDialog = prefabInstance.GetComponent<CharacterDialog>();

                    if (characterDialog == null)
                    {
                        logger.Error("Could not find CharacterDialog component on instantiated object with asset id '{0}'", CharacterDialog.ASSET_KEY);
                        return null;
                    }
                    // The proxy is stored only after the component was found; Dispose uses it to
                    // unload the asset.
                    characterDialogLoadProxy = result.AssetLoadProxy;
                }
                return characterDialog;
            }
        }
        private CharacterDialog characterDialog = null;
    }
}
