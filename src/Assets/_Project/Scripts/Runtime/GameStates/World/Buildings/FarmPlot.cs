/*
 * Drives one farm plot in the world by pairing a FarmPlotModel with an instantiated
 * FarmPlotVisual, a WorldTimerManager growth timer and a visual state string derived from the
 * model. Owner and Model must be assigned before Init. Init builds the visual, may auto-plant and
 * rush a configured default good on a new plot, and resumes any running growth timer. Planting,
 * harvesting and rushing change the model first, then the timer, then refresh the visual. The
 * timer's completion, or a rush, goes through OnPlotGrown, which clears the timer and raises
 * FarmPlotGrownEvent and a global event.
 */
using System.Collections.Generic;
using Core;
using Kitty.DataModel;
using Kitty.DataModel.Buildings;
using Kitty.Managers;
using Kitty.Timing;
using UnityEngine;

namespace Kitty.GameStates.World.Buildings
{
	public class FarmPlot : MonoBehaviour, System.IDisposable
    {
        /// <summary>
        /// Visual states passed to FarmPlotVisual as the strings in StateToStringMap;
        /// PlotVisualState below derives the current one from the model.
        /// </summary>
        public enum PlotVisualStates
        {
            Empty,
            Seedling,	// Immediately after planting
            Growing,	// After Seedling
            ReadyToHarvest,
            PlantingTutorial,
            CleaningTutorial,
        }

        /// <summary>
        /// Every PlotVisualStates value needs an entry here, since Init and UpdateVisual index this
        /// map directly and a missing key would throw KeyNotFoundException.
        /// </summary>
        public static Dictionary<PlotVisualStates, string> StateToStringMap = new Dictionary<PlotVisualStates, string>()
        {
            { PlotVisualStates.Empty,           "empty"           },
            { PlotVisualStates.Seedling,        "seedling"        },
            { PlotVisualStates.Growing,         "growing"         },
            { PlotVisualStates.ReadyToHarvest,  "readytoharvest"  },
            { PlotVisualStates.PlantingTutorial,"plantingtutorial"  },
            { PlotVisualStates.CleaningTutorial,"cleaningtutorial"  },
        };

        private const int APPROXIMATE_MAX_PLOTS = 20;
        private const int RENDER_ORDER_OFFSET = 1000;

        [SerializeField]
        private int renderOrder;

        private Transform cachedTransform;

		public string PlotId;
        private FarmBuilding owner;
        private FarmPlotVisual visual;
        private Transform cropTransform;
        public Transform Template;
        private FarmPlotModel model;
		/// <summary>
		/// Growth timer for the planted good; its id is mirrored in model.TimerId so DestroyTimer
		/// can find it through the model.
		/// </summary>
		private ITimer timer;

        public System.Action<FarmPlot> FarmPlotPlantedEvent;
        public System.Action<FarmPlot> FarmPlotGrownEvent;
        
        #region Init/Dispose

