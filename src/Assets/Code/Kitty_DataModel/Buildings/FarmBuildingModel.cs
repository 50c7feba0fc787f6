/*
 * Keeps one FarmPlotModel per plot id, each backed by the dictionary under "plots.<id>" in the
 * building state, and lists the goods the building can produce in display order. Plot lookups
 * search an in-memory cache first and create plots on demand. Each creation writes every cached
 * plot's state back into the building state.
 */
namespace Kitty.DataModel.Buildings {
    using System.Collections.Generic;
    using gs.log;
    using gs.data;
    using Kitty.Managers;
    using Core;

    public class FarmBuildingModel : BaseBuildingModel
    {
        public const string FARMPLOTS_KEY = "plots";


        /// <summary>
        /// Holds only plots made through CreatePlot during this instance's life. GetPlotModelById
        /// searches this list and never the stored state.
        /// </summary>
        List<FarmPlotModel> cachedFarmPlotModels = new List<FarmPlotModel>();
        /// <summary>
        /// Null until HarvestableGoodsIds is first read.
        /// </summary>
        List<string> harvestableGoodsIds;

        public FarmBuildingModel (string id, IDictionary<string, object> stateData) : base (id, stateData)
        {
        }

        protected override void CacheGSData()
        {
            base.CacheGSData();
        }       

        #region FarmPlots
        string GetPlotKey(string plotId)
        {
            return FARMPLOTS_KEY + "." + plotId;
        }

        /// <summary>
        /// Reuses any data already stored at plots.&lt;plotId&gt;, so a plot saved earlier keeps
        /// its state. It then caches the new model and writes all plot states back. It does not
        /// check the cache itself, so GetPlotModelById is the path that avoids duplicates.
        /// </summary>
        public FarmPlotModel CreatePlot(string plotId)
        {
            var plotData = Data.Opt<Dictionary<string, object>>(State, GetPlotKey(plotId));

            FarmPlotModel farmPlotModel = new FarmPlotModel(plotId, plotData);
            cachedFarmPlotModels.Add(farmPlotModel);

            UpdatePlotState();
            return farmPlotModel;
        }

        /// <summary>
        /// Writes each cached plot's State under plots.&lt;id&gt;. Calling it after CreatePlot
        /// places the new plot's data in the building state straight away.
        /// </summary>
        public void UpdatePlotState()
        {
            foreach(FarmPlotModel model in cachedFarmPlotModels)
            {
                SetStateProperty(FARMPLOTS_KEY + "." + model.Id, model.State);
            }
        }

        /// <summary>
        /// With createIfMissing left true, an uncached id is created through CreatePlot, so null
        /// comes back only when the caller passes false.
        /// </summary>
        public FarmPlotModel GetPlotModelById(string plotId, bool createIfMissing = true)
        {
            FarmPlotModel returnValue = cachedFarmPlotModels.Find((item) => { return item.Id == plotId; });

            //If it is found, return it
            if (returnValue != null)
            {
                return returnValue;
            }

            //If it shouldn't be created, exit
            if (!createIfMissing)
            {
                return null;
            }

            //If we make it this far, it needs to be created.
            returnValue = CreatePlot(plotId);

            return returnValue;
        }
        #endregion



        public List<string> HarvestableGoodsIds 
        { 
            get 
            {
                // Built on first read and then kept for the life of this instance, so later
                // changes to the producible goods are not seen here.
                if (harvestableGoodsIds == null)
                {
                    //Want to cache this once per instance, because DESIGN DATA IS SUBJECT TO CHANGE!!!
                    var harvestableGoods = BuildingManager.GetProducableGoodsForBuilding(cachedBuildingDefId);
                    harvestableGoodsIds = new List<string>(harvestableGoods.Keys);

                    //Sort by the goods display index
                    harvestableGoodsIds.Sort((a, b) => 
                    { 
                        GoodsDef goodsA = harvestableGoods[a];
                        GoodsDef goodsB = harvestableGoods[b];

                        return goodsA.DisplayIndex.CompareTo(goodsB.DisplayIndex);
                    });
                }

                return harvestableGoodsIds;
            }
        }
    }
}
