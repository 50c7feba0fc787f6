/*
 * Drives a farm building made of child FarmPlot components. Init binds each plot to its model from
 * FarmBuildingModel and subscribes to its planted and grown events. Those events keep the building
 * state in step: Working while any plot grows, Idling once none does, and never overriding Dirty.
 * The remaining members query plot states, refresh plot visuals, and clear or fill plots, after
 * which they ask the model to recompute its plot state. As an IGoodsProducer it reports one
 * parallel slot per plot and a serial capacity of one.
 */
using gs;
using gs.log;
using Kitty.DataModel;
using Kitty.Managers;
using UnityEngine;
using BuildingModel = Kitty.DataModel.Buildings;
using Kitty.GameStates.World.UI;
using Kitty.DataModel.Models;
using Kitty.DataModel.Buildings;

namespace Kitty.GameStates.World.Buildings
{
    public class FarmBuilding : BaseBuilding, IGoodsProducer
    {
        private const int FARM_PLOT_RENDER_DEPTH_DELTA = 1000;

        protected static gs.log.Logger logger = LoggerFactory.GetLogger<FarmBuilding>();

        private FarmPlot[] farmPlots;

        public string ProductionGroup { get {return model.GroupId; } }
        /// <summary>
        /// One parallel slot per child plot; Init must have gathered the array before this is read.
        /// </summary>
        public int ParallelCapacity { get { return farmPlots.Length;} }
        public int SerialCapacity { get { return 1;} }
        public bool GoodsAvailableAtStart { get { return false; } }

        public FarmBuilding()
        {
        }

        public override void Init(BuildingModel.BaseBuildingModel model, string buildingType, bool isNewBuilding)
        {
            base.Init(model, buildingType, isNewBuilding);

            // Only plots on active child objects are found, since includeInactive is not passed.
            this.farmPlots = GetComponentsInChildren<FarmPlot>();
            int length = this.farmPlots.Length;

            // True for any state other than Constructed or Constructing, for example a Working or
            // Idling farm being reloaded.
            bool isPlayedOnRelaunch = (model.BuildingState != BuildingModel.BaseBuildingModel.BuildingStates.Constructed) && (model.BuildingState != BuildingModel.BaseBuildingModel.BuildingStates.Constructing);

            for (int i = 0; i < length; i++)
            {
                var currentPlot = this.farmPlots[i];
                currentPlot.Owner = this;

                var plotModel = FarmBuildingModel.GetPlotModelById(currentPlot.PlotId, true);
                currentPlot.Model = (plotModel);
                // The model is assigned before Init so the plot can initialise from it.
                currentPlot.Init(isPlayedOnRelaunch);

                currentPlot.FarmPlotGrownEvent += OnFarmPlotGrown;
                currentPlot.FarmPlotPlantedEvent += OnFarmPlotPlanted;
            }

            // Reconciles a saved state with the plots: a non-Dirty farm with a growing plot
            // becomes Working, a Working farm with nothing growing becomes Idling, and Dirty is
            // left as is.
            if (this.FarmBuildingModel.BuildingState != BaseBuildingModel.BuildingStates.Dirty && IsProducingGoods())
            {
                this.FarmBuildingModel.BuildingState = BaseBuildingModel.BuildingStates.Working;
            }
            else if (this.FarmBuildingModel.BuildingState == BaseBuildingModel.BuildingStates.Working)
            {
                this.FarmBuildingModel.BuildingState = BaseBuildingModel.BuildingStates.Idling;
            }
        }

        public override void Dispose()
        {
            // Unsubscribes before disposing each plot so no later plot event reaches this
            // building.
            foreach (var current in this.farmPlots)
            {
                current.FarmPlotGrownEvent -= OnFarmPlotGrown;
                current.FarmPlotPlantedEvent -= OnFarmPlotPlanted;
                current.Dispose();
            }
        }

        public void UpdatePlotVisuals()
        {
            foreach (var current in this.farmPlots)
            {
                current.UpdateVisual();
            }
        }

