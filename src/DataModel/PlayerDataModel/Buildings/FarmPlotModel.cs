/*
 * Holds one farm plot's persisted state (planted good, growth start timestamp, timer id) in the
 * base model's state dictionary, and mirrors each entry in a cached field that the setters keep in
 * step. Plot state, progress and time left are all derived on read from the start timestamp, the
 * current server time and the good's bonus-modified build time. Planting sets the good and
 * normally stamps the start time. Rushing and SetPlot back-date the start time so the plot reads
 * as ready at once. Harvesting and clearing reset the plot to an empty good and a start time of
 * -1.
 */
using gs.log;
using Kitty.Analytics;
using Kitty.Managers;
using System;
using System.Collections.Generic;

namespace Kitty.DataModel.Buildings
{
	public class FarmPlotModel : BaseModel
	{
		/************************************************************/
		#region CONSTANTS
		/************************************************************/
		
		public const string TIMER_ID_KEY = "timer";
		/// <summary>
		/// Keys for entries in the state dictionary; GoodId and StartTime write through to them,
		/// and CacheGSData and CacheData read them back.
		/// </summary>
		public const string GOOD_ID_KEY = "good";
		public const string START_TIMESTAMP_KEY = "start_ts";
		#endregion



		/************************************************************/
		#region STATIC FIELDS
		/************************************************************/
		
		private static Logger logger = gs.LoggerFactory.GetLogger<FarmPlotModel>();
		#endregion



		/************************************************************/
		#region FIELDS
		/************************************************************/
		
        private string id;
        /// <summary>
        /// In-memory copies of the stored entries, so getters never read the dictionary.
        /// </summary>
        private string cachedGoodId;
        private long cachedStartTimestamp;
        private string cachedTimerId;
		#endregion


		#region ENUMS
		/// <summary>
		/// Invalid is returned only when a good id is set but GoodsManager has no definition for
		/// it.
		/// </summary>
		public enum PlotStates
		{
			Invalid = 0,
			Available,			// Empty
			Growing,
			ReadyToHarvest
		};
		#endregion


		/************************************************************/
		#region DATA PROPERTIES
		/************************************************************/
		
		public string Id
		{
			get { return this.id; }
		}
		
		/// <summary>
		/// Returns whether or not there is a good planted in this plot.
		/// </summary>
		public bool HasGood
		{
			get
			{
                return !String.IsNullOrEmpty(cachedGoodId);
			}
		}

		/// <summary>
		/// Gets the unique identifier for the crop planted in this plot. Null or empty if no crop is planted.
		/// </summary>
		public string GoodId
		{
			get { return this.cachedGoodId; }
            set
            {
                // An unchanged value returns early, so the dictionary is written only on a real
                // change.
                if (this.cachedGoodId == value)
                    return;

                this.cachedGoodId = value;
                this.SetStateProperty(GOOD_ID_KEY, value);
            }
		}
		
		public GoodsDef GoodsDef
		{
            get
            {
                if (String.IsNullOrEmpty(cachedGoodId))
                {
                    return null;
                }
                return GoodsManager.GetGoodsDef(this.cachedGoodId);
            }
		}
		
		public int BuildTime
		{
			get
			{
				// Returns -1 with nothing planted; otherwise the planted good's base build time
				// after the farm bonus.
				if (this.HasGood == false)
					return -1;

				return GetModifiedBuildTime(this.GoodsDef.BaseTimeToBuild);
			}
		}
		
		/// <summary>
		/// Gets the plot's current state.
		/// </summary>
		public PlotStates PlotState
		{
			get
			{
                // Checked in order: no good means Available, an unknown good means Invalid, and
                // otherwise elapsed time decides between Growing and ReadyToHarvest.
                if (String.IsNullOrEmpty(cachedGoodId))
                {
                    return PlotStates.Available;
                }
				
                GoodsDef goodDef = this.GoodsDef;
				if (goodDef == null)
				{
                    logger.Error("Unable to locate goods def for '{0}'.", cachedGoodId);
					return PlotStates.Invalid;
				}
				
				// Ready once elapsed time reaches the build time exactly; at 60000 ms elapsed
				// against a 60000 ms build time the plot is ReadyToHarvest.
				return this.ElapsedTime >= GetModifiedBuildTime(goodDef.BaseTimeToBuild) ? PlotStates.ReadyToHarvest : PlotStates.Growing;
			}
		}

        public long StartTime
        {
            get { return this.cachedStartTimestamp; }
            set
            {
                this.cachedStartTimestamp = value;
                this.SetStateProperty(START_TIMESTAMP_KEY, value);
            }
        }

		/// <summary>
		/// Gets the amount of time, in milliseconds, this plot has been growing.
		/// </summary>
        public long ElapsedTime
        {
            get
            {
                // A paused plot reports zero elapsed time, so it stays Growing whenever its build
                // time is above zero.
                return IsPaused ? 0 : ServerTimestampManager.NowLocalTimestamp - this.cachedStartTimestamp;
            }
        }

		/// <summary>
		/// Gets the total amount of time, in milliseconds, the planted crop takes to grow, or -1 if nothing is planted.
		/// </summary>
		public long GrowTime
		{
			get
			{
                return HasGood ? GetModifiedBuildTime(this.GoodsDef.BaseTimeToBuild) : (long)-1;
			}
		}
		
