/*
 * Lets a visiting player fill a train car for a friend. The car and its help request come from
 * state data. The action turns off the base building focus and building selection, focuses the
 * camera on the car's crate and loads a loading panel, completing at once if no car was given.
 * Filling the order completes the help request and the action, and reward doobers appear when the
 * crate's fill animation ends.
 */
using System;
using System.Collections.Generic;

using Core;
using Core.AssetManager;


using Kitty.DataModel;
using Kitty.GameStates.World;
using Kitty.GameStates.World.Buildings;
using Kitty.GameStates.World.Doobers;
using Kitty.Managers;

using UnityEngine;

namespace Kitty.GameStates.Visit.Actions
{
    public class VisitManageTrainStationBuildingAction : VisitManageBuildingAction
    {
        /// <summary>
        /// This offset is applied once to the panel's position after loading; no follower keeps the
        /// panel beside the car.
        /// </summary>
        private Vector3 loadingPanelOffset = new Vector3(0, 0.4f);

        WorldTrainCar trainCar;
        SocialHelpManager.SocialHelpRequestEntry helpEntry;
        NewOrderSystemLoadingPanel loadingPanel;
        AssetLoadProxy loadingPanelLoadProxy;

        private float carTargetCameraDuration;

        public VisitManageTrainStationBuildingAction()
        {
           
        }

        public override void OnEnter()
        {
            // These are set before base.OnEnter so the base skips focusing on the building, though
            // a "focusCameraOnBuilding" entry in state data still overrides the flag.
            focusCameraOnBuilding = false;
            handlesBuildingSelection = false;

            base.OnEnter();

            carTargetCameraDuration = WorldCamera.ActiveInstance.DefaultTweenDuration;

            trainCar = stateData.Get<WorldTrainCar>("trainCar");
            // helpEntry is not checked here; it is passed as is to CompleteSocialHelpRequest when
            // the car is filled.
            helpEntry = stateData.Get<SocialHelpManager.SocialHelpRequestEntry>("helpEntry");

            if(trainCar == null)
            {
                Complete();
                return;
            }

            TargetTrainCar();
            LoadLoadingPanel();

            // The help alert is hidden while the panel is open and shown again in OnExit.
            if(building != null)
                building.ShowSocialHelpAlert(false);
        }

        public override void OnExit()
        {
            base.OnExit();
            DestroyLoadingPanel();

            trainCar = null;

            if(building != null)
                building.ShowSocialHelpAlert(true);
        }

        void TargetTrainCar()
        {
	        if (trainCar == null)
	        { 
		        return;
	        }

	        // The camera focuses on the car's crate rather than the car itself, passing -1f as the
	        // zoom argument, over the default tween duration.
	        WorldCamera.ActiveInstance.FocusOnTarget(trainCar.Crate.transform.position, -1f, carTargetCameraDuration);
        }

        void LoadLoadingPanel()
        {
            if (trainCar == null)
            {
                return;
            }

            if(loadingPanel == null)
            {
                // The panel is loaded once. The callback returns early if the proxy is null or no
                // longer the stored one, as happens after DestroyLoadingPanel.
                loadingPanelLoadProxy = AssetManager.Instance.LoadAssetAsync(NewOrderSystemLoadingPanel.ASSET_ID, (loadProxy) =>
                {
                    if (loadProxy == null || loadProxy != loadingPanelLoadProxy)
                    {
                        return;
                    }

                    loadingPanel = AssetManager.Instance.Instantiate<GameObject>(NewOrderSystemLoadingPanel.ASSET_ID).GetComponent<NewOrderSystemLoadingPanel>();
                    loadingPanel.CachedTransform.SetParent(WorldViewerUI.Instance.transform, false);

                    var uiPos = loadingPanel.CachedTransform.position + loadingPanelOffset;
                    loadingPanel.CachedTransform.position = uiPos;

                    InitializeLoadingPanel();
                });
            }
            else
            {
                InitializeLoadingPanel();
            }
        }