        /// <summary>
        /// Precondition: Model and Owner are set, because the visual is initialized from
        /// model.GoodId and new plots read owner.FarmBuildingModel.
        /// </summary>
        public void Init(bool enablePlotRenderers)
        {
            if (Template == null)
            {
				// Falls back to the shared farm visual prefab from Resources when no template was
				// assigned.
				Template = Resources.Load<GameObject>("Runtime/Misc/Farm/farm_visual").transform;
            }

            // Deactivate template meshes for farm plots
			var renderers = GetComponentsInChildren<MeshRenderer>();
			// The visual is instantiated after this loop, so only the plot's own meshes are
			// switched off here.
			foreach ( var r in renderers ) r.enabled = false;

            visual = (Instantiate(Template.gameObject) as GameObject).gameObject.GetComponent<FarmPlotVisual>();
            visual.Init(model.GoodId, StateToStringMap[PlotVisualState]);
            visual.transform.SetParent(transform);
			visual.transform.localPosition = Vector3.zero;
            visual.name = "visual";

            // Plots with a lower renderOrder get a larger offset: renderOrder 0 gives (20 - 0) *
            // 1000 = 20000 and renderOrder 3 gives 17000, so each plot sits in its own band of
            // 1000; a renderOrder above 20 makes the offset negative.
            visual.SetRenderSortOffset((APPROXIMATE_MAX_PLOTS - renderOrder) * RENDER_ORDER_OFFSET);

            // Set the visibility of the visual's quads for farm plots
            renderers = visual.GetComponentsInChildren<MeshRenderer>(true);
            foreach (var r in renderers)
            {
                // The true argument above includes inactive children, so the flag reaches every
                // quad of the visual.
                r.enabled = enablePlotRenderers;
            }

            // treatment for new plots; auto-plant and rush if preset
            if (model.IsNew)
            {
                // Config key built from farm id and plot id, e.g. farm "f1" and PlotId "3" give
                // "farmdefaults.f1.plot3"; a missing key yields null and skips auto-planting.
                string propStr = string.Format("farmdefaults.{0}.plot{1}", owner.FarmBuildingModel.Id, PlotId);

                string goodId = gs.data.Data.Opt<string>(KittyDataManager.Config, propStr, null);

                if (!string.IsNullOrEmpty(goodId))
                {
                    // check that the config good is valid for this farm

                    var goodsDef = GoodsManager.GetGoodsDef(goodId);

                    // Only a good whose RequiredBuildingGroup matches this farm's building group
                    // is planted and then rushed in the model; no timer object is created on this
                    // path.
                    if (goodsDef != null && owner.FarmBuildingModel.BuildingDef.GroupId == goodsDef.RequiredBuildingGroup)
                    {
                        model.PlantGood(goodId, true);
                        model.RushGood();
                    }
                }
            }

            // if the plot has a good, resume its growth timer for the remaining time
			if( model.HasGood )
			{
                // Remaining time is BuildTime minus ElapsedTime, e.g. 120 - 45 = 75, which
                // CreateTimer scales to 75000; restart is passed as false.
                CreateTimer(model.BuildTime - model.ElapsedTime, false, OnPlotGrown);
			}

            // Schedules UpdateVisual after one second through DelayedCallController; OnDestroy and
            // PauseVisualTimer cancel this call and ResumeVisualTimer schedules it again.
            DelayedCallController.DelayCall(1f, UpdateVisual, true);
		}

		/// <summary>
		/// Detaches OnPlotGrown from the timer's Complete event and drops the reference; the timer
		/// in WorldTimerManager and model.TimerId are left as they are.
		/// </summary>
		public void Dispose()
		{
			if( timer != null )
			{
				timer.Complete -= OnPlotGrown;
				timer = null;
			}
        }

        public void OnDestroy()
        {
            DelayedCallController.CancelCall(UpdateVisual);
        }

        #endregion

        public void UpdateVisual()
        {
            // Also run from the delayed call, so it returns quietly when the model or the visual
            // is missing.
            if (model == null || visual == null)
            {
                return;
            }

            visual.ChangeState(model.GoodId, StateToStringMap[PlotVisualState]);
        }

        public void Clicked(bool selected)
        {
            visual.Clicked(selected);
        }

        #region State changes

        /// <summary>
        /// With startTimer true the growth timer runs for the full BuildTime and an existing one is
        /// restarted; with false any timer is destroyed and TryStartPlantGoodTimer can start it
        /// later.
        /// </summary>
        public void PlantGood(string goodId, bool startTimer = true)
		{
            if (model == null)
            {
                return;
            }

            model.PlantGood(goodId, startTimer);

            if (startTimer)
            {
                CreateTimer(model.BuildTime, true, OnPlotGrown);
            }
            else
            {
                DestroyTimer();
            }

            // Plot will transition to the Growing state
            UpdateVisual();

            if (FarmPlotPlantedEvent != null)
            {
                FarmPlotPlantedEvent(this);
            }

            AudioManager.PlayAudio("sfx_plant_good");
		}

        /// <summary>
        /// Starts growth only for a plot already in the Growing state with no live timer, such as
        /// one planted with startTimer false; otherwise nothing happens.
        /// </summary>
        public void TryStartPlantGoodTimer()
        {
            if (model == null)
            {
                return;
            }

            if (timer == null && model.PlotState == FarmPlotModel.PlotStates.Growing)
            {
                model.StartPlantGoodTimer();

                CreateTimer(model.BuildTime, true, OnPlotGrown);
            }
        }

