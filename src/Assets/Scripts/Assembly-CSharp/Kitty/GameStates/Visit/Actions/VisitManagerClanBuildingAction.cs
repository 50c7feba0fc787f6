/*
 * When the managed building is the racetrack during a VisitState, looks for the host's "comp" help
 * request. If the host's current competition task has the id in the request's MajorEntry, it loads
 * and shows the competition help menu; every other case completes at once. With the menu shown,
 * the action completes when the menu finishes hiding or when the asset load fails. OnExit disposes
 * and destroys any menu it created and clears the stored state.
 */
using Core;
using Core.AssetManager;
using Kitty.GameStates.World;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using Kitty.Social;
using Kitty.Social.Competitions;
using Kitty.UI;
using System;
using System.Linq;
using UnityEngine;

namespace Kitty.GameStates.Visit.Actions
{
	public class VisitManagerClanBuildingAction : VisitManageBuildingAction
	{
		private VisitState visitState;
        private SocialHelpManager.SocialHelpRequestEntry compHelpEntry;
        private Task playerTask;
        private AssetLoadProxy helpUILoadProxy;
        private CompHelpUI helpUI;

		public VisitManagerClanBuildingAction() : base()
		{
		}

		public override void OnEnter()
        {
            base.OnEnter();

            if (building.Id == "racetrack")
            {
                visitState = KittyGameStateController.Instance.CurrentState as VisitState;
                if (visitState != null)
                {
                    // Only the first request of type "comp" is used.
                    compHelpEntry = visitState.ActiveHelpRequests.FirstOrDefault(x => x.Type == "comp");
                    if (compHelpEntry != null)
                    {
                        playerTask = CompetitionDataManager.Instance.GetTaskForPlayer(compHelpEntry.UserId);
                        // A request whose MajorEntry differs from the host's current task id is
                        // skipped and the action completes.
                        if (playerTask != null && playerTask.Id == compHelpEntry.MajorEntry)
                        {
                            // The load is asynchronous; the stored proxy lets ShowHelpMenu tell
                            // whether the action is still running when the asset arrives.
                            helpUILoadProxy = AssetManager.Instance.LoadAssetAsync("SocialCompetitionHelpUI", ShowHelpMenu, OnHelpMenuLoadError, false);
                        }
                        else
                        {
                            Complete();
                        }
                    }
                    else
                    {
                        Complete();
                    }
                }
            }
            else
            {
                Complete();
            }
        }

        public override void OnExit()
        {
            visitState = null;
            compHelpEntry = null;
            playerTask = null;
            // Once this is cleared, a load that finishes late makes ShowHelpMenu return without
            // creating a menu.
            helpUILoadProxy = null;
            if(helpUI != null)
            {
                helpUI.Dispose();
                UnityEngine.Object.Destroy(helpUI.gameObject);
            }
            base.OnExit();
        }

        private void ShowHelpMenu(AssetLoadProxy proxy)
        {
            if (helpUILoadProxy == null)
            {
                return;
            }
            helpUI = AssetManager.Instance.Instantiate<GameObject>("SocialCompetitionHelpUI").GetComponent<CompHelpUI>();
            helpUI.transform.SetParent(WorldViewerUI.Instance.transform, false);
            // The building's alert-removal callback goes to the menu, which calls it after a fill
            // attempt.
            helpUI.Show(playerTask, visitState.HostPlayerId, new Action(building.DestroySocialHelpAlert));
            // The menu runs this in OnHideComplete, so the action completes when the menu finishes
            // hiding.
            helpUI.callbacksToCallOnHidden += new Action(Complete);
        }

        private void OnHelpMenuLoadError(AssetLoadError loadError)
        {
            // The alert is removed on load failure as well, and the action completes.
            building.DestroySocialHelpAlert();
            Complete();
        }
    }
}