        void InitializeLoadingPanel()
        {
            // Train tokens use their own item id. They are usable only when the system flag is on
            // and at least one is held, which also picks the panel's default UI state.
            string fillTokenItemId = GlobalsManager.Get<string>("ft-trains-item-id");
            bool fillTokenAvailable = GlobalsManager.Opt<bool>("ft-system-enabled", false) && InventoryManager.InventoryItemCount(fillTokenItemId) > 0;

            loadingPanel.Init(new NewOrderSystemLoadingPanel.OrderRequirements()
            {
                LoadTarget = trainCar.gameObject,
                OrderModel = trainCar.TrainCarModel,
                OrderFilledCallback = OnTrainCarFilled,
                DefaultUIState = fillTokenAvailable ? "FillTokenAvailableNoHelpNoRefreshNoArrows" : "OnTopNoArrowsNoTrash",
                IsVisitingPlayerHelping = true,
                FillTokenItemId = fillTokenItemId,
                CanBeFilledByToken = fillTokenAvailable
            });

            // This event is raised after every panel initialization, including reuse of an
            // existing panel.
            GlobalEventDispatcher.DispatchEvent("UNTIMED_ORDER_PANEL_INIT");
        }

        /// <summary>
        /// Destroys the panel and unloads its asset; clearing the proxy makes any pending load
        /// callback return early.
        /// </summary>
        void DestroyLoadingPanel()
        {
            if (loadingPanel != null)
            {
                loadingPanel.Dispose();
                UnityEngine.Object.Destroy(loadingPanel.gameObject);
                loadingPanel = null;
            }

            if (loadingPanelLoadProxy != null)
            {
                AssetManager.Instance.UnloadAssets(loadingPanelLoadProxy.LoadId);
                loadingPanelLoadProxy = null;
            }
        }

        void OnTrainCarFilled(GameObject trainCarGO, List<IDeltaContext> rewardContextsToApply, bool fillTokenUsed)
        {
            WorldTrainCar tc = trainCarGO.GetComponent<WorldTrainCar>();
            tc.RewardContextsToApply = rewardContextsToApply;

            // The fill event is raised on the crate but passes the WorldTrainCar, whose stored
            // rewards the handler spawns.
            tc.Crate.FillAnimationCompleteEvent += OnTrainCarFillAnimationComplete;
            tc.Crate.PlayFillSequence();

            tc.TrainCarModel.FilledByToken = fillTokenUsed;

            var state = KittyGameStateController.Instance.CurrentState as VisitState;

            if(state != null)
            {
                // Unlike the help request check below, the helper id here is set only when the
                // current state is a VisitState.
                tc.TrainCarModel.HelperUserId = ServerIdentityManager.ClientIdentity;
                state.CompleteSocialHelpRequest(helpEntry);

                // The building's help alert is destroyed when no remaining active request matches
                // "untimed-order" with empty ids.
                if(!SocialHelpManager.CheckRequestMatchesRequirements(state.ActiveHelpRequests, "untimed-order", string.Empty, string.Empty))
                {
                    building.DestroySocialHelpAlert();
                }
            }

            // The action completes without waiting for the fill animation.
            Complete();
        }

        void OnTrainCarFillAnimationComplete(WorldTrainCar trainCar)
        {
            trainCar.Crate.FillAnimationCompleteEvent -= OnTrainCarFillAnimationComplete;

            // XP and currency rewards each get a doober from a randomized point around this
            // UI-space position, and other types are skipped. The list is cleared afterwards so
            // nothing spawns twice.
            Vector3 startPos = DooberManager.WorldSpaceToUISpace(trainCar.Crate.transform.position);

            if (trainCar.RewardContextsToApply != null)
            {
                foreach (IDeltaContext delta in trainCar.RewardContextsToApply)
                {
                    if (delta is XpDeltaContext)
                    {
                        DooberManager.Instance.AddXPDoober(new DooberParams()
                        {
                            Context = delta,
                            Icon = "xp-icon",
                            StartPosUIWorldSpace = DooberManager.RandomizeUIStartPoint(startPos),
                        });
                    }
                    else if (delta is CurrencyDeltaContext)
                    {
                        DooberManager.Instance.AddSoftCurrencyDoober(new DooberParams()
                        {
                            Context = delta,
                            Icon = "soft-currency-icon",
                            StartPosUIWorldSpace = DooberManager.RandomizeUIStartPoint(startPos),
                        });
                    }
                }

                trainCar.RewardContextsToApply.Clear();
            }
        }
    }
}
