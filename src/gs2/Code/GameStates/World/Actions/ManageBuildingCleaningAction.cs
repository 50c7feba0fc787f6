/*
 * Runs the muck-cleaning step for a building. On entry it turns off every collider under the
 * building, saving each collider's previous enabled flag. It then hides parts of the HUD and opens
 * the swipe menu, passing OnBuildingMuckCleared as the menu's callback. Complete is ignored until
 * that callback runs. The callback sets the building to idling, plays a sparkle effect, records
 * tracking, raises a global event and then completes. OnExit restores the saved collider flags and
 * swaps the swipe menu back for the HUD.
 */
using Core;
using Core.AssetManager;
using Kitty.DataModel.Buildings;
using Kitty.Tracking;
using UnityEngine;
using System.Collections.Generic;
using Kitty.Utils;

namespace Kitty.GameStates.World.Actions
{
	public class ManageBuildingCleaningAction : ManageBuildingAction
	{
		private const string BUILDING_CLEANED_PARTICLE_SYSTEM_PATH = "ParticleSystems/FX_SwipeTech_ReadySparkle";
		private const string MUCK_CLEARED_PARTICLE_ANCHOR = "MuckCleanedParticleAnchor";

		/// <summary>
		/// Captured in OnEnter, inactive children included, so OnExit walks the same set it
		/// disabled.
		/// </summary>
		private Collider[] allBuildingColliders;
		/// <summary>
		/// Maps each collider to the enabled flag it had before OnEnter switched it off; OnExit
		/// reads the flags back from here.
		/// </summary>
		private Dictionary<Collider, bool> buildingColliderStates = new Dictionary<Collider, bool>();
		private bool lockUntilAllMuckCleared;

		protected override bool ShouldJiggle { get { return false; } }

		public override void OnEnter()
		{
			base.OnEnter();

			handlesWorldDrag = false;
			handlesQuestProductionSwap = false;

			lockUntilAllMuckCleared = true;

			allBuildingColliders = building.CachedTransform.GetComponentsInChildren<Collider>(true);
			foreach (Collider c in allBuildingColliders)
			{
				buildingColliderStates.Add(c, c.enabled);
				c.enabled = false;
			}

			Owner.Container.HideHud(false, true, true);
			Owner.Container.ShowBuildingSwipeMenu(building, placeableTransform, OnBuildingMuckCleared);
		}

		public override void OnExit()
		{
			base.OnExit();

			foreach (Collider c in allBuildingColliders)
			{
				// Colliders destroyed while the action ran compare equal to null under Unity's
				// overloaded check and are skipped.
				if (c != null)
				{
					c.enabled = buildingColliderStates[c];
				}
			}

			Owner.Container.ShowHud(true, false);
			Owner.Container.HideBuildingSwipeMenu();
		}

		public override void Complete()
		{
			if (lockUntilAllMuckCleared)
			{
				return;
			}

			base.Complete();
		}

		private void OnBuildingMuckCleared()
		{
			building.Model.BuildingState = BaseBuildingModel.BuildingStates.Idling;
			PlayBuildingCleanedEffect();
			ActionTracker.Track(ActionTracker.ConstructPath("buildings", building.Model.BuildingDef.Id, "cleaned"), 1, true);
			// The lock is lifted before calling Complete so that the guard in Complete lets this
			// call through.
			lockUntilAllMuckCleared = false;
			GlobalEventDispatcher.DispatchEvent("BUILDING_MUCK_CLEARED_EVENT", building.Id);
			Complete();
		}

		private void PlayBuildingCleanedEffect()
		{
			GameObject go = ObjectManager.Instantiate(BUILDING_CLEANED_PARTICLE_SYSTEM_PATH);
			if (go == null)
			{
				return;
			}
			
			ParticleSystem particles = go.GetComponent<ParticleSystem>();
			if (particles == null)
			{
				return;
			}

			// Searches children for the named anchor and uses the building root when no such
			// anchor exists.
			Transform dock = TransformUtils.FindTransformWithName(building.CachedTransform, MUCK_CLEARED_PARTICLE_ANCHOR, true);
			if (dock == null)
			{
				dock = building.CachedTransform;
			}
			particles.transform.SetParent(dock, false);
			particles.Play();
		}
	}
}
