/*
 * Lets a visiting player fill a friend's timed-order crate. On entry and on each click, a ray from
 * the last input position picks a crate that must match an active "timed-order" help request of
 * the current VisitState; otherwise the action completes. For a valid crate, a loading panel is
 * loaded once and re-initialized for that crate. Filling completes the help request and the
 * action, and reward doobers appear once the crate's fill animation ends.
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
using Kitty.Utils;

using UnityEngine;

namespace Kitty.GameStates.Visit.Actions
{
    public class VisitManageTimedOrdersBuildingAction : VisitManageBuildingAction
    {
        /// <summary>
        /// When the crate is targeted, the camera focus point is shifted from the crate by this
        /// offset and zoomed to loadingPanelCameraZoom.
        /// </summary>
        private Vector3 loadingPanelCameraOffset = new Vector3(-2.23f, 2.55f, 0);
        private Vector3 loadingPanelOffset = new Vector3(0, 0, 0);
	    private float loadingPanelCameraZoom = 0.4f;

        private float crateTargetCameraDuration;

        /// <summary>
        /// The panel, its asset load and the follower that keeps it beside the crate.
        /// DestroyLoadingPanel clears the first two, while the follower lives on the panel's
        /// GameObject.
        /// </summary>
        NewOrderSystemLoadingPanel loadingPanel;
        AssetLoadProxy loadingPanelLoadProxy;
        AutoFollowPositionUI loadingPanelAutoFollow;

        /// <summary>
        /// The crate picked by the last TryGetHelpableCrate call and the active help request
        /// matched to it; both are used when the order is filled.
        /// </summary>
        WorldTimedOrderCrate crate;
        SocialHelpManager.SocialHelpRequestEntry helpEntry;

	    private TimedOrdersOrderSetModel currentFilledOrderSetModel;

        public VisitManageTimedOrdersBuildingAction()
        {

        }
	
        public override void OnEnter()
        {
            base.OnEnter();

            // The raycast uses the input that opened this action, so a miss, or a crate without a
            // matching request, ends it before anything is loaded.
            if (!TryGetHelpableCrate())
            {
                Complete();
                return;
            }

            crateTargetCameraDuration = WorldCamera.ActiveInstance.DefaultTweenDuration;

            LoadLoadingPanel();
            TargetSelectedCrate(true);

            if (building != null)
                building.ShowSocialHelpAlert(false);
        }

        public override void OnExit()
        {
            base.OnExit();
            // This also unloads the panel asset and drops the load proxy, so a load still in
            // flight is ignored when it finishes.
            DestroyLoadingPanel();

            if (building != null)
                building.ShowSocialHelpAlert(true);
        }

        public override void OnInputEvent(InputEvents inputEvent, InputManager.InputEventInfo inputEventInfo)
        {
            if (!handlesInput)
            {
                return;
            }

            switch (inputEvent)
            {
                case InputEvents.Clicked:
                    // Each click re-picks a crate, and clicking anything that is not a helpable
                    // crate ends the action.
                    if (!TryGetHelpableCrate())
                    {
                        Complete();
                        return;
                    }

                    // With false the camera is not moved; the already loaded panel is then
                    // re-initialized for the newly picked crate.
                    TargetSelectedCrate(false);
                    LoadLoadingPanel();

                    break;
            }

            base.OnInputEvent(inputEvent, inputEventInfo);
        }

        void LoadLoadingPanel()
        {
            if (crate == null)
            {
                return;
            }

            if (loadingPanel == null)
            {
                // The panel is loaded once per action and later calls reuse it. If a second load
                // starts before the first finishes, loadingPanelLoadProxy holds the newer proxy,
                // so the older callback fails the check below and returns.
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

                    loadingPanelAutoFollow = loadingPanel.gameObject.AddMissingComponent<AutoFollowPositionUI>();
                    loadingPanelAutoFollow.WorldSpaceFollowOffset = loadingPanelOffset;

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
            if (crate == null)
            {
                return;
            }
            
            // Re-pointing the follower here moves the panel to whichever crate was picked last.
            loadingPanelAutoFollow.FollowTarget = crate.GetTooltipTarget();

            string fillTokenItemId = GlobalsManager.Get<string>("ft-balloons-item-id");
            // Tokens count only when the system flag is on and the player holds at least one. For
            // example, with the flag on and zero balloons, the panel gets "OnTopNoArrowsNoTrash"
            // and CanBeFilledByToken is false.
            bool fillTokenAvailable = GlobalsManager.Opt<bool>("ft-system-enabled", false) && InventoryManager.InventoryItemCount(fillTokenItemId) > 0;

            loadingPanel.Init(new NewOrderSystemLoadingPanel.OrderRequirements()
                {
                    LoadTarget = crate.gameObject,
                    OrderModel = crate.TimedOrderCargoModel,
                    OrderFilledCallback = OnCrateFilled,
                    DefaultUIState = fillTokenAvailable ? "FillTokenAvailableNoHelpNoRefreshNoArrows" : "OnTopNoArrowsNoTrash",
                    IsVisitingPlayerHelping = true,
                    FillTokenItemId = fillTokenItemId,
                    CanBeFilledByToken = fillTokenAvailable
                });
        }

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

        void TargetSelectedCrate(bool moveCamera)
        {
	        if (crate == null)
	        { 
		        return;
	        }

            if (moveCamera)
            {
                // The focus point is the crate position plus (-2.23, 2.55, 0), at zoom 0.4, over
                // the camera's default tween duration.
                WorldCamera.ActiveInstance.FocusOnTarget(crate.transform.position + loadingPanelCameraOffset, loadingPanelCameraZoom, crateTargetCameraDuration);
            }
        }

        /// <summary>
        /// Returns true only when the ray hits the TimedOrdersBuilding layer, a
        /// WorldTimedOrderCrate sits on the hit object or a parent, the state is a VisitState, and
        /// an active request matches the crate's ids. The crate field is set before the later
        /// checks, so a false result can leave it set.
        /// </summary>
        bool TryGetHelpableCrate()
        {
            Ray ray = WorldCamera.ActiveInstance.Camera.ScreenPointToRay((Vector2)InputManager.Instance.LastPosition);
            RaycastHit raycastHit;
            bool hit = RaycastUtils.TryRaycastLayer(1 << LayerMask.NameToLayer("TimedOrdersBuilding"), ray, out raycastHit);

            if (hit)
            {
                crate = raycastHit.transform.GetComponentInParent<WorldTimedOrderCrate>();
                if (crate == null)
                {
                    return false;
                }

		        var state = KittyGameStateController.Instance.CurrentState as VisitState;
		        if (state == null)
		        {
			        return false;
		        }

                var requestMatches = SocialHelpManager.CheckRequestMatchesRequirements(state.CompletedHelpRequests, "timed-order", crate.TimedOrderCargoModel.OrderSetModel.Id, crate.TimedOrderCargoModel.Id);
            
                string jiggleTypeToPlay;
                // Filled crates play "Jiggle"; unfilled ones play "OpenJiggle" when a completed
                // request matches and "SignJiggle" otherwise. The animation plays even if no
                // active request is found afterwards.
                if (crate.TimedOrderCargoModel.Filled)
                    jiggleTypeToPlay = "Jiggle";
                else if (requestMatches)
                    jiggleTypeToPlay = "OpenJiggle";
                else
                    jiggleTypeToPlay = "SignJiggle";
                    
                crate.PlayAnimation(jiggleTypeToPlay);
                helpEntry = SocialHelpManager.GetRequestEntryMatchingRequirements(state.ActiveHelpRequests, "timed-order", crate.TimedOrderCargoModel.OrderSetModel.Id, crate.TimedOrderCargoModel.Id);
                if (helpEntry == null)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        void OnCrateFilled(GameObject crateGO, List<IDeltaContext> rewardContextsToApply, bool fillTokenUsed)
	    {
            WorldTimedOrderCrate crate = crateGO.GetComponent<WorldTimedOrderCrate>();
            crate.RewardContextsToApply = rewardContextsToApply;

            // The rewards are stored on the crate and spawned by OnCrateFillAnimationComplete once
            // the fill sequence ends.
            crate.FillAnimationCompleteEvent += OnCrateFillAnimationComplete;
            crate.PlayFillSequence();

		    crate.TimedOrderCargoModel.HelperUserId = ServerIdentityManager.ClientIdentity;
		    crate.TimedOrderCargoModel.FilledByToken = fillTokenUsed;

            var state = KittyGameStateController.Instance.CurrentState as VisitState;

            if (state != null)
            {
                state.CompleteSocialHelpRequest(helpEntry);

                // The building's help alert is destroyed when no remaining active request matches
                // "timed-order" with empty set and cargo ids.
                if (!SocialHelpManager.CheckRequestMatchesRequirements(state.ActiveHelpRequests, "timed-order", string.Empty, string.Empty))
                {
                    building.DestroySocialHelpAlert();
                }
            }

            // The action completes right away; the fill animation and the reward doobers finish
            // afterwards through the event handler.
            Complete();
        }

        void OnCrateFillAnimationComplete(WorldTimedOrderCrate crate)
	    {
            crate.FillAnimationCompleteEvent -= OnCrateFillAnimationComplete;

            // Each XP or currency reward gets a doober starting from a randomized point around
            // this UI-space position, and other reward types are skipped.
            Vector3 startPos = DooberManager.WorldSpaceToUISpace(crate.transform.position);

            if (crate.RewardContextsToApply != null)
            {
                foreach (IDeltaContext delta in crate.RewardContextsToApply)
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

                // Clearing the list keeps the same rewards from being spawned twice for this
                // crate.
                crate.RewardContextsToApply.Clear();
            }
	    }
    }
}