        /// <summary>
        /// timerId is not read, which lets RushGood call this directly with null.
        /// </summary>
        private void OnPlotGrown(string timerId)
		{
			DestroyTimer();

            UpdateVisual();
            
            if (FarmPlotGrownEvent != null)
            {
                FarmPlotGrownEvent(this);
            }

            GlobalEventDispatcher.DispatchEvent("FARMING_CROP_GROWN", GoodId);
		}

        /// <summary>
        /// The interval is multiplied by 1000 before use, e.g. 75 becomes 75000. A timer is created
        /// when none exists; otherwise the existing one gets the new interval and is started again
        /// by its id, with restart passed through. The resulting id is stored on the model.
        /// </summary>
        private void CreateTimer(long interval, bool restart, System.Action<string> callback)
        {
            interval *= 1000;

            if (timer == null)
            {
                timer = WorldTimerManager.CreateTimer(interval, callback);
            }
            else
            {
                timer.Interval = interval;
                timer = WorldTimerManager.StartTimer(timer.Id, restart, callback);
            }

            model.TimerId = timer.Id;
        }

        private void DestroyTimer()
        {
            // Destroys by the id stored on the model, so it still reaches the timer after Dispose
            // has dropped the timer reference.
            WorldTimerManager.DestroyTimer(model.TimerId);

            model.TimerId = string.Empty;
			timer = null;
        }

        public void PauseVisualTimer()
        {
            DelayedCallController.CancelCall(UpdateVisual);
        }
        
        public void ResumeVisualTimer()
        {
            DelayedCallController.DelayCall(1f, UpdateVisual, true);
        }

        public void HarvestGood()
        {
            if (model == null)
            {
                return;
            }

            // The model changes before the timer is destroyed so the following UpdateVisual reads
            // the post-harvest state.
            model.HarvestGood();

			DestroyTimer();

			UpdateVisual();

            AudioManager.PlayAudio("sfx_harvest_good");
		}

        public void RushGood()
        {
            if (model == null)
            {
                return;
            }

            // The rushed event goes out first, then the model is rushed and OnPlotGrown runs at
            // once instead of waiting for the timer, destroying it and firing the grown events.
            GlobalEventDispatcher.DispatchEvent("FARMING_CROP_RUSHED", model.GoodId);

            model.RushGood();

            visual.SetRushFXActive(true);

            OnPlotGrown(null);
        }

		#endregion

		#region Helpers

		public FarmBuilding Owner
        {
            get { return owner; }
            set { owner = value; }
        }

		public string GoodId
        {
            get
            {
                // Empty string, not null, when no model is assigned.
                return model == null ? string.Empty : model.GoodId;
            }
        }

        public FarmPlotModel Model
        {
            get
            {
                return model;
            }

            set
            {
                model = value;
            }
        }

        public FarmPlotVisual Visual
        {
            get
            {
                return visual;
            }
        }

        public Transform CachedTransform
        {
            get
            {
                // The Transform is looked up on first access and reused afterwards.
                if (cachedTransform == null)
                {
                    cachedTransform = transform;
                }

                return cachedTransform;
            }
        }

        public PlotVisualStates PlotVisualState
        {
            get
            {
                if (model == null)
                {
                    return PlotVisualStates.Empty;
                }

                switch (model.PlotState)
                {
                    case FarmPlotModel.PlotStates.Invalid:
                        return PlotVisualStates.Empty;

                    case FarmPlotModel.PlotStates.Available:
                        return PlotVisualStates.Empty;

                    case FarmPlotModel.PlotStates.Growing:
                        // Growing splits at half completion: 30 shows Seedling, while 50 and above
                        // shows Growing.
                        return model.CompletionPercentage < 50f ? PlotVisualStates.Seedling : PlotVisualStates.Growing;

                    case FarmPlotModel.PlotStates.ReadyToHarvest:
                        // A ready plot on a Dirty farm shows the cleaning tutorial instead of the
                        // harvest state; this reads owner.Model, so Owner must be set.
                        if (owner.Model.BuildingState == BaseBuildingModel.BuildingStates.Dirty)
                        {
                            return PlotVisualStates.CleaningTutorial;
                        }
                        else
                        {
                            return PlotVisualStates.ReadyToHarvest;
                        }
                }

                // Reached only for PlotStates values not handled above.
                return PlotVisualStates.Empty;
            }
        }
        #endregion
    }
}
