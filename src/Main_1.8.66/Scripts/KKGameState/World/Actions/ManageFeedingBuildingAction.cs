/*
 * Drives the feeding screen for one chosen building. OnEnter hides the HUD and takes the building
 * id either from state data or from a cat selector; OnBuildingChosen then shows a loading panel
 * and makes sure the additive FeedingUI scene is loaded. With the scene present, the feeding menu
 * asset loads asynchronously and is instantiated under the container. The menu is wired to its
 * Completed and FishingOpened events and shown with a bonus built from the building id. Completion
 * or a load error ends the action. OnExit runs Dispose to release the menu, asset and panel, then
 * restores the HUD. Opening fishing hands control to a FishingAction.
 */
using Core.AssetManager;
using gs;
using gs.log;
using UnityEngine;
using Kitty.GameStates.World.UI.Feeding.CatSelector;
using System;
using gs.util;
using gs.data;
using UnityEngine.SceneManagement;
using Core;
using Kitty.DataModel;
using Kitty.GameStates.World.UI.Feeding.Main;
using Kitty.Managers;

namespace Kitty.GameStates.World.Actions
{
	public class ManageFeedingBuildingAction : ManageBuildingAction
	{
		private static readonly gs.log.Logger logger = LoggerFactory.GetLogger<ManageFeedingBuildingAction>();

		/// <summary>
		/// Building whose bonus the menu shows; both entry paths set it before OnBuildingChosen
		/// runs.
		/// </summary>
		private string centerOnBuildingId;

		private FeedingMenu feedingView2D;
		/// <summary>
		/// Proxy of the loaded menu asset; Dispose unloads the asset by its LoadId.
		/// </summary>
		private AssetLoadProxy uiAssetProxy;
		/// <summary>
		/// Handle for the loading panel shown while the scene and menu asset load; disposing it
		/// ends the panel.
		/// </summary>
		private IDisposable loadingPanelHandle;

		public ManageFeedingBuildingAction()
		{
		}

		/// <summary>
		/// Events are unhooked before the menu is disposed and destroyed, so no handler reaches
		/// this action afterwards; each field is nulled so a repeated Dispose skips it.
		/// </summary>
		public override void Dispose()
		{
			if (feedingView2D != null)
			{
				feedingView2D.Completed -= OnCompleted;
				feedingView2D.FishingOpened -= OnFishingOpened;
				feedingView2D.Dispose();
				GameObject.Destroy(feedingView2D.gameObject);
				feedingView2D = null;
			}

			if (uiAssetProxy != null)
			{
				AssetManager.Instance.UnloadAssets(uiAssetProxy.LoadId);
				uiAssetProxy = null;
			}

			if (loadingPanelHandle != null)
			{
				loadingPanelHandle.Dispose();
				loadingPanelHandle = null;
			}
		}

		public override void OnEnter()
		{
			base.OnEnter();

			// The HUD stays hidden for the whole feeding flow and is shown again in OnExit.
			Owner.Container.HideHud(true, true, true);

			//Check to see if we're opening from a building
			if (stateData.ContainsKey("centerOnBuildingId"))
			{
				// Opening from a building skips cat selection and goes straight to loading.
				centerOnBuildingId = stateData.Get<string>("centerOnBuildingId");
				OnBuildingChosen();
			}
			else
			{
				// Without a building id the player picks a cat; cancelling completes the action,
				// otherwise the selection's building id is used.
				CatSelectorMenu.SelectCat((CatSelectorMenu.SelectionResult result) =>
				{
					if (result.Canceled)
					{
						Complete();
						return;
					}

					centerOnBuildingId = result.Building.Id;
					OnBuildingChosen();
				});
			}
		}

		public override void OnExit()
		{
			Dispose();
			Owner.Container.ShowHud(true, false);

			base.OnExit();
		}

		private void OnBuildingChosen()
		{
			// The panel stays up until the menu asset has loaded or failed.
			loadingPanelHandle = Owner.Container.ShowLoadingPanel();

			// An already loaded FeedingUI scene is reused; otherwise it loads additively and
			// OnSceneLoaded continues the flow.
			if (SceneManager.GetSceneByName("FeedingUI").isLoaded)
			{
				FeedingSceneLoaded();
			}
			else
			{
				SceneManager.sceneLoaded += OnSceneLoaded;
				SceneManager.LoadSceneAsync("FeedingUI", LoadSceneMode.Additive);
			}
		}

		private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
		{
			// sceneLoaded fires for every scene, so the handler filters by name and unsubscribes
			// only when FeedingUI arrives.
			if (scene.name == "FeedingUI")
			{
				SceneManager.sceneLoaded -= OnSceneLoaded;
				FeedingSceneLoaded();
			}
		}

		private void FeedingSceneLoaded()
		{
			AssetManager.Instance.LoadAssetAsync(
				FeedingMenu.ASSET_ID,
				proxy =>
				{
					OnFeedingMenuLoaded(proxy);
				},
				(err) =>
				{
					// On failure the panel is closed and the action ends without a menu.
					logger.Error("Unable to load feeding menu: {0}", err);
					loadingPanelHandle.Dispose();

					Complete();
				});
		}

		private void OnFeedingMenuLoaded(AssetLoadProxy proxy)
		{
			loadingPanelHandle.Dispose();

			uiAssetProxy = proxy;

			GameObject feedingUIGo = AssetManager.Instance.Instantiate<GameObject>(FeedingMenu.ASSET_ID);
			feedingView2D = feedingUIGo.GetComponent<FeedingMenu>();
			feedingView2D.transform.SetParent(Owner.Container.transform, false);

			// Looked up only after the FeedingUI scene has loaded; the menu is initialized with
			// the first FeedingMenuScene found.
			FeedingMenuScene scene = GameObject.FindObjectOfType<FeedingMenuScene>();

			// Handlers are attached before Init and Show so events raised during those calls are
			// caught.
			feedingView2D.Completed += OnCompleted;
			feedingView2D.FishingOpened += OnFishingOpened;
			feedingView2D.Init(scene);

			feedingView2D.BonusVO = new BuildingBonusVO(centerOnBuildingId);

			feedingView2D.Show();
		}

		private void OnCompleted(object sender, EventArgs e)
		{
			Complete();
		}

		private void OnFishingOpened(object sender, EventArgs e)
		{
			PropertyContainer container = new PropertyContainer(
				"building", BuildingManager.FishingBuilding,
				"focusCameraOnBuilding", false);

			// Hands control to a FishingAction for the fishing building with camera focusing
			// turned off.
			HandleChangeAction(new FishingAction(), container);
		}
	}
}
