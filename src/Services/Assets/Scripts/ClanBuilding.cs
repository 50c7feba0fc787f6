/*
 * Drives the clan buildings, the clubhouse and racetrack, each of which has a dilapidated and a
 * repaired id. Init first settles the dilapidated-versus-repaired pair, then subscribes to five
 * clan competition events and computes both the action alert and the State_Working animator flag
 * from CompetitionDataManager. HandleEvent ignores which event arrived and re-runs both checks, so
 * the building's display is always rebuilt from the data manager's current state rather than from
 * the event payload. Dispose hides any alert and unsubscribes before the base dispose runs.
 */
using Core;
using gs.log;
using Kitty.DataModel.Buildings;
using Kitty.GameStates;
using Kitty.GameStates.World;
using Kitty.Managers;
using Kitty.Social;
using Kitty.Social.Competitions;
using UnityEngine;


namespace Kitty.GameStates.World.Buildings
{
	public class ClanBuilding : BaseBuilding, IEventHandler
	{
		/// <summary>
		/// ShowAlert and HideAlert act only when this flag changes, so repeated refreshes neither
		/// stack alerts nor hide one twice.
		/// </summary>
		private bool currentlyShowing;

		protected override Vector3 SocialHelpAlertOffset
		{
			get
			{
				// Places the social help alert 6 units above the building's origin on the y axis.
				return new Vector3(0.0f, 6.0f, 0.0f);
			}
		}

		public const string CLUBHOUSE_DILAPIDATED_ID = "clubhouse-dilapidated";
		public const string CLUBHOUSE_ID = "clubhouse";
		public const string RACETRACK_DILAPIDATED_ID = "racetrack-dilapidated";
		public const string RACETRACK_ID = "racetrack";
		private const string ALERT_FOLLOW_ANCHOR_OBJECT_NAME = "alertAnchor";
		private GameObject anchorObjectForAlert = null;

		/// <summary>
		/// Inits instance of BaseBuilding 
		/// </summary>		
		public override void Init(BaseBuildingModel model, string buildingType, bool isNewBuilding)
		{
			base.Init(model, buildingType, isNewBuilding);

			// BaseBuilding is a Unity object, so the lookup result works as a bool. A dilapidated
			// racetrack that initialises while a clubhouse exists repairs itself and returns
			// before subscribing, so it never handles competition events.
			if(this.Id == ClanBuilding.RACETRACK_DILAPIDATED_ID
				&& BuildingManager.GetBuilding(ClanBuilding.CLUBHOUSE_ID))
			{
				// If you already have clubhouse, that means you came here after having
				// race track built. Let's not display the "dilapidated" buildings.
				this.OnBuildingRepaired();
				return;
			}

			// A clubhouse repairs any dilapidated racetrack, covering the case where the racetrack
			// was loaded before it.
			if(this.Id == ClanBuilding.CLUBHOUSE_ID)
			{
				this.TryRepairRacetrack();
			}

			GlobalEventDispatcher.Subscribe("CLAN_COMP_MANAGER_RELOADED", this);
			GlobalEventDispatcher.Subscribe("CLAN_COMP_COMPETITION_STARTED", this);
			GlobalEventDispatcher.Subscribe("CLAN_COMP_COMPETITION_UPDATED", this);
			GlobalEventDispatcher.Subscribe("CLAN_COMP_COMPETITION_ENDED", this);
			GlobalEventDispatcher.Subscribe("CLAN_COMP_OPT_OUT_STATE_CHANGE", this);

			this.CheckShouldShowActionAlert();
			this.UpdateBuildingAnimationState();

			// Only the repaired racetrack sets up competition social help, after the alert and
			// animation checks have run.
			if(this.Id == ClanBuilding.RACETRACK_ID)
			{
				SetupSocialHelp("comp");
			}
		}

		/// <summary>
		/// Disposes a single instance of a BaseBuilding
		/// </summary>
		public override void Dispose()
		{
			this.HideAlert();

			GlobalEventDispatcher.Unsubscribe("CLAN_COMP_OPT_OUT_STATE_CHANGE", this);
			GlobalEventDispatcher.Unsubscribe("CLAN_COMP_COMPETITION_ENDED", this);
			GlobalEventDispatcher.Unsubscribe("CLAN_COMP_COMPETITION_UPDATED", this);
			GlobalEventDispatcher.Unsubscribe("CLAN_COMP_COMPETITION_STARTED", this);
			GlobalEventDispatcher.Unsubscribe("CLAN_COMP_MANAGER_RELOADED", this);

			base.Dispose();
		}

		public override void OnBuildingRepaired(string timerId = null)
		{
			if(this.Id == ClanBuilding.CLUBHOUSE_DILAPIDATED_ID)
			{
				// Possibility that race track was repaired BEFORE the clubhouse. 
				this.TryRepairRacetrack();
			}

			// The racetrack repair happens before this building's own base repair.
			base.OnBuildingRepaired(timerId);
		}

