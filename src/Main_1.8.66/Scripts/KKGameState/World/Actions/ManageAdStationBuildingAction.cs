/*
 * Runs when the player opens the ad station. It refreshes the building's availability tracker,
 * then either shows a floating popup at the building and completes at once, or hands the available
 * ad contexts to the offers UI through a global event. With no contexts enabled the popup says
 * coming soon. With contexts enabled but none available now, it says check back later. On the
 * event path the action completes only when the UI calls the passed callback.
 */
using System.Linq;
using Core;
using Kitty.Ads;
using Kitty.GameStates.World.Buildings.AdStation;
using UnityEngine;
using Kitty.Services;
using gs;
using gs.log;
using Kitty.GameStates.WorldViewer.Events;
using Kitty.Utils;

namespace Kitty.GameStates.World.Actions
{
	/// <summary>
	/// Opens the ad station building UI for viewing ad offers.
	/// </summary>
	public class ManageAdStationBuildingAction : ManageBuildingAction
	{
		private AdStationBuilding AdStationBuilding
		{
			// Casts the base building field; attaching this action to any other building type
			// makes this cast throw.
			get { return (AdStationBuilding)building; }
		}

		public override void OnEnter()
		{
			handlesWorldDrag = false;

			base.OnEnter();

			var tracker = AdStationBuilding.AvailabilityTracker;
			if (tracker != null)
			{
				// Refreshing first means the checks below see current availability rather than
				// whatever the last refresh left.
				tracker.Refresh();
			}

			if (tracker == null || !tracker.AnyContextsEnabled)
			{
				ShowComingSoon();
				Complete();
				return;
			}

			// Taken once into an array so the emptiness check and the event carry the same
			// snapshot.
			var contexts = tracker.AvailableContexts.ToArray();
			if (!contexts.Any())
			{
				ShowCheckBackLater();
				Complete();
				return;
			}

			// Complete is passed as the callback, so the action stays active until the offers UI
			// invokes it.
			GlobalEventDispatcher.DispatchEvent(
				"DISPLAY_AD_OFFERS_UI",
				new DisplayAdOffersUIEventArgs(contexts, Complete)
			);
		}

		private void ShowComingSoon()
		{
			ShowPopupText(InvalidActionType.FeatureDisabled, "coming-soon");
		}

		private void ShowCheckBackLater()
		{
			ShowPopupText(InvalidActionType.TemporarilyUnavailable, "ads-no-inventory");
		}

		/// <summary>
		/// Both popups anchor at the building's world position and show text looked up by
		/// localization key.
		/// </summary>
		private void ShowPopupText(InvalidActionType type, string locKey)
		{
			var invalidActionParams = new InvalidActionParams
			{
				Type = type,
				WorldAnchor = building.transform.position,
				FloatingText = LocalizationUtils.Get(locKey)
			};

			WorldUI.Instance.InvalidActionManager.ShowInvalidAction(invalidActionParams);
		}
	}
}
