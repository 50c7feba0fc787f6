using Kitty.DataModel;
using UnityEngine;
using Kitty.Utils;
using System.Collections.Generic;

namespace Kitty.UI
{
    /// <summary>
    /// UI that appears when the player increases the capacity of their goods or materials storage.
    /// </summary>
    public class StorageUpgradeConfirmationUI : BaseMenu
    {
        #region EditorParams
        [SerializeField]
        private TMPro.TextMeshPro titleHeaderLabel;
        [SerializeField]
        private TMPro.TextMeshPro deltaHeaderLabel;
        [SerializeField]
        private State.UIStateController storageTypeController;
        #endregion

        private const string ASSET_ID = "StorageIncreaseConfirmationMenu";
        private const string GOODS_STATE = "Goods";
        private const string MATERIALS_STATE = "Materials";
        private const string HEADER_LOC_TAG = "Storage_Increased_Header";
        private const string DELTA_LOC_TAG = "Storage_Increased_Delta";
        public const string STORAGE_TYPE_GOODS_LOC_TAG = "goods-storage";
        public const string STORAGE_TYPE_BUILDING_MATERIALS_LOC_TAG = "building-materials-storage";

        /// <summary>
        /// Only one confirmation exists at a time. These statics hold it and the asset load behind
        /// it, so the next Show or the close callback can release both.
        /// </summary>
        private static StorageUpgradeConfirmationUI currentInstance;
        private static Core.AssetManager.AssetLoadProxy assetLoadProxy;

        /// <summary>
        /// Inits the UI and displays the appropriate dialog
        /// </summary>
        /// <param name="prefs">prefs for the storage upgrade </param>
        /// <param name="onClosedCallback">callback for after the UI is closed</param>
        public void Init(StorageUpgradeConfirmationPrefs prefs, System.Action onClosedCallback)
        {
            // Base init gets the wrapped callback first; the labels below are filled after it.
            base.Init(onClosedCallback);

            // Only the exact lowercase "goods" picks the goods layout. Any other value, null
            // included, falls to materials.
            if (prefs.storageType == "goods")
            {
                this.storageTypeController.ChangeState(GOODS_STATE);
                titleHeaderLabel.text = LocalizationUtils.Get(HEADER_LOC_TAG, new Dictionary<string, string>() { { "{STORAGE_TYPE}", LocalizationUtils.Get(STORAGE_TYPE_GOODS_LOC_TAG) } });
            }
            else
            {
                this.storageTypeController.ChangeState(MATERIALS_STATE);
                titleHeaderLabel.text = LocalizationUtils.Get(HEADER_LOC_TAG, new Dictionary<string, string>() { { "{STORAGE_TYPE}", LocalizationUtils.Get(STORAGE_TYPE_BUILDING_MATERIALS_LOC_TAG) } });
            }

            // Shows the capacity gain. For example, previous 50 and new 75 give 25.
            deltaHeaderLabel.text = LocalizationUtils.Get(DELTA_LOC_TAG, new Dictionary<string, string>() { { "{VALUE}", (prefs.newEntry.Capacity - prefs.previousEntry.Capacity).ToString() } });
        }

        /// <summary>
        /// Shows the menu and plays the increase storage sound
        /// </summary>
        /// <param name="prefs">the data to be displayed</param>
        /// <param name="onClosedCallback">callback after the menu is closed</param>
        public static void Show(StorageUpgradeConfirmationPrefs prefs, System.Action onClosedCallback)
        {
            // Tears down any earlier menu and unloads its asset before loading again, so repeated
            // Show calls never stack menus.
            DestroyCurrentInstance();
            // The proxy is kept so DestroyCurrentInstance can unload this load by its id.
            assetLoadProxy = Core.AssetManager.AssetManager.Instance.LoadAssetSync(ASSET_ID).AssetLoadProxy;
            currentInstance = Core.AssetManager.AssetManager.Instance.Instantiate<GameObject>(ASSET_ID).GetComponent<StorageUpgradeConfirmationUI>();
            // Passing false keeps the prefab's local layout under the world viewer UI.
            currentInstance.transform.SetParent(Kitty.GameStates.WorldViewerUI.Instance.transform, false);
            // The wrapped callback destroys the menu before the caller's callback runs, so the
            // caller may open another one straight away.
            currentInstance.Init(prefs, () =>
            {
                DestroyCurrentInstance();
                onClosedCallback?.Invoke();
            });
            currentInstance.Show();

            // Play the storage increase sfx
            Managers.AudioManager.PlayAudio("sfx_increase_storage", 0, false, false);
        }

        /// <summary>
        /// Destroys the existing instance of the UI. Used any time this UI is opened.
        /// </summary>
        private static void DestroyCurrentInstance()
        {
            // Dispose runs while the component is still alive. Nulling the static stops a second
            // teardown.
            if (currentInstance != null)
            {
                currentInstance.Dispose();
                Destroy(currentInstance.gameObject);
                currentInstance = null;
            }
            if (assetLoadProxy != null)
            {
                Core.AssetManager.AssetManager.Instance.UnloadAssets(assetLoadProxy.LoadId);
                assetLoadProxy = null;
            }
        }

        /// <summary>
        /// A data structure with all the information needed to display this UI.
        /// </summary>
        public class StorageUpgradeConfirmationPrefs
        {
            public readonly StorageUpgradeCurveDef.StorageUpgradeCurveEntry newEntry;
            public readonly StorageUpgradeCurveDef.StorageUpgradeCurveEntry previousEntry;
            public readonly string storageType;

            public StorageUpgradeConfirmationPrefs(StorageUpgradeCurveDef.StorageUpgradeCurveEntry newEntry, StorageUpgradeCurveDef.StorageUpgradeCurveEntry previousEntry, string storageType)
            {
                this.newEntry = newEntry;
                this.previousEntry = previousEntry;
                this.storageType = storageType;
            }
        }
    }
}