		private void TryRepairRacetrack()
		{
			// When no building is registered under the dilapidated racetrack id, nothing happens.
			BaseBuilding racetrack = BuildingManager.GetBuilding(ClanBuilding.RACETRACK_DILAPIDATED_ID);
			if(racetrack != null)
			{
				racetrack.OnBuildingRepaired(null);
			}
		}

		private void CheckShouldShowActionAlert()
		{
			// all other buildings in the system should show competition alert.

			if(this.model.GroupId == CLUBHOUSE_ID)
			{
				return;
			}

			// These early returns leave currentlyShowing and any alert already up unchanged; only
			// the opt-out branch below hides.
			if( !SocialGate.ClanFeatureUnlocked || !SocialGate.ClanCompFeatureEnabled )
			{
				return;
			}

			if( !(KittyGameStateController.Instance.CurrentState is WorldState) )
			{
				return;
			}

			CompetitionDataManager cdm = CompetitionDataManager.Instance;
			if( !cdm.IsLoaded )
			{
				return;
			}

			if(!cdm.ShouldShowPlayerNotifications)
			{
				// player opted out, do not show action.
				this.HideAlert();
				return;
			}

			// Rewards waiting after the end take priority over the started or ready checks.
			if( cdm.CompetitionEnded && cdm.ClientRewardsReady )
			{
				// Show opportunity to collect rewards.
				this.ShowAlert();
			}
			else
			{
				Task startedTask = cdm.StartedTask;
				// Example: a competition has started. With no started task and the bonus task
				// incomplete, the alert shows. With a started task that has expired, the alert
				// also shows. With a started task that is live, or with no task but the bonus
				// complete and nothing expired, it hides.
				if( cdm.CompetitionStarted || cdm.CompetitionReady )
				{
					if( startedTask == null && !cdm.BonusTaskComplete )
					{
						// Task not started and bonus task not complete
						this.ShowAlert();
					}
					else if( cdm.StartedTaskIsExpired )
					{
						// Task failed, encourage reroll
						this.ShowAlert();
					}
					else
					{
						this.HideAlert();
					}
				}
				else
				{
					this.HideAlert();
				}
			}
		}
			
		private void UpdateBuildingAnimationState()
		{
			if(this.model.GroupId == CLUBHOUSE_ID)
			{
				return;
			}

			// This gate uses ClanFeatureUIUnlocked, not the two flags the alert check uses.
			if( !SocialGate.ClanFeatureUIUnlocked )
			{
				return;
			}

			if( !(KittyGameStateController.Instance.CurrentState is WorldState) )
			{
				return;
			}

			CompetitionDataManager cdm = CompetitionDataManager.Instance;
			// The flag is true only for a participating client while the competition is ready,
			// started, or ended with rewards ready. Any other case that passes the gates writes
			// false.
			if( cdm.IsLoaded && cdm.IsClientParticipating )
			{
				if( cdm.CompetitionReady || cdm.CompetitionStarted || ( cdm.CompetitionEnded && cdm.ClientRewardsReady ) )
				{
					this.placeable.Animator.SetBool("State_Working", true);
					return;
				}
			}

			this.placeable.Animator.SetBool("State_Working", false);
		}

		private void ShowAlert()
		{
			// The same null id is passed when hiding, so the show and hide refer to the same
			// alert.
			string alertId = null;

			if( !this.currentlyShowing )
			{
				// Save the anchor so we don't have to do a search after showing the socialHelp.
				if(this.anchorObjectForAlert == null)
				{
					// The anchor search result is cached. If no child named alertAnchor exists,
					// the field stays null and the search repeats on the next show.
					Transform alertAnchor = TransformUtils.FindTransformWithName(this.transform, ClanBuilding.ALERT_FOLLOW_ANCHOR_OBJECT_NAME);
					if(alertAnchor != null)
					{
						this.anchorObjectForAlert = alertAnchor.gameObject;
					}
				}

				// Falls back to the building's own GameObject when no anchor child was found.
				this.ShowBuildingAlert(this.anchorObjectForAlert == null ? this.gameObject : this.anchorObjectForAlert, Vector3.zero, true, alertId);
				this.currentlyShowing = true;
			}
		}

		private void HideAlert()
		{
			if( this.currentlyShowing )
			{
				string alertId = null;

				this.HideBuildingAlert(alertId);

				this.currentlyShowing = false;
			}
		}

		/// <summary>
		/// Both the event type and the event data are ignored.
		/// </summary>
		public void HandleEvent(string eventType, object eventData)
		{
			this.CheckShouldShowActionAlert();
			this.UpdateBuildingAnimationState();
		}
	}
}
