/*
 * Shows a single modal result dialog for in-app purchases: store initialization failure, purchase
 * failure, or purchase success. Callers build an InitializationVO with the constructor that
 * matches the outcome and pass it to the static Show. Show tears down any previous dialog, loads
 * and parents a fresh one, and calls Init to pick the UI state and label texts. When the menu
 * finishes showing, a success dialog hands out the purchased items, spawning staggered loot
 * doobers for items with icons. Closing the dialog destroys the instance and unloads its asset
 * before the caller's callback runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Core.AssetManager;
using Kitty.DataModel;
using Kitty.GameStates;
using Kitty.Managers;
using Kitty.UI.State;
using UnityEngine.Purchasing;
using Kitty.Utils;
using Core;

namespace Kitty.UI
{
    public class IAPConfirmationMenu : BaseMenu
    {
        public enum DialogType
        {
            InitializationFailure,
            PurchaseSuccess,
            PurchaseFailure
        }
        /// <summary>
        /// Carries the outcome into Init. Each constructor fixes DialogType, and fields it does not
        /// set stay null or default, so only the success form has IAPDef and DeltaContexts, and the
        /// initialization-failure form has no IAPDefId.
        /// </summary>
        public class InitializationVO
        {
            public readonly string IAPDefId;
            public readonly IAPDef IAPDef;
            public readonly DialogType DialogType;

            public readonly InitializationFailureReason InitFailureReason;
            public readonly PurchaseFailureReason PurchaseFailureReason;
            /// <summary>
            /// Keyed by item id; OnMenuShown looks each key up as an ItemDef and then applies or
            /// animates its delta.
            /// </summary>
            public readonly Dictionary<string, IDeltaContext> DeltaContexts;


            public InitializationVO(IAPDef iapDef, Dictionary<string, IDeltaContext> DeltaContexts)
            {
                IAPDefId = iapDef.Id;
                IAPDef = iapDef;
                DialogType = DialogType.PurchaseSuccess;
                this.DeltaContexts = DeltaContexts;
            }

            public InitializationVO(string iapDefId, PurchaseFailureReason purchaseFailureReason)
            {
                IAPDefId = iapDefId;
                IAPDef = null;
                DialogType = DialogType.PurchaseFailure;
                PurchaseFailureReason = purchaseFailureReason;
            }

            public InitializationVO(InitializationFailureReason initializationFailureReason)
            {
                InitFailureReason = initializationFailureReason;
                DialogType = DialogType.InitializationFailure;
            }
        }

        private const string CONFIRMED = "Confirmed";
        private const string FAILED = "Failed";
        private const string INITIALIZATION_FAILED = "InitializationFailed";

        public const string ASSET_ID = "IAPShopConfirmationMenu";
        public const string LOC_FAILURE = "iap-failure";
        public const string LOC_SUCCESS = "iap-success";
        public const string LOC_GENERIC_SUCCESS = "purchase-successful";
        public const string LOC_PURCHASE_FAILURE_TITLE = "iap-purchase-failure-title";
        public const string LOC_STORE_FAILURE_TITLE = "iap-store-failure-title";
        /// <summary>
        /// Static slots for the one live dialog and its loaded asset, shared by Show and
        /// DestroyCurrentInstance so a new Show replaces the old dialog.
        /// </summary>
        private static IAPConfirmationMenu currentInstance;
        private static AssetLoadProxy assetLoadProxy;

        private InitializationVO initializationVO;

        [SerializeField]
        private UIStateController stateController;
        [SerializeField]
        private UIAsyncTexture iconAsyncTexture;
        [SerializeField]
        private TextMeshPro largeLabel;
        [SerializeField]
        private TextMeshPro smallLabel;
        [SerializeField]
        private float dooberSpawnRangeScalar = 0.3f;
        [SerializeField]
        private float dooberSpawnStaggerDelay = 0.2f;

        public void Init(InitializationVO initializationVO, Action onClosedCallback)
        {
            base.Init(onClosedCallback);
            this.initializationVO = initializationVO;
            // Each outcome picks a named state on the state controller and fills the two labels
            // from localization keys. The success case also needs a non-null IAPDef, which only
            // the success constructor sets.
            switch (initializationVO.DialogType)
            {
                case DialogType.InitializationFailure:
                    stateController.ChangeState(INITIALIZATION_FAILED);
                    largeLabel.text = LocalizationUtils.Get(LOC_STORE_FAILURE_TITLE);
                    smallLabel.text = LocalizationUtils.Get(LOC_FAILURE);
                    break;
                case DialogType.PurchaseSuccess:
                    stateController.ChangeState(CONFIRMED);
                    iconAsyncTexture.TextureAssetId = initializationVO.IAPDef.IconAssetId;

                    // A definition with no display name gets the generic success title and a blank
                    // subtitle instead of a named title.
                    if (initializationVO.IAPDef.DisplayNameId == string.Empty || initializationVO.IAPDef.DisplayNameId == null)
                    {
                        largeLabel.text = LocalizationUtils.Get(LOC_GENERIC_SUCCESS);
                        smallLabel.text = string.Empty;
                    }
                    else
                    {
                        largeLabel.text = LocalizationUtils.Get(initializationVO.IAPDef.DisplayNameId);
                        smallLabel.text = LocalizationUtils.Get(LOC_SUCCESS);
                    }
                    break;
                case DialogType.PurchaseFailure:
                    stateController.ChangeState(FAILED);
                    largeLabel.text = LocalizationUtils.Get(LOC_PURCHASE_FAILURE_TITLE);
                    smallLabel.text = LocalizationUtils.Get(LOC_FAILURE);
                    break;
            }
        }

        public override void OnMenuShown()
        {
            base.OnMenuShown();
            // Only success dialogs reward items; DeltaContexts is read here and is null for the
            // other constructors.
            if (initializationVO.DialogType == DialogType.PurchaseSuccess)
            {
                float staggerDelay = 0f;
                Vector3 startingPosition = iconAsyncTexture.transform.position;
                foreach (KeyValuePair<string, IDeltaContext> kvp in initializationVO.DeltaContexts)
                {
                    ItemDef currentItemDef = ItemManager.GetItemDef(kvp.Key);

                    // Items with no definition or no icon cannot be shown as a doober, so their
                    // delta is applied at once and they add no stagger.
                    if (currentItemDef == null || string.IsNullOrEmpty(currentItemDef.IconAssetId))
                    {
                        kvp.Value.Apply();
                        continue;
                    }
                    // Each animated item spawns after the running delay, so with the default 0.2
                    // step, three items appear at 0, 0.2 and 0.4 seconds.
                    DelayedCallController.DelayCall(staggerDelay, () =>
                    {
                        // Start points scatter randomly within dooberSpawnRangeScalar of the icon,
                        // then z is set to 0 so every doober starts on the same plane.
                        Vector3 startPos = (startingPosition) + UnityEngine.Random.insideUnitSphere * dooberSpawnRangeScalar;
                        startPos.z = 0f;

                        LootManager.CreateTweeningLootDoober(kvp.Value, kvp.Key, 1, startPos);
                    });
                    staggerDelay += dooberSpawnStaggerDelay;
                }
            }
        }

        public static void Show(InitializationVO initializationVO, Action onClosedCallback)
        {
            // Tears down any open dialog and unloads its asset before loading the new one, so at
            // most one dialog is alive at a time.
            DestroyCurrentInstance();

            assetLoadProxy = AssetManager.Instance.LoadAssetSync(ASSET_ID).AssetLoadProxy;
            currentInstance = AssetManager.Instance.Instantiate<GameObject>(ASSET_ID).GetComponent<IAPConfirmationMenu>();
            currentInstance.transform.SetParent(WorldViewerUI.Instance.transform, false);
            // The close callback destroys this dialog and unloads its asset first, then calls the
            // caller's callback if one was given.
            currentInstance.Init(initializationVO, () => 
            {
                DestroyCurrentInstance();
                if (onClosedCallback != null)
                {
                    onClosedCallback();
                }
            });
            currentInstance.Show();
        }

        /// <summary>
        /// Disposes and destroys the instance, then unloads the asset by its load id. Each part is
        /// null-checked, so calling this with nothing open does nothing.
        /// </summary>
        private static void DestroyCurrentInstance()
        {
            if (currentInstance != null)
            {
                currentInstance.Dispose();
                Destroy(currentInstance.gameObject);
                currentInstance = null;
            }

            if (assetLoadProxy != null)
            {
                AssetManager.Instance.UnloadAssets(assetLoadProxy.LoadId);
                assetLoadProxy = null;
            }
        }

    }
}
