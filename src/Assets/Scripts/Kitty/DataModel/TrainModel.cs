/*
 * Keeps a train of delivery orders in sync with a game-state dictionary. TrainModel caches the
 * train's request/reward state and a list of car models, and each property setter writes its value
 * back into the state under fixed keys. Cars come either from config-style data through
 * CreateStateData, which gives them new GUID ids and sequential display indices, or from saved
 * state through the constructor's CacheGSData. That path drops invalid car entries, gives missing
 * reward goods in the reward phase, and renumbers cars by display index. Both paths end in
 * ValidateTrainCarModels, which trims the train to five cars, adds a default order when none
 * remain, and corrects mismatched train-state and car-flag combinations. TrainCarModel extends
 * BaseOrderModel, which uses the same cache-and-persist pattern for per-order fields, and adds a
 * reward good, a collected flag and a reference back to its train.
 */
using System;
using System.Collections.Generic;

namespace Kitty.DataModel
{
    /// <summary>
    /// Holds one train's state dictionary through BaseModel, plus caches of its state and cars;
    /// reads go to the caches, and setters update both the cache and the state.
    /// </summary>
    public class TrainModel : BaseModel
	{
		public const string STATE_PATH = "trains";
		public const string CONFIG_PATH = "world.trains";
		public const string TRAIN_STATE_KEY = "trainstate";
		public const string TRAIN_CARS_KEY = "traincars";
		/// <summary>
		/// Format pattern for the path of one car inside the train's state, so car id "abc" gives
		/// "traincars.abc"; it is used when deleting single cars.
		/// </summary>
		public const string TRAIN_CARS_FULL_PATH_KEY = "traincars.{0}";

        public enum TrainStates{REQUEST, REWARD}

        private string id;
        private TrainStates cachedTrainState;
        private bool cachedHelpRequested;
        /// <summary>
        /// Holds the cars in display order after CacheGSData. CreateTrainCarModel appends here, so
        /// every created car joins this list until an assignment to TrainCarModels replaces it.
        /// </summary>
        private List<TrainCarModel> cachedTrainCarModels = new List<TrainCarModel>();

        /// <summary>
        /// With null state nothing is cached and the car list stays empty; otherwise the saved
        /// state is read straight away.
        /// </summary>
        public TrainModel(string id, IDictionary<string,object> state)
		{
			this.id = id;
            stateData = state;

            if(stateData != null)
            {
                CacheGSData();
            }
		}

        /// <summary>
        /// Builds fresh state from config-style data: trainState is optional and defaults to
        /// REQUEST, while trainCarsData must be present. Invalid entries are skipped, and display
        /// indices count only the kept entries, so [valid, invalid, valid] yields 0 and 1.
        /// </summary>
        public void CreateStateData(Dictionary<string, object> trainData)
        {
            TrainState = trainData.ContainsKey("trainState") ? (TrainStates)trainData["trainState"] : TrainStates.REQUEST;
            var trainCarDatas = gs.data.Data.Get<List<Dictionary<string,object>>>(trainData, "trainCarsData");

            List<TrainCarModel> carModels = new List<TrainCarModel>();
            int carIndex = 0;
            foreach (var trainCarData in trainCarDatas)
            {
                if (!IsTrainCarDataValid(trainCarData))
                    continue;

                // Writes into the caller's dictionary, and Dictionary.Add throws if an entry
                // already has a displayIndex key.
                trainCarData.Add("displayIndex", carIndex);

                string key = Guid.NewGuid().ToString();
                // Each car gets a new GUID id and the object from gs.data.Data.Obj() as its
                // backing state, which CreateStateData then fills from the entry.
                var carModel = CreateTrainCarModel(key, (Dictionary<string, object>)gs.data.Data.Obj());
                carModels.Add(carModel);
                carModel.CreateStateData(trainCarData);
                carIndex++;
            }

            // The setter replaces the list and rewrites the whole traincars entry, keyed by car
            // id, before validation runs on the new list.
            TrainCarModels = carModels;
            ValidateTrainCarModels();
        }

