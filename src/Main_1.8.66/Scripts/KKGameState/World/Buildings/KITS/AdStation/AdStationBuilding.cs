/*
 * A building that tracks ad availability and reflects it in its animator. Init builds an
 * AdAvailabilityTracker from the ad service and the contexts parsed from the placeable's instance
 * data, subscribes to its Refreshed event, and refreshes once. Each Refreshed event recomputes the
 * highlight flag. Dispose unsubscribes and releases the tracker. The management action reads
 * AvailabilityTracker to decide what the player sees.
 */
using System;
using System.Linq;
using Kitty.Ads;
using Kitty.DataModel.Buildings;
using Kitty.Managers;
using Kitty.Services;

namespace Kitty.GameStates.World.Buildings.AdStation
{
	/// <summary>
	/// Generally handles the visual states associated with the building and keeps an eye on ad available states.
	/// </summary>
	public class AdStationBuilding : BaseBuilding, IDisposable
	{
		/// <summary>
		/// Instance-data key holding the list of ad context definitions.
		/// </summary>
		private const string AD_CONTEXTS_INSTANCE_DATA_KEY = "ads";
		private const string AVAILABLE_ANIM_PARAM_NAME = "AdsAvailable";

		/// <summary>
		/// Only ad types listed here can turn the highlight on; the list holds just rewarded video.
		/// </summary>
		private static readonly AdType[] HIGHTLIGHT_AD_TYPES = new []
		{
			AdType.RewardedVideo,
		};

		public override bool IsLevelLocked
		{
			// Level locking applies only while some ad context is enabled; with none enabled this
			// is always false.
			get { return AvailabilityTracker.AnyContextsEnabled && base.IsLevelLocked; }
		}

		public AdAvailabilityTracker AvailabilityTracker { get; private set; }

		/// <summary>
		/// Builds a new array on each read, turning each instance-data entry, cast to a dictionary,
		/// into an AdContext; a missing placeable, model or key yields an empty array.
		/// </summary>
		private AdContext[] AdContexts
		{
			get
			{
				if (placeable != null && placeable.PlaceableModel != null)
				{
					System.Collections.Generic.IList<object> contextDefs;
					var instanceDataHasAdContext = placeable.PlaceableModel.TryGetInstanceData(
						AD_CONTEXTS_INSTANCE_DATA_KEY,
						out contextDefs
					);

					if (instanceDataHasAdContext)
					{
						return contextDefs.Select(x => new AdContext(x as System.Collections.Generic.IDictionary<string, object>)).ToArray();

					}
				}
				return new AdContext[0];
			}
		}

		private bool Highlighted
		{
			// Write-only; sets the AdsAvailable animator parameter on the placeable.
			set { placeable.SetAnimatorViewState(AVAILABLE_ANIM_PARAM_NAME, value); }
		}

		public override void Init(BaseBuildingModel model, string buildingType, bool isNewBuilding)
		{
			base.Init(model, buildingType, isNewBuilding);

			// The tracker receives the contexts read at this point, after base initialization.
			AvailabilityTracker = new AdAvailabilityTracker(KittyServices.Ads, AdContexts);
			AvailabilityTracker.Refreshed += OnAvailabilityTrackerRefreshed;
			// Subscribing before this first refresh lets its Refreshed event, if raised, set the
			// initial highlight.
			AvailabilityTracker.Refresh();
		}

		public override void Dispose()
		{
			base.Dispose();

			if (AvailabilityTracker != null)
			{
				AvailabilityTracker.Refreshed -= OnAvailabilityTrackerRefreshed;
				AvailabilityTracker.Dispose();
				AvailabilityTracker = null;
			}
		}

		/// <summary>
		/// A level-locked building is never highlighted. Otherwise it lights when any context is
		/// Available and of a listed type. For example, one Available rewarded-video context lights
		/// it, while Available contexts of other types alone do not.
		/// </summary>
		private void Refresh()
		{
			if (IsLevelLocked)
			{
				Highlighted = false;
				return;
			}

			var availabilities = AvailabilityTracker.ContextAvailabilities;
			Highlighted = availabilities
				.Any(kvp => kvp.Value == AdAvailableResult.Available &&
				            HIGHTLIGHT_AD_TYPES.Contains(kvp.Key.Type)
				);
		}

		private void OnAvailabilityTrackerRefreshed(object sender, EventArgs e)
		{
			Refresh();
		}
	}
}
