/*
 * Generates and tracks goods requests for trains, keeping all state in static fields. LoadDefs
 * reads the order curve, order settings and train ids from config. LoadView then binds to the
 * world state, rebuilds TrainModels from saved data or creates those whose unlock conditions are
 * met, and subscribes to XP changes; UnloadView and Dispose undo this. Each car's required good
 * comes from an OrderRequest shaped by a level-based curve, and its rewards come from loot tables
 * named in globals. A per-train blacklist of goods still being requested keeps one train's cars
 * from asking for the same good; LoadDefs must run before LoadView.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using gs.data;
using gs.log;

using UnityEngine;

using Core.Types;
using Core.Types.Graphs;
using Core.Utils;

using Kitty.Orders;
using Kitty.Orders.Types;
using Kitty.Services;

using Random = UnityEngine.Random;
using Kitty.DataModel;
using Kitty.GameStates.World;

namespace Kitty.Managers
{
    /// <summary>
    /// Every member is static, so one set of defs, models and blacklists is shared by all callers
    /// until Dispose.
    /// </summary>
    public class UntimedOrdersManager
    {
        private static Logger logger = gs.LoggerFactory.GetLogger("Kitty.Managers.UntimedOrdersManager");

        public const string TRAIN_1 = "train_1";
        public const string TRAIN_2 = "train_2";
        public const string TRAIN_3 = "train_3";

        public const int MAX_TRAIN_CARS = 5;

        public const string UNTIMED_ORDERS_CURVE_PATH = "untimedorderscurve";
        public const string UNTIMED_ORDER_REWARDS_PATH = "untimedorderrewardscurve";
        public const string ORDER_SETTINGS_PATH = "ordersettings.untimedorders";

        /// <summary>
        /// Returned by GetRewardLootCount when no loot table id or loot item is found; the XP and
        /// soft currency callers pass no defaultCount, so they get this constant's value too.
        /// </summary>
        public const int DEFAULT_REWARD_GOOD_QUANTITY = 1;
        public const int DEFAULT_REWARD_SOFT_CURRENCY_QUANTITY = 1;
        public const int DEFAULT_REWARD_XP_QUANTITY = 1;

        public const string REWARD_LOOT_TABLE_GOODS_GLOBALS_KEY = "trains-reward-table-goods";
        public const string REWARD_LOOT_TABLE_SOFT_CURRENCY_GLOBALS_KEY = "trains-reward-table-soft";
        public const string REWARD_LOOT_TABLE_XP_GLOBALS_KEY = "trains-reward-table-xp";

        /// <summary>
        /// Set by LoadDefs and read by InterpolatedCurveEntryValue, both through its constructor
        /// argument and directly through this field.
        /// </summary>
        private static UntimedOrdersCurveDef untimedOrdersCurveDef;
        private static GoodsOrderSettings orderSettings;

        /// <summary>
        /// Curve values cached per player level, filled lazily by GetInterpolatedCurveEntryValue
        /// and emptied only by Dispose.
        /// </summary>
        private static Dictionary<int, InterpolatedCurveEntryValue> interpolatedCurveEntryValueMap = new Dictionary<int, InterpolatedCurveEntryValue>();
        private static Dictionary<string, TrainDef> trainDefMap = new Dictionary<string, TrainDef>();
        /// <summary>
        /// Models of the trains that currently exist, keyed by train id; CreateTrainModel
        /// overwrites an entry, and UnloadView clears the map.
        /// </summary>
        private static Dictionary<string, TrainModel> trainModelMap = new Dictionary<string, TrainModel>();
        /// <summary>
        /// Models stored per train id through SetPreviousTrainModel; only Dispose clears the whole
        /// map.
        /// </summary>
        private static Dictionary<string, TrainModel> trainPrevModelMap = new Dictionary<string, TrainModel>();
        /// <summary>
        /// Per train id, the goods asked for by its cars, used to filter new requirements so a
        /// train does not repeat a good already requested.
        /// </summary>
        private static Dictionary<string, ICollection<string>> trainGoodsBlacklistMap = new Dictionary<string, ICollection<string>>();

        /// <summary>
        /// World state set by LoadView and nulled by UnloadView; CreateTrainModel reads its
        /// "trains" entry, so it needs a loaded view.
        /// </summary>
        private static IDictionary<string, object> state;

        public static void LoadDefs()
        {
            untimedOrdersCurveDef = new UntimedOrdersCurveDef(KittyDataManager.Config.Opt<IList<object>>(UNTIMED_ORDERS_CURVE_PATH, null));
            orderSettings = new GoodsOrderSettings(KittyDataManager.Config.Opt<IDictionary<string, object>>(ORDER_SETTINGS_PATH, null));

            // Only the keys of the "trains" config are used, one TrainDef each; Add throws on a
            // key already present, so LoadDefs may not run twice without Dispose in between.
            var trainDefDict = KittyDataManager.Config.Get<Dictionary<string, object>>("trains");
            foreach(var key in trainDefDict.Keys)
            {
                var trainDef = new TrainDef(key);
                trainDefMap.Add(key, trainDef);
            }
        }

        public static void LoadView(World world)
        {
            // Saved train data decides the branch: rebuild from saved entries, or create trains
            // from scratch by unlock level.
            state = world.Model.State;
            if(state.Has("trains"))
            {
                // Cleared first so the Add below does not throw for trains kept from an earlier
                // LoadView.
                trainModelMap.Clear();
                var stateModels = state.Get<Dictionary<string, object>>("trains");
                foreach(var trainDefMapKvp in trainDefMap)
                {
                    // A train without a saved entry is handled by the unlock check in the else
                    // branch.
                    var stateModel = stateModels.Opt<Dictionary<string, object>>(trainDefMapKvp.Key, null);
                    if(stateModel != null)
                    {
                        var trainModel = new TrainModel(trainDefMapKvp.Key, stateModel);
                        trainModelMap.Add(trainDefMapKvp.Key, trainModel);
                        // Only trains still requesting goods refill their blacklist, from the
                        // goods of cars not yet filled.
                        if(trainModel.TrainState == TrainModel.TrainStates.REQUEST)
                        {
                            var trainDefId = trainModel.TrainDef.Id;

                            ICollection<string> trainGoodsBlacklist;
                            if(!trainGoodsBlacklistMap.TryGetValue(trainDefId, out trainGoodsBlacklist))
                            {
                                trainGoodsBlacklist = new List<string>();
                                trainGoodsBlacklistMap.Add(trainDefId, trainGoodsBlacklist);
                            }

                            // Ensure that unfilled requirements are in the blacklist
                            // (blacklist is only cleared upon creating new TrainModels
                            // and its initial state is derived from TrainModels in LoadView)
                            foreach(var trainCarModel in trainModel.TrainCarModels)
                            {
                                // The All check works as "not already contained", so each good
                                // appears in the blacklist once.
                                if(!trainCarModel.Filled && trainGoodsBlacklist.All(x => x != trainCarModel.RequiredGoodId))
                                {
                                    trainGoodsBlacklist.Add(trainCarModel.RequiredGoodId);
                                }
                            }
                        }
                    }
                    else
                    {
                        // In the very edge case where:
                        // - Train's unlock quest is completed and
                        // - player has reached unlock level but has not opened map screen

                        if(PlayerModel.Instance.Level >= trainDefMapKvp.Value.UnlockLevel)
                        {
                            // Example: UnlockLevel 5 at player level 7 creates the train
                            // regardless of quests, while UnlockLevel -1 passes the level check at
                            // any level and then needs its unlock quest to be completed.
                            var unlockQuestName = trainDefMapKvp.Value.UnlockQuestId;
                            if(trainDefMapKvp.Value.UnlockLevel != -1 || (!string.IsNullOrEmpty(unlockQuestName) && KittyQuestManager.IsQuestCompleted(unlockQuestName)))
                            {
                                // Passing true unlocks the train in WorldTrainsManager and raises
                                // TrainCreatedEvent.
                                CreateTrainModel(trainDefMapKvp.Key, true);
                            }
                        }
                    }
                }
            }
            else
            {
                foreach(var trainDefMapKvp in trainDefMap)
                {
                    // Without saved trains, a train with UnlockLevel -1 is skipped here even when
                    // its quest is done.
                    if(PlayerModel.Instance.Level >= trainDefMapKvp.Value.UnlockLevel && trainDefMapKvp.Value.UnlockLevel != -1)
                    {
                        CreateTrainModel(trainDefMapKvp.Key, true);
                    }
                }
            }

            // Marks cars that already have a pending social help request, matched by the
            // "untimed-order" type, train id and car index; flags are only set here, never
            // cleared.
            foreach(var trainModel in trainModelMap.Values)
            {
                foreach(var trainCar in trainModel.TrainCarModels)
                {
                    if(SocialHelpManager.UserHasRequestPending("untimed-order", trainModel.Id, trainCar.IndexOrderInParentTrain) && trainCar.HelpRequested == false)
                    {
                        trainCar.HelpRequested = true;
                    }
                }
            }
                
            // Each LoadView must be paired with UnloadView, otherwise the handler is added again
            // and runs once more for every XP change.
            PlayerModel.Instance.XpChangedEvent += OnPlayerXPChange;
        }

        /// <summary>
        /// Defs, blacklists, previous models and the curve cache survive this call; only current
        /// models and the state reference go.
        /// </summary>
        public static void UnloadView()
        {
            PlayerModel.Instance.XpChangedEvent -= OnPlayerXPChange;
            trainModelMap.Clear();
            state = null;
        }

        /// <summary>
        /// After this, LoadDefs must run again before LoadView, since the train defs and curve are
        /// gone.
        /// </summary>
        public static void Dispose()
        {
            UnloadView();
            trainDefMap.Clear();
            untimedOrdersCurveDef = null;
            interpolatedCurveEntryValueMap.Clear();
            orderSettings = null;
            trainModelMap.Clear();
            trainPrevModelMap.Clear();
            trainGoodsBlacklistMap.Clear();
        }

        /// <summary>
        /// Creates a train model.
        /// </summary>
        /// <param name="trainId">The train id.</param>
        /// <param name="newTrain">Whether the train is newly unlocked.</param>
        /// <param name="trainCarsData">Train cars data. If different from null, the preset values will be used instead of randomly calculated ones.</param>
        public static TrainModel CreateTrainModel(string trainId, bool newTrain, List<Dictionary<string,object>> trainCarsData = null)
        {
            // All cars of the train are replaced, so old requirements leave the blacklist; when
            // trainCarsData is null, the new random requirements refill it.
            ICollection<string> trainGoodsBlacklist;
            if(trainGoodsBlacklistMap.TryGetValue(trainId, out trainGoodsBlacklist))
            {
                trainGoodsBlacklist.Clear();
            }

            // Reads the "trains" map from the world state, with an empty Data.Obj() as the
            // default.
            var trainStateMap = state.GetOSD<IDictionary<string, object>>("trains", (Dictionary<string, object>)Data.Obj());
            var trainModel = CreateTrainModel_Internal(trainId, trainStateMap, trainCarsData);
            // The indexer replaces any model already stored for this train id, unlike Add, which
            // would throw.
            trainModelMap[trainId] = trainModel;
            if (newTrain)
            {
                // Unlocking and the creation event both happen only for newly unlocked trains, not
                // for trains rebuilt from preset data.
                WorldTrainsManager.Instance.UnlockTrain(trainModel.Id, true);
            }
            if (newTrain && TrainCreatedEvent != null)
            {
                TrainCreatedEvent(trainId);
            }

            return trainModel;
        }
            
        /// <summary>
        /// Create a train model using a custom (e.g. altered) state
        /// </summary>
        public static TrainModel CreateMockTrainData(string trainId, Dictionary<string, object> trainState, int playerLevel)
        {            
            // Only the car count follows playerLevel; the good and rewards picked for each car use
            // the current player's level. Passing trainId as the blacklist key adds the picked
            // goods to that train's blacklist, although the model is not stored in trainModelMap.
            int numOrders = GetRandomOrderSize(playerLevel);
            List<Dictionary<string, object>> trainCarsData = GetOrderRequirementsAndRewardData(numOrders, trainId);

            return CreateTrainModel_Internal(trainId, trainState, trainCarsData);
        }

        private static TrainModel CreateTrainModel_Internal(string trainId, IDictionary<string, object> trainState, List<Dictionary<string, object>> trainCarsData = null)
        {
            // Returns null for a train id with no TrainDef.
            TrainDef trainDefinition = GetTrainDef(trainId);
            if (trainDefinition == null)
            {
                return null;
            }

            if (trainCarsData == null)
            {
                // Random car count for the current level, with each requirement checked against
                // and added to this train's blacklist.
                trainCarsData = GetOrderRequirementsAndRewardData(GetRandomOrderSize(), trainId);
            }

            // The generated cars are handed to the model under the "trainCarsData" key.
            var LocalState = new Dictionary<string, object>();
            LocalState.Add("trainCarsData", trainCarsData);

            // Reads this train's own entry from the given trains map, with an empty Data.Obj() as
            // the default, and wraps it in a new TrainModel.
            var trainStateModel = trainState.GetOSD<IDictionary<string, object>>(trainId, (Dictionary<string, object>)Data.Obj());
            var trainModel = new TrainModel(trainId, trainStateModel);
            trainModel.CreateStateData(LocalState);

            return trainModel;
        }

        /// <summary>
        /// Reset a train car's request.
        /// </summary>
        /// <param name="trainCarModel">The train car model whose request will be reset.</param>
        public static TrainModel.TrainCarModel RefreshTrainCarModel(TrainModel.TrainCarModel trainCarModel)
        {
            // Kept so it can be removed from the blacklist after the car gets its new requirement.
            var oldRequiredGoodId = trainCarModel.RequiredGoodId;
            var trainId = trainCarModel.TrainModel.TrainDef.Id;

            // The old good is still blacklisted while the new one is drawn, so the filter keeps
            // the car from being given the same good again; only afterwards is the old good
            // removed.
            var requirementAndRewardData = GetSingleOrderRequirementsAndRewardData(trainId);
            trainCarModel.Filled = false;
            trainCarModel.RewardCollected = false;
            // Clears the cooldown along with the filled and collected flags so the car counts as a
            // fresh request.
            trainCarModel.CooldownTimerId = null;
            trainCarModel.RequiredGoodId = requirementAndRewardData.Get<string>("requiredgood");
            trainCarModel.RequiredGoodCount = requirementAndRewardData.Get<int>("requiredgoodcount");
            trainCarModel.CoinReward = requirementAndRewardData.Get<int>("coinreward");
            trainCarModel.XpReward = requirementAndRewardData.Get<int>("xpreward");

            // Remove old requirement from train blacklist
            ICollection<string> trainGoodsBlacklist;
            if(trainGoodsBlacklistMap.TryGetValue(trainId, out trainGoodsBlacklist))
            {
                trainGoodsBlacklist.Remove(oldRequiredGoodId);
            }

            return trainCarModel;
        }

        #region preview train model
        /// <summary>
        /// Passing null removes the stored model for this train id instead of storing null.
        /// </summary>
        public static void SetPreviousTrainModel(string trainId, TrainModel trainModel)
        {
            if (trainModel == null)
            {
                trainPrevModelMap.Remove(trainId);
                return;
            }

            if (trainPrevModelMap.ContainsKey(trainId))
            {
                trainPrevModelMap[trainId] = trainModel;
            }
            else
            {
                trainPrevModelMap.Add(trainId, trainModel);
            }
        }

        /// <summary>
        /// Returns null when no previous model is stored for the train id.
        /// </summary>
        public static TrainModel GetPreviousTrainModel(string trainId)
        {
            if (trainPrevModelMap.ContainsKey(trainId))
            {
                return trainPrevModelMap[trainId];
            }
            return null;
        }

        #endregion

        #region Curves

        /// <summary>
        /// Returns null when the globals key is missing.
        /// </summary>
        private static string GetLootTableIdFromGlobals(string lootTableGlobalsKey)
        {
            string lootTableId;
            if (!GlobalsManager.TryGet(lootTableGlobalsKey, out lootTableId))
            {
                return null;
            }

            return lootTableId;
        }

        /// <summary>
        /// Rolls the loot table once with the multiplier and returns the count of the first loot
        /// item; a missing table id or empty loot logs an error and returns defaultCount.
        /// </summary>
        private static int GetRewardLootCount(string lootTableIdGlobalsKey, int defaultCount = DEFAULT_REWARD_GOOD_QUANTITY, float countMultiplier = 1f)
        {
            var lootTableId = GetLootTableIdFromGlobals(lootTableIdGlobalsKey);

            if (string.IsNullOrEmpty(lootTableId))
            {
                logger.Error("No loot table id could be found in globals with key {0}", lootTableIdGlobalsKey);
                return defaultCount;
            }

            var loot = LootManager.GetLoot(lootTableId, 1, countMultiplier);
            var lootModel = loot == null ? null : loot.FirstOrDefault();

            if (lootModel == null)
            {
                logger.Error("No reward could be generated for trains using loot table {0}", lootTableId);
                return defaultCount;
            }
                
            return lootModel.Count;
        }

        /// <summary>
        /// A playerLevel of -1 means the current player's level. Random.Range with ints excludes
        /// the maximum, so the +1 makes MaxOrders reachable: MinOrders 2 and MaxOrders 4 give 2, 3
        /// or 4.
        /// </summary>
        public static int GetRandomOrderSize(int playerLevel = -1)
        {
            var interpolatedCurveEntryValue = GetInterpolatedCurveEntryValue(playerLevel != -1 ? playerLevel : PlayerModel.Instance.Level);

            return Random.Range(interpolatedCurveEntryValue.MinOrders, interpolatedCurveEntryValue.MaxOrders + 1);
        }

        /// <summary>
        /// Retreive a soft currency reward. This is calculated using the soft currency loot multiplier
        /// from the untimed orders rewards curve and the loot table whose table id is contained in the
        /// globals table with key REWARD_LOOT_TABLE_SOFT_CURRENCY_GLOBALS_KEY.
        /// </summary>
        /// <returns>The number of soft currency items in the loot table.</returns>
        public static int GetRandomSoftCurrencyReward()
        {
            var interpolatedCurveEntryValue = GetInterpolatedCurveEntryValue(PlayerModel.Instance.Level);

            return GetRewardLootCount(REWARD_LOOT_TABLE_SOFT_CURRENCY_GLOBALS_KEY, countMultiplier: interpolatedCurveEntryValue.SoftCurrencyLootMultiplier);
        }

        /// <summary>
        /// Retreive an xp reward. This is calculated using the xp multiplier in the
        /// untimed orders rewards curve and the loot table whose table id is contained in the
        /// globals table with key REWARD_LOOT_TABLE_XP_GLOBALS_KEY.
        /// </summary>
        /// <returns>The number of xp items in the loot table.</returns>
        public static int GetRandomXPReward()
        {
            var interpolatedCurveEntryValue = GetInterpolatedCurveEntryValue(PlayerModel.Instance.Level);

            return GetRewardLootCount(REWARD_LOOT_TABLE_XP_GLOBALS_KEY, countMultiplier: interpolatedCurveEntryValue.XPLootMultiplier);
        }

        /// <summary>
        /// Builds a single goods request weighted 1, bounded by the curve's ideal time range in
        /// seconds, and takes the first bucket of the resulting order; any failure falls back to
        /// the fallback good and quantity from orderSettings.
        /// </summary>
        private static void GetRandomRequiredGood(out string goodId, out int goodQuantity, ICollection<string> blacklist = null)
        {
            goodId = string.Empty;
            goodQuantity = 0;
            var interpolatedCurveEntryValue = GetInterpolatedCurveEntryValue(PlayerModel.Instance.Level);

            var goodsOrderRequest = new Kitty.Orders.Types.GoodsRequest(orderSettings);
            if(blacklist != null && blacklist.Any())
            {
                // Makes sure a filter list exists before the blacklist filter is added to it.
                goodsOrderRequest.GoodsFilters = goodsOrderRequest.GoodsFilters ?? new List<Func<Graph<GoodsDef, long>.Node, bool>>();
                goodsOrderRequest.GoodsFilters.Add(CommonGoodsFilters.Blacklist(blacklist));
            }

            var subRequests = new KeyValuePair<SystemRequest, float>[]
            {
                new KeyValuePair<SystemRequest, float>(goodsOrderRequest, 1f)
            };

            var idealTime = new Range<TimeSpan>(
                TimeSpan.FromSeconds(interpolatedCurveEntryValue.MinIdealTime),
                TimeSpan.FromSeconds(interpolatedCurveEntryValue.MaxIdealTime),
                true,
                true
            );

            var orderRequest = new OrderRequest(idealTime, subRequests);
            GoodsOrder order = null;
            try
            {                
                // An exception is logged and treated like a null result, and so is an order that
                // is not a GoodsOrder, since the as cast gives null.
                order = KittyServices.Orders.CreateOrder(orderRequest) as GoodsOrder;
            }
            catch(Exception e)
            {
                logger.Error(e.Message);
            }

            if (order != null)
            {
                goodId = order.Buckets[0].ItemId;
                goodQuantity = (int)order.Buckets[0].Count;
            }
            else
            {
                logger.Error("Could not create GoodsOrder at player level '{0}' with ideal time '{1}'!", PlayerModel.Instance.Level, idealTime.ToString());
                goodId = orderSettings.FallbackGoodsId;
                goodQuantity = orderSettings.FallbackGoodsQuanity;
            }
        }

        /// <summary>
        /// Rolls the goods reward loot table once and returns the first item's id, or "soft" when
        /// the table id or the loot is missing.
        /// </summary>
        public static string GetRandomRewardGood()
        {
            var lootTableId = GetLootTableIdFromGlobals(REWARD_LOOT_TABLE_GOODS_GLOBALS_KEY);

            if (string.IsNullOrEmpty(lootTableId))
            {
                logger.Error("No loot table id could be found in globals with key {0}", REWARD_LOOT_TABLE_GOODS_GLOBALS_KEY);
                return "soft";
            }

            var loot = LootManager.GetLoot(lootTableId, 1, 1f);
            var lootModel = loot == null ? null : loot.FirstOrDefault();

            if (lootModel == null)
            {
                logger.Error("No reward could be generated for trains using loot table {0}", lootTableId);
                return "soft";
            }

            return lootModel.ItemId;
        }


        #endregion

        #region public helper methods

        /// <summary>
        /// Resets the help flag on every car of each current train model.
        /// </summary>
        public static void ClearAllHelpRequests()
        {
            if (trainModelMap == null)
            {
                return;
            }

            foreach (var trainModel in trainModelMap.Values)
            {
                foreach (var trainCarModel in trainModel.TrainCarModels)
                {
                    trainCarModel.HelpRequested = false;
                }
            }
        }
        #endregion
            
        private static void OnPlayerXPChange(XpDeltaContext deltaContext)
        {
            // Only level gains matter; a zero or negative level change returns at once.
            if (deltaContext.DeltaLevel <= 0)
            {
                return;
            }
            // A train is created only when its UnlockLevel equals the level after the change, and
            // the loop returns on the first match, so at most one train is created per call.
            foreach(var trainDef in trainDefMap.Values)
            {
                if (PlayerModel.Instance.Level == trainDef.UnlockLevel)
                {
                    CreateTrainModel(trainDef.Id, true);
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the dictionary itself, so changes made by the caller alter the manager's defs.
        /// </summary>
        public static Dictionary<string, TrainDef> GetTrainDefs()
        {
            return trainDefMap;
        }

        public static TrainDef GetTrainDef(string id)
        {
            if (!trainDefMap.ContainsKey(id))
            {
                return null;
            }

            return trainDefMap[id];

        }

        /// <summary>
        /// Returns the dictionary itself, so changes made by the caller alter the manager's current
        /// models.
        /// </summary>
        public static Dictionary<string, TrainModel> GetTrainModels()
        {
            return trainModelMap;
        }

        public static TrainModel GetTrainModel(string trainId)
        {
            if (trainModelMap.ContainsKey(trainId))
            {
                return trainModelMap[trainId];
            }

            return null;
        }
    
        /// <summary>
        /// Each call to GetSingleOrderRequirementsAndRewardData sees the goods already picked for
        /// this key in the blacklist, so the cars of one train get different goods. A numOrders of
        /// 0 gives an empty list, and a negative one throws from the List capacity constructor.
        /// </summary>
        public static List<Dictionary<string, object>> GetOrderRequirementsAndRewardData(int numOrders, string blacklistKey = null)
        {
            List<Dictionary<string, object>> requirements = new List<Dictionary<string, object>>(numOrders);
            for (int i = 0; i < numOrders; ++i)
            {
                requirements.Add(GetSingleOrderRequirementsAndRewardData(blacklistKey));
            }

            return requirements;
        }

        /// <summary>
        /// Returns a map with the keys "requiredgood", "requiredgoodcount", "xpreward" and
        /// "coinreward", which RefreshTrainCarModel reads back. A null or empty blacklistKey means
        /// no filtering and nothing recorded.
        /// </summary>
        public static Dictionary<string, object> GetSingleOrderRequirementsAndRewardData(string blacklistKey = null)
        { 
            Dictionary<string, object> requirementAndRewardData = new Dictionary<string, object>();

            string goodsReqID;
            int goodsReqCount;
            ICollection<string> trainGoodsBlacklist = null;

            // The blacklist for a key is created when first needed, so later calls with the same
            // key share it.
            if(!string.IsNullOrEmpty(blacklistKey) && !trainGoodsBlacklistMap.TryGetValue(blacklistKey, out trainGoodsBlacklist))
            {
                trainGoodsBlacklist = new List<string>();
                trainGoodsBlacklistMap.Add(blacklistKey, trainGoodsBlacklist);
            }

            GetRandomRequiredGood(out goodsReqID, out goodsReqCount, trainGoodsBlacklist);

            // Possible if requirement cannot be fulfilled by the camp
            if(trainGoodsBlacklist != null && trainGoodsBlacklist.All(x => x != goodsReqID))
            {
                trainGoodsBlacklist.Add(goodsReqID);
            }

            requirementAndRewardData.Add("requiredgood", goodsReqID);
            requirementAndRewardData.Add("requiredgoodcount", goodsReqCount);
            requirementAndRewardData.Add("xpreward", GetRandomXPReward());
            requirementAndRewardData.Add("coinreward", GetRandomSoftCurrencyReward());

            return requirementAndRewardData;
        }

        /// <summary>
        /// Computes each level's curve values once and then serves them from the cache.
        /// </summary>
        private static InterpolatedCurveEntryValue GetInterpolatedCurveEntryValue(int level)
        {
            if (interpolatedCurveEntryValueMap.ContainsKey(level))
            {
                return interpolatedCurveEntryValueMap[level];
            }

            var interpolatedCurveEntryValue = new InterpolatedCurveEntryValue(level, untimedOrdersCurveDef);
            interpolatedCurveEntryValueMap.Add(level, interpolatedCurveEntryValue);

            return interpolatedCurveEntryValue;
        }

        /// <summary>
        /// One player level's order and reward parameters, read from or interpolated between the
        /// config curve entries.
        /// </summary>
        private class InterpolatedCurveEntryValue
        {
            public int Level;
            public int MinOrders;
            public int MaxOrders;
            public float SoftCurrencyLootMultiplier;
            public float XPLootMultiplier;
            public int MinIdealTime;
            public int MaxIdealTime;

            /// <summary>
            /// Walks the curve entries in order: an exact level match uses that entry, a level
            /// below the first entry uses the first, and a level between two entries interpolates
            /// them. A level above every entry uses the last one, and an empty curve makes that
            /// last-index lookup throw.
            /// </summary>
            public InterpolatedCurveEntryValue(int level, UntimedOrdersCurveDef curveDef)
            {
                Level = level;

                for(var i = 0; i < curveDef.UntimedOrdersCurveEntryDefs.Length; i++)
                {
                    var curvePoint = curveDef.UntimedOrdersCurveEntryDefs[i];
                    if (level == curvePoint.Level)
                    {
                        InitializeWithCurveEntryDef(curvePoint);
                        return;
                    }

                    if (level < curvePoint.Level)
                    {
                        if (i == 0)
                        {
                            InitializeWithCurveEntryDef(curvePoint);
                            return;
                        }

                        var prevCurvePoint = UntimedOrdersManager.untimedOrdersCurveDef.UntimedOrdersCurveEntryDefs[i - 1];
                        // Example: entries at levels 10 and 20, with player level 14, give t = 4 /
                        // 10 = 0.4.
                        var t = ((float)(level - prevCurvePoint.Level)) / ((float)(curvePoint.Level - prevCurvePoint.Level)); // normalize value between 0-1
                        Interpolate(prevCurvePoint, curvePoint, t);
                        return;
                    }
                }

                // This means that the level is above max set in config, so return the last value
                var lastIndex = UntimedOrdersManager.untimedOrdersCurveDef.UntimedOrdersCurveEntryDefs.Length - 1;
                var defaultCurvePoint = UntimedOrdersManager.untimedOrdersCurveDef.UntimedOrdersCurveEntryDefs[lastIndex];
                InitializeWithCurveEntryDef(defaultCurvePoint);
            }

            public void InitializeWithCurveEntryDef(UntimedOrdersCurveEntryDef curveEntryDef)
            {
                MinOrders = curveEntryDef.MinOrders;
                MaxOrders = curveEntryDef.MaxOrders;
                SoftCurrencyLootMultiplier = curveEntryDef.SoftCurrencyLootMultiplier;
                XPLootMultiplier = curveEntryDef.XPLootMultiplier;
                MinIdealTime = curveEntryDef.MinIdealTime;
                MaxIdealTime = curveEntryDef.MaxIdealTime;
            }

            /// <summary>
            /// Integer fields round up, so with t = 0.4 a MinOrders going from 2 to 5 gives Lerp
            /// 3.2 and then CeilToInt 4; the multipliers stay fractional, and Mathf.Lerp clamps t
            /// to the range 0 to 1.
            /// </summary>
            public void Interpolate(UntimedOrdersCurveEntryDef a, UntimedOrdersCurveEntryDef b, float t)
            {
                MinOrders = Mathf.CeilToInt(Mathf.Lerp(a.MinOrders, b.MinOrders, t));
                MaxOrders = Mathf.CeilToInt(Mathf.Lerp(a.MaxOrders, b.MaxOrders, t));
                SoftCurrencyLootMultiplier = Mathf.Lerp(a.SoftCurrencyLootMultiplier, b.SoftCurrencyLootMultiplier, t);
                XPLootMultiplier = Mathf.Lerp(a.XPLootMultiplier, b.XPLootMultiplier, t);
                MinIdealTime = Mathf.CeilToInt(Mathf.Lerp(a.MinIdealTime, b.MinIdealTime, t));
                MaxIdealTime = Mathf.CeilToInt(Mathf.Lerp(a.MaxIdealTime, b.MaxIdealTime, t));
            }
        }

        #region Events

        /// <summary>
        /// Invoked with the train id only by CreateTrainModel, when the newTrain argument is true.
        /// </summary>
        public static Action<string> TrainCreatedEvent;

        #endregion
    }
}