		public float CompletionPercentage
		{
			get
			{
                // Not clamped. 30000 ms elapsed of 60000 gives 50, and the value passes 100 once
                // the plot is overdue.
                return HasGood ? ((float)this.ElapsedTime / (float)GetModifiedBuildTime(this.GoodsDef.BaseTimeToBuild)) * 100.0f : 0.0f;
			}
		}

        public string TimerId
        {
            get { return this.cachedTimerId; }
            set
            {
                this.cachedTimerId = value;
                // A null or empty id deletes the timer entry rather than storing an empty string.
                if (String.IsNullOrEmpty(this.cachedTimerId))
                {
                    gs.data.Data.Del(this.State, TIMER_ID_KEY);                    
                }
                else
                {
                    gs.data.Data.Set(this.State, TIMER_ID_KEY, this.cachedTimerId);   
                }
            }
        }

		public bool IsNew
		{
            get { return this.isNew; }
		}
		#endregion

		/************************************************************/
		#region HELPER PROPERTIES
		/************************************************************/
		
		public bool IsGrowing
		{
			get
			{
				float completionPercentage = this.CompletionPercentage;
				// True only with a timer id and progress strictly between 0 and 100. A paused plot
				// (0 %) or a finished one (100 % or more) is false.
				return !String.IsNullOrEmpty(this.TimerId) && (completionPercentage > 0.0f && completionPercentage < 100.0f);
			}
		}

		public long GrowTimeLeft
		{
			get
			{
				// Clamped at zero once the plot is overdue; it is also zero when there is no good
				// or no timer id.
				return HasGood && !String.IsNullOrEmpty(this.TimerId) ? Math.Max(GetModifiedBuildTime(this.GoodsDef.BaseTimeToBuild) - this.ElapsedTime, 0) : 0;
			}
		}

		#endregion

		private bool isNew;
        /// <summary>
        /// Held only in memory and never written to the state dictionary, so a newly constructed
        /// model starts unpaused.
        /// </summary>
        private bool paused;

        public FarmPlotModel (string id, Dictionary<string,object> stateData = null)
		{
            this.id = id;
            this.stateData = stateData;

            // No state dictionary means a fresh plot: an empty dictionary is created and the model
            // is flagged as new.
            if (this.stateData == null)
            {
                this.stateData = new Dictionary<string, object>();
                this.isNew = true;
            }

			// Loads only the good id and start timestamp; CacheData is the method that also reads
			// the timer id.
			CacheGSData();
		}

		public void CacheData()
		{
			TryGetStateProperty(TIMER_ID_KEY, out this.cachedTimerId);
			TryGetStateProperty(GOOD_ID_KEY, out this.cachedGoodId);
			TryGetStateProperty(START_TIMESTAMP_KEY, out this.cachedStartTimestamp);
		}


		/// <summary>
		/// Harvest the good and set the plot to the "Empty" state, ready to be replanted.
		/// </summary>
		public void HarvestGood()
		{
			// Any state other than ReadyToHarvest returns without change.
			if (this.PlotState != PlotStates.ReadyToHarvest)
				return;

			this.GoodId = string.Empty;
			// -1 is the start time used for an empty plot, matching ClearPlot.
			this.StartTime = -1;
		}

		public void RushGood()
		{
			// Sets the start time exactly one modified build time in the past, so ElapsedTime
			// equals the build time and PlotState becomes ReadyToHarvest.
			StartTime = ServerTimestampManager.NowLocalTimestamp - GetModifiedBuildTime(this.GoodsDef.BaseTimeToBuild);
		}
		
		public void SetPlot(string goodId)
		{
			// Set the plot immediately to ReadyToHarvest state.
			GoodId = goodId;
			// Example: with now at 1000000 and a 60000 ms build time, the start becomes 940000,
			// elapsed is 60000 and the plot is ready. GoodId must be set first, because GoodsDef
			// reads it.
			StartTime = ServerTimestampManager.NowLocalTimestamp - GetModifiedBuildTime(this.GoodsDef.BaseTimeToBuild);
		}
		
		public void ClearPlot()
		{
			// Clear the plot.
			GoodId = string.Empty;
			StartTime = -1;
		}

        public void PlantGood(string goodId, bool startTimer = true)
        {
            this.GoodId = goodId;
            // With startTimer false, the plot is paused and StartTime is left untouched until
            // StartPlantGoodTimer stamps it and unpauses.
            this.paused = !startTimer;
            
            if (startTimer)
            {
                StartPlantGoodTimer();
            }
        }

        public void StartPlantGoodTimer()
        {
            this.StartTime = ServerTimestampManager.NowLocalTimestamp;
            this.paused = false;
        }

        protected override void CacheGSData()
        {
            base.CacheGSData();

            TryGetStateProperty(GOOD_ID_KEY, out this.cachedGoodId);
            TryGetStateProperty(START_TIMESTAMP_KEY, out this.cachedStartTimestamp);
        }

		public int GetModifiedBuildTime(int baseBuildTime)
		{
            // The base time is passed through the kitten bonus under this key, and the bonus
            // manager returns the result ceiled.
            return KittenBonusManager.GetCeiledBonusModifiedItemValue(baseBuildTime, "kitten-bonus-prod-farm-tree");
		}

        public bool IsPaused
        {
            get { return paused; }
        }
	}
}
