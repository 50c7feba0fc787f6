/*
 * Opens the storage menu for a tapped storage building, listing its inventory items while the HUD
 * is hidden; closing that menu completes the action, and OnExit shows the HUD again and tears down
 * any increase storage menu. The menu's upgrade callback loads the increase storage menu
 * asynchronously for the building's storage type, with the curve entry of its next tier. The load
 * proxy field marks which load is current, so an outdated load callback does nothing.
 * DestroyIncreaseStorageMenu removes both the menu and its loaded asset, and is also the menu's
 * own close callback.
 */
using System.Collections.Generic;
using Core;
using Core.AssetManager;
using Kitty.DataModel;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using Kitty.UI.Popup;
using UnityEngine;

namespace Kitty.GameStates.World.Actions
{
	/// <summary>
	/// A tapped warehouse: the storage menu lists what it holds until it is closed. Its increase storage button
	/// opens the increase storage menu for the warehouse's storage type at its next tier.
	/// </summary>
	public class ManageStorageBuildingAction : ManageBuildingAction
	{
		private static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger<ManageStorageBuildingAction>();

		private AssetLoadProxy increaseStorageLoadProxy;
		private IncreaseStorageMenu increaseStorageMenu;
		/// <summary>
		/// Makes sure a repeated close callback completes the action only once.
		/// </summary>
		private bool menuClosed;

		public ManageStorageBuildingAction()
		{
		}

		public StorageBuilding Building
		{
			get { return building as StorageBuilding; }
		}

		public override void OnEnter()
		{
			base.OnEnter();

			// A building that is not a StorageBuilding, or no building at all, ends the action at
			// once and shows no menu.
			if (Building == null)
			{
				Complete();
				return;
			}

			handlesInput = false;
			Owner.Container.HideHud(false, true, true);

			WorldUI.Instance.ShowStorageBuildingMenu(new StorageBuildingMenu.ShowArguments
			{
				Building = Building,
				UpgradeBuildingCallback = OnUpgradeBuilding,
				CloseCallback = OnStorageMenuClosed,
				ItemTypes = new List<ItemDef.ItemType> { ItemDef.ItemType.Inventory }
			});
		}

		/// <summary>
		/// The increase storage menu goes first, so a menu that is open or still loading does not
		/// outlive the action.
		/// </summary>
		public override void OnExit()
		{
			DestroyIncreaseStorageMenu();
			Owner.Container.ShowHud(true, false);
			base.OnExit();
		}

		private void OnStorageMenuClosed()
		{
			if (menuClosed)
			{
				return;
			}

			menuClosed = true;
			Complete();
		}

		private void OnUpgradeBuilding(BaseBuilding upgraded)
		{
			StorageBuilding storage = upgraded as StorageBuilding;
			// A press while an increase storage menu already exists does nothing.
			if (storage == null || increaseStorageMenu != null)
			{
				return;
			}

			string storageType = storage.StorageItemType;
			int currentTier = StorageBuildingUpgradeManager.GetCurrentTier(storageType);
			StorageUpgradeCurveDef curveDef = new StorageUpgradeCurveDef(StorageUpgradeCurveDef.CONFIG_PATH);
			// Asks for the tier after the current one: at tier 2 it looks up tier 3. When the
			// curve has no such entry, only a warning is logged.
			StorageUpgradeCurveDef.StorageUpgradeCurveEntry upgradeEntry = curveDef != null ? curveDef.GetEntry(storageType, currentTier + 1) : null;
			if (upgradeEntry == null)
			{
				logger.Warn("No storage upgrade past tier {0} for '{1}'.", currentTier, storageType);
				return;
			}

			PropertyContainer properties = new PropertyContainer(
				"storageType", storageType,
				"currentTier", currentTier,
				"upgradeEntry", upgradeEntry);

			increaseStorageLoadProxy = AssetManager.Instance.LoadAssetAsync(IncreaseStorageMenu.ASSET_ID, proxy =>
			{
				// Only the latest load may build the menu. A callback from an earlier press, or
				// one arriving after DestroyIncreaseStorageMenu cleared the proxy, is ignored.
				if (proxy != increaseStorageLoadProxy)
				{
					return;
				}

				GameObject menuObject = AssetManager.Instance.Instantiate<GameObject>(IncreaseStorageMenu.ASSET_ID);
				increaseStorageMenu = menuObject != null ? menuObject.GetComponent<IncreaseStorageMenu>() : null;
				if (increaseStorageMenu == null)
				{
					DestroyIncreaseStorageMenu();
					return;
				}

				increaseStorageMenu.transform.SetParent(Owner.Container.transform, false);
				// Closing the menu calls DestroyIncreaseStorageMenu, so its asset is unloaded as
				// well.
				increaseStorageMenu.Init(null, DestroyIncreaseStorageMenu, properties);
			});
		}

		private void DestroyIncreaseStorageMenu()
		{
			if (increaseStorageMenu != null)
			{
				// The field is cleared before Dispose, so a close callback raised during Dispose
				// finds nothing left to destroy a second time.
				IncreaseStorageMenu menu = increaseStorageMenu;
				increaseStorageMenu = null;
				menu.Dispose();
				Object.Destroy(menu.gameObject);
			}

			if (increaseStorageLoadProxy != null)
			{
				AssetManager.Instance.UnloadAssets(increaseStorageLoadProxy.LoadId);
				increaseStorageLoadProxy = null;
			}
		}
	}
}
