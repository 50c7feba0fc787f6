using System;
using Core;
using Core.AssetManager;
using Kitty.UI;
using UnityEngine;

namespace Kitty.GameStates.World.Actions
{
	/// <summary>
	/// Shows a menu asset (state data "asset-id") over the world: the menu gets the state data as its properties,
	/// and the action completes when the menu has closed (raising OnCompleteSuccess), or at once when the menu cannot
	/// be shown. With DestroyOnSuspend the menu goes away (and the action ends) when another action comes on top.
	/// </summary>
	public class ShowMenuAction : BaseAction
	{
		public const string ASSET_ID_KEY = "asset-id";

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<ShowMenuAction>();

		private string assetId;
		private AssetLoadProxy loadProxy;
		private BaseMenu menu;
		private bool closed;

		/// <summary>
		/// Raised when the menu has been shown and closed.
		/// </summary>
		public event Action OnCompleteSuccess;

		public bool DestroyOnSuspend { get; set; }

		public ShowMenuAction()
		{
			handlesInput = false;
		}

		public override void OnEnter()
		{
			base.OnEnter();

			assetId = stateData.ContainsKey(ASSET_ID_KEY) ? stateData.Get<string>(ASSET_ID_KEY) : null;
			if (string.IsNullOrEmpty(assetId))
			{
				logger.Error("ShowMenuAction needs an '{0}'.", ASSET_ID_KEY);
				Complete();
				return;
			}

			Owner.Container.HideButtons();
			loadProxy = AssetManager.Instance.LoadAssetAsync(assetId, OnMenuLoaded, OnMenuLoadFailed);
		}

		public override void Suspend()
		{
			base.Suspend();

			if (DestroyOnSuspend)
			{
				// The menu goes away without the player closing it: hidden at once, so that its parts let go of their
				// events, but with no OnCompleteSuccess.
				if (menu != null)
				{
					closed = true;
					menu.Hide(true);
				}
				DestroyMenu();
				Complete();
			}
		}

		public override void OnExit()
		{
			DestroyMenu();
			Owner.Container.ShowButtons();
			base.OnExit();
		}

		public override bool HandleBackButton()
		{
			if (menu != null)
			{
				menu.Hide(false);
				return true;
			}

			return false;
		}

		private void OnMenuLoaded(AssetLoadProxy proxy)
		{
			if (proxy != loadProxy || IsCompleted)
			{
				return;
			}

			GameObject menuObject = AssetManager.Instance.Instantiate<GameObject>(assetId);
			menu = menuObject != null ? menuObject.GetComponent<BaseMenu>() : null;
			if (menu == null)
			{
				logger.Error("Asset '{0}' is not a menu.", assetId);
				if (menuObject != null)
				{
					UnityEngine.Object.Destroy(menuObject);
				}
				Complete();
				return;
			}

			menu.transform.SetParent(Owner.Container.transform, false);
			menu.Properties = stateData;
			menu.Init(OnMenuClosed);
			menu.Show();
		}

		private void OnMenuLoadFailed(AssetLoadError error)
		{
			logger.Error("Menu '{0}' could not be loaded.", assetId);
			loadProxy = null;
			Complete();
		}

		private void OnMenuClosed()
		{
			if (closed)
			{
				return;
			}

			closed = true;
			if (OnCompleteSuccess != null)
			{
				OnCompleteSuccess();
			}

			Complete();
		}

		private void DestroyMenu()
		{
			if (menu != null)
			{
				BaseMenu shown = menu;
				menu = null;
				shown.Dispose();
				UnityEngine.Object.Destroy(shown.gameObject);
			}

			if (loadProxy != null)
			{
				AssetManager.Instance.UnloadAssets(loadProxy.LoadId);
				loadProxy = null;
			}
		}
	}
}