        public bool IsGrowing
        {
            get
            {
                foreach (var currentPlot in this.farmPlots)
                {
                    if (currentPlot.Model.PlotState == FarmPlotModel.PlotStates.Growing)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Both this and AllPlotsFull return true for a farm with no plots.
        /// </summary>
        public bool AllPlotsEmpty
        {
            get
            {
                foreach (var currentPlot in this.farmPlots)
                {
                    if (currentPlot.Model.PlotState != FarmPlotModel.PlotStates.Available)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Full means no plot is Available, so Growing and other non-Available states all count as
        /// full.
        /// </summary>
        public bool AllPlotsFull
        {
            get
            {
                foreach (var currentPlot in this.farmPlots)
                {
                    if (currentPlot.Model.PlotState == FarmPlotModel.PlotStates.Available)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public FarmPlot GetPlotById(string id)
        {
            // Returns null for ungathered plots, an empty id or no match; when ids repeat, the
            // first match wins.
            if (this.farmPlots == null || string.IsNullOrEmpty(id))
            {
                return null;
            }
            for (int i = 0; i < this.farmPlots.Length; i++)
            {
                if (this.farmPlots[i].PlotId == id)
                {
                    return this.farmPlots[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Producing goods means at least one plot is in the Growing state.
        /// </summary>
        public override bool IsProducingGoods()
        {
            return this.IsGrowing;
        }

        public override void OnBuildingStateChanged(BuildingModel.BaseBuildingModel model)
        {
            base.OnBuildingStateChanged(model);

            // Guards state changes that arrive before Init has gathered the plots.
            if (this.farmPlots == null)
            {
                return;
            }

            // Visuals are refreshed only on the transition out of Dirty, for example Dirty to
            // Idling; other transitions leave the plots unchanged.
            if (model.PrevBuildingState == BaseBuildingModel.BuildingStates.Dirty && model.BuildingState != BaseBuildingModel.BuildingStates.Dirty && this.farmPlots != null)
            {
                FarmPlot[] array = this.farmPlots;
                for (int i = 0; i < array.Length; i++)
                {
                    FarmPlot currentPlot = array[i];
                    currentPlot.UpdateVisual();
                }
            }
        }

        public FarmBuildingModel FarmBuildingModel
        {
            get
            {
                return this.model as FarmBuildingModel;
            }
        }

        public FarmPlot[] FarmPlots
        {
            get
            {
                return this.farmPlots;
            }
        }

        private void OnFarmPlotPlanted(FarmPlot farmPlot)
        {
            // Any planting moves a non-Dirty farm to Working, whatever its previous state.
            if (this.FarmBuildingModel.BuildingState != BaseBuildingModel.BuildingStates.Dirty)
            {
                this.model.BuildingState = BaseBuildingModel.BuildingStates.Working;
            }
        }

        private void OnFarmPlotGrown(FarmPlot farmPlot)
        {
            // Only the last plot to finish moves the farm to Idling: with two growing plots, the
            // first grown event leaves IsGrowing true and the state unchanged.
            if (!this.IsProducingGoods() && this.FarmBuildingModel.BuildingState != BaseBuildingModel.BuildingStates.Dirty)
            {
                this.FarmBuildingModel.BuildingState = BaseBuildingModel.BuildingStates.Idling;
            }
        }

        private int GetNumPlotsGrowing()
        {
            // Counts plots holding a timer id, which can differ from the count of plots in the
            // Growing state.
            int num = 0;
            FarmPlot[] array = this.farmPlots;
            for (int i = 0; i < array.Length; i++)
            {
                FarmPlot farmPlot = array[i];
                if (!string.IsNullOrEmpty(farmPlot.Model.TimerId))
                {
                    num++;
                }
            }
            return num;
        }

        public void ClearPlots(string cropToClear = null)
        {
            // A null or empty crop clears every plot; otherwise only plots whose GoodId matches
            // are cleared, so 'B' clears two of three plots holding B, B, A. The model's plot
            // state is recomputed only if at least one plot was cleared.
            bool needsStatusUpdate = false;
            for(int i = 0; i < this.FarmPlots.Length; i++)
            {
                if(string.IsNullOrEmpty(cropToClear) || this.FarmPlots[i].Model.GoodId == cropToClear)
                {
                    needsStatusUpdate = true;
                    this.FarmPlots[i].Model.ClearPlot();
                }
            }

            if(needsStatusUpdate)
            {
                this.FarmBuildingModel.UpdatePlotState();
            }
        }

        public void FillPlots(string goodId)
        {
            // An unknown good id logs an error and leaves all plots untouched.
            var goodsDef = GoodsManager.GetGoodsDef(goodId);
            if(goodsDef == null)
            {
                logger.Error("Could not find good with id '{0}'!", goodId);
                return;
            }

            // Every plot is set, including plots already holding a crop, and then the model state
            // is recomputed once.
            for(int i = 0; i < this.FarmPlots.Length; i++)
            {
                this.FarmPlots[i].Model.SetPlot(goodId);
            }
            this.FarmBuildingModel.UpdatePlotState();
        }

        public bool GrowingPlotsHaveSameCrop (out string goodId) 
        {
            // Returns true with the shared good id when all growing plots grow the same good, true
            // with null when none is growing, and false with null at the first mismatch. For
            // example, growing A, A gives true and A; growing A, B gives false.
            goodId = null;
            foreach (FarmPlot farmPlot in this.farmPlots) 
            {
                if(farmPlot.Model.IsGrowing) 
                {
                    if(goodId == null) 
                    {
                        goodId = farmPlot.Model.GoodId;
                    } 
                    else 
                    {
                        if(goodId != farmPlot.Model.GoodId) 
                        {
                            goodId = null;
                            return false;
                        }
                    }
                }
            }
            return true;
        }
    }
}