        /// <summary>
        /// Loads the cached train state and cars from saved state, then normalizes them. The train
        /// state is cached before the loop because car creation checks TrainState.
        /// </summary>
        protected override void CacheGSData()
        {
            base.CacheGSData();

            int tmp;
            TryGetStateProperty(TRAIN_STATE_KEY, out tmp);
            cachedTrainState = (TrainStates)tmp;

            Dictionary<string,object> trainCarData;
            var trainCarDictFound = TryGetStateProperty(TRAIN_CARS_KEY, out trainCarData);

            if(trainCarDictFound)
            {
                List<string> invalidTrainCarKeys = null;
                foreach(var pair in trainCarData)
                {
                    if(IsTrainCarDataValid(pair.Value as Dictionary<string,object>))
                    {
                        var carModel = CreateTrainCarModel(pair.Key, pair.Value as Dictionary<string, object>);

                        // Cars loaded in the reward phase without a reward good get a random one
                        // here, so they have something to collect.
                        if(TrainState == TrainStates.REWARD && string.IsNullOrEmpty(carModel.RewardId))
                            carModel.CreateGoodsRewardData();
                    }
                    else
                    {
                        if (invalidTrainCarKeys == null)
                            invalidTrainCarKeys = new List<string>();

                        // Invalid keys are gathered here and deleted after the loop, so the
                        // dictionary is not changed while it is being enumerated.
                        invalidTrainCarKeys.Add(string.Format(TRAIN_CARS_FULL_PATH_KEY, pair.Key));
                    }
                }

                if(invalidTrainCarKeys != null)
                {
                    foreach(var key in invalidTrainCarKeys)
                    {
                        gs.data.Data.Del(State, key);
                    }
                }
            }

            // Validation runs before sorting, so when there are more than five cars, the ones
            // trimmed are those first in load order, not those with the lowest display indices.
            ValidateTrainCarModels();
            // Cars without a stored index carry -1 and sort first. The renumbering below then
            // closes the gaps: indices 3, -1 and 1 sort as -1, 1, 3 and become 0, 1, 2.
            cachedTrainCarModels.Sort((a, b) => { return a.DisplayIndex.CompareTo(b.DisplayIndex); });

            int i = 0;
            foreach (var trainCarModel in cachedTrainCarModels)
            {
                trainCarModel.DisplayIndex = i;
                i++;
            }
        }

        /// <summary>
        /// Enforces the train's size and flag consistency; callers run it after the car list is
        /// built.
        /// </summary>
        private void ValidateTrainCarModels()
        {
            // Removes each extra car from both the state and the cached list without going through
            // the TrainCarModels setter, so the remaining cars' entries stay in place.
            while(TrainCarModels.Count > 5)
            {
                var key = string.Format(TRAIN_CARS_FULL_PATH_KEY, TrainCarModels[0].Id);
                gs.data.Data.Del(State, key);
                cachedTrainCarModels.RemoveAt(0);
            }

            // An empty train gets one car built from UntimedOrdersManager's single-order data for
            // this train's definition. CreateTrainCarModel adds the car, and the setter then
            // stores exactly that one-car list.
            if(TrainCarModels.Count == 0)
            {
                var model = Kitty.Managers.UntimedOrdersManager.GetSingleOrderRequirementsAndRewardData(TrainDef.Id);
                var car = CreateTrainCarModel(Guid.NewGuid().ToString(), (Dictionary<string, object>)gs.data.Data.Obj());
                car.CreateStateData(model);
                TrainCarModels = new List<TrainCarModel>(){ car };
            }

            // A reward phase with no filled cars goes back to REQUEST. This branch is checked
            // first because AllRewardsAccepted is also true when no car is filled. Otherwise, a
            // fully collected reward phase marks the first car's reward as not collected, and a
            // request phase with every car filled unfills the first car, so REQUEST with 3 of 3
            // filled leaves 2 of 3.
            if(cachedTrainState == TrainStates.REWARD && FilledCarCount == 0)
            {
                TrainState = TrainStates.REQUEST;
            }
            else if(cachedTrainState == TrainStates.REWARD && AllRewardsAccepted)
            {
                TrainCarModels[0].RewardCollected = false;
            }
            else if(cachedTrainState == TrainStates.REQUEST && FilledCarCount == TrainCarModels.Count)
            {
                TrainCarModels[0].Filled = false;
            }
        }

        /// <summary>
        /// A car with a non-empty cooldown timer id is valid whatever else it holds. Otherwise it
        /// needs a required good plus a positive count, coin reward and XP reward, so count 5, coin
        /// 10 and xp 0 is rejected.
        /// </summary>
        public bool IsTrainCarDataValid(Dictionary<string,object> trainCarData)
        {
            if(!string.IsNullOrEmpty(gs.data.Data.Opt<string>(trainCarData, "cooldowntimerid", null)))
                return true;
            
            if(string.IsNullOrEmpty(gs.data.Data.Opt<string>(trainCarData, "requiredgood", null)))
                return false;

            if(gs.data.Data.Opt<int>(trainCarData, "requiredgoodcount", 0) <= 0)
                return false;

            if(gs.data.Data.Opt<int>(trainCarData, "coinreward", 0) <= 0)
                return false;

            if(gs.data.Data.Opt<int>(trainCarData, "xpreward", 0) <= 0)
                return false;

            return true;
        }

        /// <summary>
        /// Binds the given dictionary as the car's state, caches its fields and appends the car to
        /// cachedTrainCarModels. Callers that collect cars in their own list still get this append.
        /// </summary>
        private TrainCarModel CreateTrainCarModel(string id, Dictionary<string, object> data)
        {
            var trainCar = new TrainCarModel(this, id);
            trainCar.SetAndCacheGSData(data);

            cachedTrainCarModels.Add(trainCar);

            return trainCar;
        }

        /// <summary>
        /// Overwrites every car's reward good with a new random pick, including cars that already
        /// had one.
        /// </summary>
        public void CreateTrainCarGoodsRewardData()
        {
            foreach(var car in cachedTrainCarModels)
            {
                car.CreateGoodsRewardData();
            }
        }

		public string Id
		{
			get
			{
				return id;
			}
		}

        /// <summary>
        /// Persisted as the enum's int value, which CacheGSData casts back.
        /// </summary>
        public TrainStates TrainState
        {
            get
            {
                return cachedTrainState;
            }
            set
            {
                cachedTrainState = value;
                SetStateProperty(TRAIN_STATE_KEY, (int)cachedTrainState);
            }
        }

        public List<TrainCarModel> TrainCarModels
        {
            get
            {
                return cachedTrainCarModels;
            }
            // Cars with the same id collapse to one dictionary entry, and the last one wins. The
            // old traincars entry is deleted before the new dictionary is stored, so the stored
            // entry holds only the listed cars.
            set
            {
                cachedTrainCarModels = value;
                var dict = new Dictionary<string, object>();

                foreach(var carModel in cachedTrainCarModels)
                {
                    dict[carModel.Id] = carModel.State;
                }

                gs.data.Data.Del(State, TRAIN_CARS_KEY);
                SetStateProperty(TRAIN_CARS_KEY, dict);
            }
        }

        public int TrainSize
        {
            get
            {
                return cachedTrainCarModels.Count;
            }
        }

        /// <summary>
        /// True for an empty train, since no car can fail the check.
        /// </summary>
        public bool Filled
        {
            get
            {
                foreach(var carModel in cachedTrainCarModels)
                {
                    if(!carModel.Filled)
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Both the number of cars that asked for help and the number that got a helper must stay
        /// below the untimed-order limit. With a limit of 2, one request and one helper still allow
        /// more, while two requests do not. Without that help definition, help is never allowed.
        /// </summary>
        public bool CanRequestHelp
        {
            get
            {
                var helpDef = Kitty.Managers.SocialHelpManager.GetSocialHelpDef("untimed-order");
                if( helpDef == null )
                    return false;

                var helpRequestCount = 0;
                var helperCount = 0;

                foreach(var carModel in cachedTrainCarModels)
                {
                    if(!string.IsNullOrEmpty(carModel.HelperUserId))
                        helperCount++;

                    if(carModel.HelpRequested)
                        helpRequestCount++;
                }

                return helpRequestCount < helpDef.MaxRequestsPerOrderSet && helperCount < helpDef.MaxRequestsPerOrderSet;
            }
        }

        public int FilledCarCount
        {
            get
            {
                var filledCount = 0;
                foreach(var carModel in cachedTrainCarModels)
                {
                    if(carModel.Filled)
                        filledCount++;
                }

                return filledCount;
            }
        }

        /// <summary>
        /// Unfilled cars are ignored, so a train with no filled cars counts as all accepted.
        /// </summary>
        public bool AllRewardsAccepted
        {
            get
            {
                foreach(var car in cachedTrainCarModels)
                {
                    if(!car.RewardCollected && car.Filled)
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Looked up from UntimedOrdersManager by train id on each access, not cached.
        /// </summary>
        public TrainDef TrainDef
        {
            get
            {
                return Kitty.Managers.UntimedOrdersManager.GetTrainDef(id);
            }
        }

        /// <summary>
        /// One order slot in a train: the BaseOrderModel fields plus a reward good id and a
        /// collected flag, with a reference back to the owning train for tracking codes and index
        /// lookup.
        /// </summary>
        public class TrainCarModel : BaseOrderModel
        {
            public const string REWARD_ID_KEY = "rewardid";
            public const string REWARD_COLLECTED_KEY = "rewardcollected";

            string id;
            private TrainModel trainModel;
            private string cachedRewardId;
            private bool cachedRewardCollected;

            private string indexOrderInParentTrain;

            public TrainCarModel(TrainModel trainModel, string id)
            {
                this.trainModel = trainModel;
                this.id = id;
            }

            /// <summary>
            /// The base class fills the order fields first. The reward id and collected flag are
            /// optional in the data and default to null and false.
            /// </summary>
            public override void CreateStateData(object trainCarData)
            {
                base.CreateStateData(trainCarData);
                RewardId = gs.data.Data.Opt<string>(trainCarData, REWARD_ID_KEY, null);
                RewardCollected = gs.data.Data.Opt<bool>(trainCarData, REWARD_COLLECTED_KEY, false);

                HelperUserId = null;
            }

            protected override void CacheGSData()
            {
                base.CacheGSData();
                // A stored null and a missing reward id both cache as null.
                cachedRewardId = gs.data.Data.Opt<string>(State, REWARD_ID_KEY, null);
                TryGetStateProperty(REWARD_COLLECTED_KEY, out cachedRewardCollected);
            }

            /// <summary>
            /// Returns a snapshot of the order and reward fields under their state keys. The
            /// cooldown timer, help fields and display index are not included.
            /// </summary>
            public Dictionary<string, object> ToStateDictionary()
            {
                var dict = new Dictionary<string, object>();
                dict.Add(REQUIRED_GOOD_KEY, RequiredGoodId);
                dict.Add(REQUIRED_GOOD_COUNT_KEY, RequiredGoodCount);
                dict.Add(XP_REWARD_KEY, XpReward);
                dict.Add(COIN_REWARD_KEY, CoinReward);
                dict.Add(REWARD_ID_KEY, RewardId);
                dict.Add(REWARD_COLLECTED_KEY, RewardCollected);
                dict.Add(FILLED_KEY, Filled);

                return dict;
            }

            public void CreateGoodsRewardData()
            {
                RewardId = Kitty.Managers.UntimedOrdersManager.GetRandomRewardGood();
            }

            public TrainModel TrainModel
            {
                get
                {
                    return trainModel;
                }
            }

            public string Id
            {
                get
                {
                    return id;
                }
            }

            public string RewardId
            {
                get
                {
                    return cachedRewardId;
                }
                set
                {
                    // Only a changed value is written, so assigning the current id leaves the
                    // state untouched.
                    if (value != cachedRewardId)
                    {
                        cachedRewardId = value;
                        SetStateProperty(REWARD_ID_KEY, cachedRewardId);
                    }
                }
            }

            public bool RewardCollected
            {
                get
                {
                    return cachedRewardCollected;
                }
                set
                {
                    cachedRewardCollected = value;
                    SetStateProperty(REWARD_COLLECTED_KEY, cachedRewardCollected);
                }
            }

            /// <summary>
            /// Builds a two-part code from the train number and the car's 1-based position, each
            /// padded to two digits, so "train_3" with the car at index 0 gives "03_01". int.Parse
            /// throws if the id without "train_" is not an integer.
            /// </summary>
            public string GetTrackingSource()
            {
                string splitTrain;
                int trainNumber = int.Parse(trainModel.Id.Replace("train_",string.Empty));
                splitTrain = trainNumber.ToString("D2");
                string splitOrder = (trainModel.TrainCarModels.IndexOf(this) + 1).ToString("D2");
                
                return string.Format("{0}_{1}" , splitTrain, splitOrder);
            }

            public string IndexOrderInParentTrain
            {
                get
                {
                    // Computed on first read and then kept, so later reordering of the train's
                    // cars does not change it. A car not in the list caches "-1".
                    if(string.IsNullOrEmpty(indexOrderInParentTrain))
                    {
                        indexOrderInParentTrain = TrainModel.TrainCarModels.IndexOf(this).ToString();
                    }
                    return indexOrderInParentTrain;
                }
            }
        }
    }

    /// <summary>
    /// Order fields shared by order models; each is cached in a field, and its setter writes it to
    /// the state dictionary under its key constant.
    /// </summary>
    public class BaseOrderModel : BaseModel
    {
        public const string REQUIRED_GOOD_KEY = "requiredgood";
        public const string REQUIRED_GOOD_COUNT_KEY = "requiredgoodcount";
        public const string XP_REWARD_KEY = "xpreward";
        public const string COIN_REWARD_KEY = "coinreward";
        public const string FILLED_KEY = "filled";
        public const string COOLDOWN_TIMER_ID_KEY = "cooldowntimerid";
        public const string HELP_REQUESTED_KEY = "helprequested";
        public const string HELPER_USER_ID_KEY = "helperuserid";
        public const string DISPLAY_INDEX = "displayIndex";

        protected string cachedRequiredGood;
        protected int cachedRequiredGoodCount;
        protected int cachedXpReward;
        protected int cachedCoinReward;
        protected bool cachedFilled;
        protected string cachedCooldownTimerId;
        protected bool cachedHelpRequested;
        protected string cachedHelperUserId;
        protected int cachedDisplayIndex;

        public BaseOrderModel() : base(){}
        /// <summary>
        /// Binds an existing dictionary as the state; with null nothing is cached and the fields
        /// keep their defaults.
        /// </summary>
        public void SetAndCacheGSData(IDictionary<string, object> state)
        {
            stateData = state;

            if(stateData != null)
            {
                CacheGSData();
            }
        }

        protected override void CacheGSData()
        {
            base.CacheGSData();
            TryGetStateProperty(REQUIRED_GOOD_KEY, out cachedRequiredGood);
            TryGetStateProperty(REQUIRED_GOOD_COUNT_KEY, out cachedRequiredGoodCount);
            TryGetStateProperty(XP_REWARD_KEY, out cachedXpReward);
            TryGetStateProperty(COIN_REWARD_KEY, out cachedCoinReward);
            TryGetStateProperty(FILLED_KEY, out cachedFilled);
            TryGetStateProperty(COOLDOWN_TIMER_ID_KEY, out cachedCooldownTimerId);
            TryGetStateProperty(HELP_REQUESTED_KEY, out cachedHelpRequested);
            TryGetStateProperty(HELPER_USER_ID_KEY, out cachedHelperUserId);
            // A missing display index is stored as -1, so such cars sort ahead of indexed ones in
            // TrainModel.
            var indexFound = TryGetStateProperty(DISPLAY_INDEX, out cachedDisplayIndex);
            if (!indexFound)
            {
                cachedDisplayIndex = -1;
            }
        }

        /// <summary>
        /// The good, count and both rewards are read with Get, so the data must contain them, while
        /// filled and display index are optional. The help fields and FilledByToken are reset, so a
        /// recreated order starts without help.
        /// </summary>
        public virtual void CreateStateData(object orderData)
        {
            RequiredGoodId = gs.data.Data.Get<string>(orderData, REQUIRED_GOOD_KEY);
            RequiredGoodCount = gs.data.Data.Get<int>(orderData, REQUIRED_GOOD_COUNT_KEY);
            XpReward = gs.data.Data.Get<int>(orderData, XP_REWARD_KEY);
            CoinReward = gs.data.Data.Get<int>(orderData, COIN_REWARD_KEY);
            Filled = gs.data.Data.Opt<bool>(orderData, FILLED_KEY, false);
            DisplayIndex = gs.data.Data.Opt<int>(orderData, DISPLAY_INDEX, -1);

            HelpRequested = false;
            HelperUserId = null;
            FilledByToken = false;
        }

        public string RequiredGoodId
        {
            get
            {
                return cachedRequiredGood;
            }
            set
            {
                cachedRequiredGood = value;
                SetStateProperty(REQUIRED_GOOD_KEY, cachedRequiredGood);
            }
        }

        public int RequiredGoodCount
        {
            get
            {
                return cachedRequiredGoodCount;
            }
            set
            {
                cachedRequiredGoodCount = value;
                SetStateProperty(REQUIRED_GOOD_COUNT_KEY, cachedRequiredGoodCount);
            }
        }

        public int XpReward
        {
            get
            {
                return cachedXpReward;
            }
            set
            {
                cachedXpReward = value;
                SetStateProperty(XP_REWARD_KEY, cachedXpReward);
            }
        }

        public int CoinReward
        {
            get
            {
                return cachedCoinReward;
            }
            set
            {
                cachedCoinReward = value;
                SetStateProperty(COIN_REWARD_KEY, cachedCoinReward);
            }
        }

        public bool Filled
        {
            get
            {
                return cachedFilled;
            }
            set
            {
                cachedFilled = value;
                SetStateProperty(FILLED_KEY, cachedFilled);
            }
        }

        public string CooldownTimerId
        {
            get
            {
                return cachedCooldownTimerId;
            }
            set
            {
                cachedCooldownTimerId = value;

                // Null or empty removes the key instead of storing an empty value; HelperUserId
                // follows the same rule.
                if(string.IsNullOrEmpty(cachedCooldownTimerId))
                {
                    gs.data.Data.Del(State, COOLDOWN_TIMER_ID_KEY);
                }
                else
                {
                    SetStateProperty(COOLDOWN_TIMER_ID_KEY, cachedCooldownTimerId);
                }
            }
        }

        // Order Social Help Extension
        public bool HelpRequested
        {
            get
            {
                return cachedHelpRequested;
            }
            set
            {
                cachedHelpRequested = value;
                SetStateProperty(HELP_REQUESTED_KEY, cachedHelpRequested);
            }
        }

        public string HelperUserId
        {
            get
            {
                return cachedHelperUserId;
            }
            set
            {
                cachedHelperUserId = value;

                if(string.IsNullOrEmpty(cachedHelperUserId))
                {
                    gs.data.Data.Del(State, HELPER_USER_ID_KEY);
                }
                else
                {
                    SetStateProperty(HELPER_USER_ID_KEY, cachedHelperUserId);
                }
            }
        }

        public int DisplayIndex
        {
            get
            {
                return cachedDisplayIndex;
            }
            set
            {
                cachedDisplayIndex = value;
                SetStateProperty(DISPLAY_INDEX, cachedDisplayIndex);
            }
        }

        /// <summary>
        /// Held only in memory and never written to the state dictionary; CreateStateData clears
        /// it.
        /// </summary>
        public bool FilledByToken { get; set; }
    }
}
