/*
 * Keeps a static registry of the building objects placed in the current scene, keyed by building
 * id. It also holds tables that turn a building type string into the view, model and action
 * classes to create, and helpers that read building definitions through ItemManager. Buildings
 * enter through AddBuilding, which also caches one reference each for the town hall, the two
 * warehouses and a few other singular buildings. Production buildings are tracked separately
 * through RegisterProductionBuilding, which routes their finished goods to a static event and the
 * global dispatcher. LoadDefs must run before any production slot helper; UnloadView disposes the
 * placed buildings and clears the registry, and Dispose also drops the slot definitions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Kitty.DataModel;
using Kitty.DataModel.Buildings;
using Kitty.DataModel.Models;
using Kitty.GameStates.World;
using Kitty.GameStates.World.Buildings;
using Kitty.GameStates.World.Buildings.AdStation;
using Kitty.GameStates.World.Actions;
using Kitty.Utils;

namespace Kitty.Managers
{
    /// <summary>
    /// All members are static, so the state below is shared by every caller for as long as the
    /// process runs, across scene loads.
    /// </summary>
    public static class BuildingManager
    {
        // Building type strings
        public const string BUILDING_TYPE_NONE = "none";
        /// <summary>
        /// These type strings are the keys of the three Placeable maps and are compared against
        /// BuildingDef.BuildingType; fence and feedmill have no map entry, so model and action
        /// creation return null for them.
        /// </summary>
        public const string BUILDING_TYPE_PRODUCTION = "production";
        public const string BUILDING_TYPE_ANIMAL_PRODUCTION = "animalproduction";
        public const string BUILDING_TYPE_TOWNHALL = "townhall";
        public const string BUILDING_TYPE_STORAGE = "storage";
        public const string BUILDING_TYPE_FARM = "farm";
        public const string BUILDING_TYPE_TRAINSTATION = "trainstation";
        public const string BUILDING_TYPE_TIMEDORDERS = "timedorders";
        public const string BUILDING_TYPE_TIMEDORDERS_DILAPIDATED = "timedorders-dilapidated";
        public const string BUILDING_TYPE_COWPASTURE = "cowpasture";
        public const string BUILDING_TYPE_FISHING_POND = "fishingpond";
        public const string BUILDING_TYPE_FEEDING = "feeding";
        public const string BUILDING_TYPE_DEBRIS = "debris";
        public const string BUILDING_TYPE_DECORATION = "decoration";
        public const string BUILDING_TYPE_STATIC = "static";
        public const string BUILDING_TYPE_HARVESTABLE_TREE = "harvestabletree";
        public const string BUILDING_TYPE_LOCKBOX = "lockbox";
        /// <summary>
        /// Its value "clubhouse" is the same string as BUILDING_GROUP_CLAN_CLUBHOUSE, so it matches
        /// both as a type and as a group id.
        /// </summary>
        public const string BUILDING_TYPE_CLAN = "clubhouse";
        public const string BUILDING_TYPE_ROAD = "road";
        public const string BUILDING_TYPE_FENCE = "fence";
        public const string BUILDING_TYPE_FEEDMILL = "feedmill";
        public const string BUILDING_TYPE_DAILYQUEST = "dailyquest";
        public const string BUILDING_TYPE_SPINNER = "spinner";
        public const string BUILDING_TYPE_AD_STATION = "rewardvideostation";

        // Building Groups
        public const string BULDING_GROUP_BANK = "bank";
        /// <summary>
        /// Group ids are compared against a model's GroupId; AddBuilding and
        /// GetStorageBuildingByGroup use these two to tell the goods warehouse from the
        /// building-materials warehouse, which share the storage type.
        /// </summary>
        public const string BUILDING_GROUP_GOODS_WAREHOUSE = "goodswarehouse";
        public const string BUILDING_GROUP_BUILDING_MATERIALS_WAREHOUSE = "buildmatswarehouse";
        public const string BUILDING_GROUP_CLAN_CLUBHOUSE = "clubhouse";
        public const string BUILDING_GROUP_CLAN_RACETRACK = "racetrack";

        // Maps buildingType to view representation
        public static Dictionary<string, Type> PlaceableBuildingsMap = new Dictionary<string, Type>{
            { BUILDING_TYPE_NONE,                    null },
            { BUILDING_TYPE_PRODUCTION,              typeof(ProductionBuilding) },
            { BUILDING_TYPE_ANIMAL_PRODUCTION,       typeof(ProductionBuilding) },
            { BUILDING_TYPE_FEEDING,                 typeof(FeedingBuilding) },
            { BUILDING_TYPE_TOWNHALL,                typeof(TownHallBuilding) },
            { BUILDING_TYPE_STORAGE,                 typeof(StorageBuilding) },
            { BUILDING_TYPE_DEBRIS,                  typeof(DebrisBuilding) },
            { BUILDING_TYPE_DECORATION,              typeof(DecorationBuilding) },
            { BUILDING_TYPE_FARM,                    typeof(FarmBuilding) },
            { BUILDING_TYPE_STATIC,                  typeof(StaticBuilding) },
            { BUILDING_TYPE_TIMEDORDERS,             typeof(TimedOrdersBuilding) },
            { BUILDING_TYPE_TIMEDORDERS_DILAPIDATED, typeof(TimedOrdersBuildingDilapidated) },
            { BUILDING_TYPE_TRAINSTATION,            typeof(TrainStationBuilding) },
            { BUILDING_TYPE_COWPASTURE,              typeof(CowPastureBuilding) },
            { BUILDING_TYPE_FISHING_POND,            typeof(FishingPondBuilding) },
            { BUILDING_TYPE_HARVESTABLE_TREE,        typeof(HarvestableTreeBuilding) },
            { BUILDING_TYPE_LOCKBOX,                 typeof(LockboxBuilding) },
            { BUILDING_TYPE_CLAN,                    typeof(ClanBuilding) },
            { BUILDING_TYPE_ROAD,                    typeof(RoadBuilding) },
            { BUILDING_TYPE_DAILYQUEST,              typeof(DailyQuestBuilding) },
            { BUILDING_TYPE_SPINNER,                 typeof(SpinnerBuilding) },
            { BUILDING_TYPE_AD_STATION,              typeof(AdStationBuilding) },
        };

        // Maps buldingTypes to model representation
        public static Dictionary<string, Type> PlaceableBuildingModelsMap = new Dictionary<string, Type>{
            { BUILDING_TYPE_NONE,                    null },
            { BUILDING_TYPE_PRODUCTION,              typeof(ProductionBuildingModel) },
            { BUILDING_TYPE_ANIMAL_PRODUCTION,       typeof(ProductionBuildingModel) },
            { BUILDING_TYPE_FEEDING,                 typeof(FeedingBuildingModel) },
            { BUILDING_TYPE_TOWNHALL,                typeof(TownHallBuildingModel) },
            { BUILDING_TYPE_STORAGE,                 typeof(StorageBuildingModel) },
            { BUILDING_TYPE_DEBRIS,                  typeof(DebrisBuildingModel) },
            { BUILDING_TYPE_DECORATION,              typeof(DecorationBuildingModel) },
            { BUILDING_TYPE_FARM,                    typeof(FarmBuildingModel) },
            { BUILDING_TYPE_STATIC,                  typeof(StaticBuildingModel) },
            { BUILDING_TYPE_TIMEDORDERS,             typeof(TimedOrdersBuildingModel) },
            { BUILDING_TYPE_TIMEDORDERS_DILAPIDATED, typeof(TimedOrdersBuildingModel) }, // Same model
            { BUILDING_TYPE_TRAINSTATION,            typeof(TrainStationBuildingModel) },
            { BUILDING_TYPE_COWPASTURE,              typeof(CowPastureBuildingModel) },
            { BUILDING_TYPE_FISHING_POND,            typeof(FishingPondBuildingModel) },
            { BUILDING_TYPE_HARVESTABLE_TREE,        typeof(HarvestableTreeBuildingModel) },
            { BUILDING_TYPE_LOCKBOX,                 typeof(LockboxBuildingModel) },
            { BUILDING_TYPE_CLAN,                    typeof(ClanBuildingModel) },
            { BUILDING_TYPE_ROAD,                    typeof(RoadBuildingModel) },
            { BUILDING_TYPE_DAILYQUEST,              typeof(DailyQuestBuildingModel) },
            { BUILDING_TYPE_SPINNER,                 typeof(SpinnerBuildingModel) },
            { BUILDING_TYPE_AD_STATION,              typeof(AdStationBuildingModel) },
        };

        // Maps buldingTypes to action representation
        public static Dictionary<string, Type> PlaceableBuildingActionMap = new Dictionary<string, Type> {
            { BUILDING_TYPE_NONE,                    null },
            { BUILDING_TYPE_PRODUCTION,              typeof(ManageProductionBuildingAction) },
            { BUILDING_TYPE_ANIMAL_PRODUCTION,       typeof(ManageAnimalProductionBuildingAction) },
            { BUILDING_TYPE_FEEDING,                 typeof(ManageFeedingBuildingAction) },
            { BUILDING_TYPE_TOWNHALL,                typeof(ManageTownHallBuildingAction) },
            { BUILDING_TYPE_STORAGE,                 typeof(ManageStorageBuildingAction) },
            { BUILDING_TYPE_DEBRIS,                  typeof(ManageDebrisBuildingAction) },
            { BUILDING_TYPE_DECORATION,              typeof(ManageDecorationBuildingAction) },
            { BUILDING_TYPE_TIMEDORDERS,             typeof(ManageTimedOrdersBuildingAction) },
            { BUILDING_TYPE_TIMEDORDERS_DILAPIDATED, typeof(ManageTimedOrdersBuildingAction) },
            { BUILDING_TYPE_FARM,                    typeof(ManageFarmBuildingAction) },
            { BUILDING_TYPE_COWPASTURE,              typeof(ManageCowPastureBuildingAction) },
            { BUILDING_TYPE_FISHING_POND,            typeof(FishingAction) },
            { BUILDING_TYPE_HARVESTABLE_TREE,        typeof(ManageHarvestableTreeAction) },
            { BUILDING_TYPE_LOCKBOX,                 typeof(ManageLockboxBuildingAction) },
            { BUILDING_TYPE_CLAN,                    typeof(ManageClanBuildingAction) },
            { BUILDING_TYPE_ROAD,                    typeof(ManageRoadBuildingAction) },
            { BUILDING_TYPE_DAILYQUEST,              typeof(ManageDailyQuestBuildingAction) },
            { BUILDING_TYPE_SPINNER,                 typeof(ManageSpinnerBuildingAction) },
            { BUILDING_TYPE_AD_STATION,              typeof(ManageAdStationBuildingAction) },
        };

        // Maps social help entry types to visit actions
        public static Dictionary<string, Type> SocialHelpBuildingActionMap = new Dictionary<string, Type>{
            { "untimed-order", typeof(GameStates.Visit.Actions.VisitManageTrainStationBuildingAction) },
            { "timed-order", typeof(GameStates.Visit.Actions.VisitManageTimedOrdersBuildingAction) }
        };

        /// <summary>
        /// Sole source for every placed-building query in this class; lookups by id are keyed on
        /// BaseBuilding.Id, and scans follow the dictionary's enumeration order.
        /// </summary>
        private static Dictionary<string, BaseBuilding> buildingMap = new Dictionary<string, BaseBuilding>();
        /// <summary>
        /// These cached references are assigned only in AddBuilding, and the last building added of
        /// each kind wins; each stays null until such a building has been added.
        /// </summary>
        private static TownHallBuilding townHallBuilding;
        private static TrainStationBuilding trainStationBuilding;
        private static TimedOrdersBuilding timedOrdersBuilding;
        private static StorageBuilding goodsStorageBuilding;
        private static StorageBuilding buildingMaterialsStorageBuilding;
        private static FeedingBuilding feedingBuilding;
        private static FishingPondBuilding fishingBuilding;
        private static DailyQuestBuilding dailyQuestBuilding;

        /// <summary>
        /// Separate from buildingMap: membership here decides whether a production building's
        /// OnGoodProduced callback is wired to this manager.
        /// </summary>
        private static List<ProductionBuilding> productionBuildings = new List<ProductionBuilding>();
        /// <summary>
        /// Keyed by the keys of the config's productionbuildingslots dictionary; an entry named
        /// "default" serves any building id without its own entry.
        /// </summary>
        private static Dictionary<string, ProductionBuildingSlotDef> productionBuildingSlotDefs = new Dictionary<string, ProductionBuildingSlotDef>();

        /// <summary>
        /// Raised from OnBuildingGoodProducedCallback with the building and the id of the good it
        /// produced.
        /// </summary>
        public delegate void BuildingGoodProducedHandler(ProductionBuilding building, string goodProduced);
        public static event BuildingGoodProducedHandler OnBuildingGoodProduced;
        /// <summary>
        /// Raised by BuildingConstructed and BuildingConstructionStarted, which other code calls at
        /// those points of a building's life.
        /// </summary>
        public static event Action<BaseBuilding> BuildingConstructedEvent;
        public static event Action<BaseBuilding> BuildingConstructionStartedEvent;

        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<DefaultLogger>();

        /// <summary>
        /// Builds one ProductionBuildingSlotDef per config key; because Dictionary.Add throws on a
        /// duplicate key, calling this a second time without Dispose in between throws.
        /// </summary>
        public static void LoadDefs()
        {
            // Reads the productionbuildingslots section of the KittyDataManager configuration;
            // only its keys are used here, and each key is passed on to the slot definition's
            // constructor.
            Dictionary<string, object> productionBuildingSlotsDef = gs.data.Data.Get<Dictionary<string, object>>(KittyDataManager.Config, "productionbuildingslots");
            foreach (string slotLevelString in productionBuildingSlotsDef.Keys)
            {
                productionBuildingSlotDefs.Add(slotLevelString, new ProductionBuildingSlotDef(slotLevelString));
            }
        }

        /// <summary>
        /// Runs UnloadView first so scene buildings are disposed, then clears definitions; LoadDefs
        /// is needed again before slot helpers work.
        /// </summary>
        public static void Dispose()
        {
            // Clear out any scene-specific content
            UnloadView();

            // Clear out definitions
            productionBuildingSlotDefs.Clear();
        }

        /// <summary>
        /// Disposes every registered building and empties the registry and the production list;
        /// buildings are not removed one by one, so RemoveBuilding's production unhooking is not
        /// run here.
        /// </summary>
        public static void UnloadView()
        {
            // Remove any scene specific content

            // Destroy any buildings
            foreach (string id in buildingMap.Keys)
            {
                // The loop enumerates buildingMap's keys, so a building's Dispose must not add to
                // or remove from buildingMap, or the enumeration throws.
                buildingMap[id].Dispose();
            }

            // Clear out any view-specific content
            buildingMap.Clear();
            productionBuildings.Clear();
        }

        /// <summary>
        /// Registers a building and refreshes the cached singular references; it does not register
        /// production buildings, which need RegisterProductionBuilding as well.
        /// </summary>
        public static void AddBuilding(BaseBuilding building)
        {
            // A second building with an id already present is not stored, yet the type checks
            // below still run and can make it the cached reference.
            if (!buildingMap.ContainsKey(building.Id))
            {
                buildingMap.Add(building.Id, building);
            }

            // Store a refernce to town hall and storage buildings for easy look-ups
            if (building is TownHallBuilding)
            {
                townHallBuilding = building as TownHallBuilding;
            }
            else if (building is StorageBuilding)
            {
				// The storage type covers both warehouses, so the model's GroupId picks the cache
				// slot; a storage building in any other group is only kept in buildingMap.
				if (building.Model.GroupId == BUILDING_GROUP_GOODS_WAREHOUSE)
				{
					goodsStorageBuilding = building as StorageBuilding;
				}
				else if (building.Model.GroupId == BUILDING_GROUP_BUILDING_MATERIALS_WAREHOUSE)
				{
					buildingMaterialsStorageBuilding = building as StorageBuilding;
				}
            }
            else if (building is TrainStationBuilding)
            {
                trainStationBuilding = building as TrainStationBuilding;
            }
            else if (building is TimedOrdersBuilding)
            {
                timedOrdersBuilding = building as TimedOrdersBuilding;
            }
            else if (building is FeedingBuilding)
            {
                feedingBuilding = building as FeedingBuilding;
            }
            else if (building is FishingPondBuilding)
            {
                fishingBuilding = building as FishingPondBuilding;
            }
            else if (building is DailyQuestBuilding)
            {
                dailyQuestBuilding = building as DailyQuestBuilding;
            }
        }

        /// <summary>
        /// Removes by id without disposing the building; an unknown id does nothing, and the cached
        /// singular references are left as they are.
        /// </summary>
        public static void RemoveBuilding(string id)
        {
            if (buildingMap.ContainsKey(id))
            {
                BaseBuilding building = buildingMap[id];

                if (building is ProductionBuilding)
                {
                    // Clears the production building's callback and drops it from the production
                    // list so it no longer reports goods after removal.
                    UnregisterProductionBuilding(building as ProductionBuilding);
                }
                buildingMap.Remove(id);
            }
        }

        public static BaseBuilding GetBuilding(string id)
        {
            // Guards the dictionary lookup, since a null key would make TryGetValue throw; an
            // empty string also returns null.
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            BaseBuilding building;
            // TryGetValue leaves building null when the id is not registered, so a missing id
            // returns null rather than throwing.
            buildingMap.TryGetValue(id, out building);
            return building;
        }

        /// <summary>
        /// Ids that resolve to nothing are skipped, so the result can be shorter than ids; for ids
        /// {"a","x","b"} with no "x" registered it holds two buildings.
        /// </summary>
        public static List<BaseBuilding> GetBuildings(string[] ids)
        {
            List<BaseBuilding> buildings = new List<BaseBuilding>();
            if (ids == null)
            {
                return buildings;
            }
            for (int i = 0; i < ids.Length; i++)
            {
                BaseBuilding building = GetBuilding(ids[i]);
                if (building != null)
                {
                    buildings.Add(building);
                }
            }
            return buildings;
        }

        /// <summary>
        /// Matches the exact runtime class only, so a building whose class derives from
        /// buildingType is not included.
        /// </summary>
        public static List<BaseBuilding> GetBuildingsOfType(Type buildingType)
        {
            List<BaseBuilding> buildings = new List<BaseBuilding>();
            foreach (BaseBuilding candidate in buildingMap.Values)
            {
                if (candidate.GetType() == buildingType)
                {
                    buildings.Add(candidate);
                }
            }
            return buildings;
        }

        /// <summary>
        /// Returns the first exact-class match in dictionary enumeration order, or null when none
        /// is registered.
        /// </summary>
        public static BaseBuilding GetBuildingOfType(Type buildingType)
        {
            foreach (BaseBuilding candidate in buildingMap.Values)
            {
                if (candidate.GetType() == buildingType)
                {
                    return candidate;
                }
            }
            return null;
        }

        /// <summary>
        /// Compares the group id from each building's definition; GetPlacedBuildingCountByGroupId
        /// below compares Model.GroupId instead.
        /// </summary>
        public static List<BaseBuilding> GetBuildingsOfGroup(string groupId)
        {
            List<BaseBuilding> buildings = new List<BaseBuilding>();
            foreach (BaseBuilding building in buildingMap.Values)
            {
                if (building.Model.BuildingDef.GroupId == groupId)
                {
                    buildings.Add(building);
                }
            }
            return buildings;
        }

        /// <summary>
        /// Returns every registered building whose model is currently in the given state, in
        /// dictionary order; an empty list when none match.
        /// </summary>
        public static List<BaseBuilding> GetBuildingsInState(BaseBuildingModel.BuildingStates buildingState)
        {
            List<BaseBuilding> buildings = new List<BaseBuilding>();
            foreach (BaseBuilding building in buildingMap.Values)
            {
                if (building.Model.BuildingState == buildingState)
                {
                    buildings.Add(building);
                }
            }
            return buildings;
        }

        /// <summary>
        /// The query is lazy: it reads buildingMap when enumerated, not when called, so buildingMap
        /// must not change during that enumeration.
        /// </summary>
        public static IEnumerable<IGoodsProducer> GetGoodsProducers(bool availableOnly)
        {
            // With availableOnly false every goods producer is returned; with it true only those
            // whose Available flag is set.
            return from BaseBuilding building in buildingMap.Values
                where building is IGoodsProducer && (!availableOnly || building.Available)
                select (building as IGoodsProducer);
        }

        /// <summary>
        /// Returns null for an unknown definition, but an empty dictionary when the definition
        /// exists and no goods require its group.
        /// </summary>
        public static Dictionary<string, GoodsDef> GetProducableGoodsForBuilding(string buildingDefId)
        {
            BuildingDef buildingDef = BuildingManager.GetBuildingDef(buildingDefId);
            if (buildingDef == null)
                return null;

            Dictionary<string, GoodsDef> goodsDefs = new Dictionary<string, GoodsDef>();
            foreach (GoodsDef goodsDef in GoodsManager.GetGoodsDefs())
            {
                // A good is producible when its RequiredBuildingGroup equals the building
                // definition's group id; building type is not checked here, unlike the list
                // variant below.
                if (goodsDef.RequiredBuildingGroup == buildingDef.GroupId)
                    goodsDefs.Add(goodsDef.Id, goodsDef);
            }
            return goodsDefs;
        }

        /// <summary>
        /// Unlike the dictionary variant, an unknown id gives an empty list, and only definitions
        /// of the plain production type qualify, so animalproduction returns nothing.
        /// </summary>
        public static List<GoodsDef> GetProducableGoodsListForBuilding(string buildingDefId)
        {
            List<GoodsDef> goodsDefs = new List<GoodsDef>();
            BuildingDef buildingDef = BuildingManager.GetBuildingDef(buildingDefId);
            if (buildingDef == null || buildingDef.BuildingType != BUILDING_TYPE_PRODUCTION)
                return goodsDefs;

            foreach (GoodsDef goodsDef in GoodsManager.GetGoodsDefs())
            {
                if (goodsDef.RequiredBuildingGroup == buildingDef.GroupId)
                    goodsDefs.Add(goodsDef);
            }
            return goodsDefs;
        }

        // Creates a building model
        public static BaseBuildingModel CreateBuildingModelFromTypeId(string typeId, string modelId, IDictionary<string, object> state)
        {
            // Returns null for the "none" type and for any type string without an entry, such as
            // fence.
            if (!PlaceableBuildingModelsMap.ContainsKey(typeId) || PlaceableBuildingModelsMap[typeId] == null)
                return null;

            // The mapped model class is built by reflection through a constructor taking the model
            // id and the state dictionary; a class without a matching constructor makes
            // CreateInstance throw.
            BaseBuildingModel model = Activator.CreateInstance(PlaceableBuildingModelsMap[typeId], new object[] { modelId, state }) as BaseBuildingModel; 
            return model;
        }

        public static ManageBuildingAction CreateBuildingActionFromTypeId(string typeId)
        {
            // Trainstation, fence and feedmill have no entry here, so they yield null, as does
            // "none".
            if (!PlaceableBuildingActionMap.ContainsKey(typeId) || PlaceableBuildingActionMap[typeId] == null)
                return null;

            // Action classes are built through their parameterless constructor.
            ManageBuildingAction action = Activator.CreateInstance(PlaceableBuildingActionMap[typeId]) as ManageBuildingAction;
            return action;
        }

        /// <summary>
        /// A null or empty typeId returns every building definition; otherwise only definitions
        /// whose BuildingType compares equal to it.
        /// </summary>
        public static List<BuildingDef> GetBuildingDefs(string typeId = null)
        {
            List<BuildingDef> allDefs = ItemManager.GetItemDefs<BuildingDef>().ToList();

            if (string.IsNullOrEmpty(typeId))
                return allDefs;

            List<BuildingDef> defs = new List<BuildingDef>();
            foreach (BuildingDef buildingDef in allDefs)
            {
                // String.CompareTo is a culture-sensitive comparison, and a definition whose
                // BuildingType is null would throw here.
                if (!string.IsNullOrEmpty(typeId) && buildingDef.BuildingType.CompareTo(typeId) != 0)
                    continue;

                defs.Add(buildingDef);
            }
            return defs;
        }

		/// <summary>
		/// Returns null both for an unmapped type string and for "none", which is mapped to null.
		/// </summary>
		public static System.Type GetBuildingModelTypeFromTypeId(string typeId)
		{
            return PlaceableBuildingModelsMap.ContainsKey(typeId) ? PlaceableBuildingModelsMap[typeId] : null;
		}

        public static BuildingDef GetBuildingDef(string buildingId)
        {
            return ItemManager.GetItemDef<BuildingDef>(buildingId);
        }

        /// <summary>
        /// Returns the first definition, in ItemManager's order, whose DebrisClearerId equals the
        /// argument, or null.
        /// </summary>
        public static BuildingDef GetBuildingDefByDebrisClearerId(string debrisClearerId)
        {
            foreach (BuildingDef buildingDef in ItemManager.GetItemDefs<BuildingDef>())
            {
                if (buildingDef.DebrisClearerId == debrisClearerId)
                    return buildingDef;
            }
            return null;
        }

        /// <summary>
        /// Collects only buildings that unlock at exactly this level, not at or below it; for level
        /// 5 a shop item unlocking at 4 is excluded.
        /// </summary>
        public static List<BuildingDef> GetUnlockedBuildingDefsAtAccountLevel(uint accountLevel)
        {
            List<BuildingDef> buildingDefs = new List<BuildingDef>();
            // Candidates come from the shop's "building" category, so a building definition
            // without such a shop item is never returned.
            List<ShopItemDef> shopItemDefs = ShopManager.GetShopItemDefsByCategory("building");

            for (int i = 0; i < shopItemDefs.Count; ++i)
            {
                var shopItemDef = shopItemDefs[i];
                if (shopItemDef.AccountLevelToUnlock == accountLevel)
                {
                    var buildingDef = GetBuildingDef(shopItemDef.BuildingId);

                    // Shop items whose BuildingId has no building definition are skipped.
                    if (buildingDef != null)
                    {
                        buildingDefs.Add(buildingDef);
                    }
                }
            }

            return buildingDefs;
        }

        /// <summary>
        /// Scans every building definition, placed or not; compare GetPlacedBuildingDefsInGroup,
        /// which scans only registered buildings.
        /// </summary>
        public static List<BuildingDef> GetBuildingDefsInGroup(string buildingGroupId)
        {
            List<BuildingDef> buildingDefs = new List<BuildingDef>();
            foreach (BuildingDef buildingDef in ItemManager.GetItemDefs<BuildingDef>())
            {
                if (buildingDef.GroupId == buildingGroupId)
                {
                    buildingDefs.Add(buildingDef);
                }
            }
            return buildingDefs;
        }

        /// <summary>
        /// Returns the first definition in the group in ItemManager's order, or null when the group
        /// has none.
        /// </summary>
        public static BuildingDef GetAnyBuildingDefFromGroup(string buildingGroupId)
        {
            foreach (BuildingDef buildingDef in ItemManager.GetItemDefs<BuildingDef>())
            {
                if (buildingDef.GroupId == buildingGroupId)
                {
                    return buildingDef;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds one entry per placed building, so two placed buildings sharing a definition give
        /// the same definition twice.
        /// </summary>
        public static List<BuildingDef> GetPlacedBuildingDefsInGroup(string buildingGroupId)
        {
            List<BuildingDef> buildingDefs = new List<BuildingDef>();
            foreach (BaseBuilding building in buildingMap.Values)
            {
                if (building.Model.BuildingDef.GroupId == buildingGroupId)
                {
                    buildingDefs.Add(building.Model.BuildingDef);
                }
            }
            return buildingDefs;
        }

        /// <summary>
        /// As above, one entry per placed building with this definition id, so the count equals
        /// GetPlacedBuildingCountByDefId.
        /// </summary>
        public static List<BuildingDef> GetPlacedBuildingDefsByDefId(string buildingDefId)
        {
            List<BuildingDef> buildingDefs = new List<BuildingDef>();
            foreach (BaseBuilding building in buildingMap.Values)
            {
                if (building.Model.BuildingDef.Id == buildingDefId)
                {
                    buildingDefs.Add(building.Model.BuildingDef);
                }
            }
            return buildingDefs;
        }

        /// <summary>
        /// Compares Model.GroupId, while GetBuildingsOfGroup and GetPlacedBuildingDefsInGroup
        /// compare the definition's GroupId.
        /// </summary>
        public static int GetPlacedBuildingCountByGroupId(string buildingGroupId)
        {
            int count = 0;
            foreach (BaseBuilding building in buildingMap.Values)
            {
                if (building.Model.GroupId == buildingGroupId)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Counts every registered building with this definition id, whatever its construction
        /// state.
        /// </summary>
        public static int GetPlacedBuildingCountByDefId(string buildingDefId)
        {
            int count = 0;
            foreach (BaseBuilding building in buildingMap.Values)
            {
                if (building.Model.BuildingDefId == buildingDefId)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Counts buildings for which IsConstructingOrConstructed is true, so finished buildings
        /// are included alongside those under construction.
        /// </summary>
        public static int GetConstructingBuildingCountByDefId(string builngDefId)
        {
            int count = 0;
            foreach (BaseBuilding building in buildingMap.Values)
            {
                if (building.IsConstructingOrConstructed() && building.Model.BuildingDefId == builngDefId)
                {
                    count++;
                }
            }
            return count;
        }

        public static IEnumerable<DebrisClearerDef> GetDebrisClearers()
        {
            return ItemManager.GetItemDefs<DebrisClearerDef>();
        }

        public static DebrisClearerDef GetDebrisClearerDef(string debrisClearerId)
        {
            return ItemManager.GetItemDef<DebrisClearerDef>(debrisClearerId);
        }

        /// <summary>
        /// Registers a production building once; the callback is assigned rather than added, so any
        /// handler already set on OnGoodProduced is replaced.
        /// </summary>
        public static void RegisterProductionBuilding(ProductionBuilding building)
        {
            if (productionBuildings.Contains(building))
                return;
            
            building.OnGoodProduced = OnBuildingGoodProducedCallback;
            productionBuildings.Add(building);
        }

        /// <summary>
        /// Clears the callback even if the building was never registered; List.Remove simply
        /// returns false in that case.
        /// </summary>
        public static void UnregisterProductionBuilding(ProductionBuilding building)
        {
            building.OnGoodProduced = null;
            productionBuildings.Remove(building);
        }

        /// <summary>
        /// Forwards to subscribers of OnBuildingGoodProduced first, then dispatches
        /// "PRODUCTION_GOOD_COMPLETED" carrying the good id, which fires even with no subscribers.
        /// </summary>
        public static void OnBuildingGoodProducedCallback(ProductionBuilding building, string goodProduced)
        {
            if (OnBuildingGoodProduced != null)
                OnBuildingGoodProduced(building, goodProduced);

            Core.GlobalEventDispatcher.DispatchEvent("PRODUCTION_GOOD_COMPLETED", goodProduced);
        }

        /// <summary>
        /// True only for a production building with at least one queued good id; any other building
        /// type returns false.
        /// </summary>
        public static bool IsBuildingProducingGoods(BaseBuilding building)
        {
            return (building is ProductionBuilding) && ((building as ProductionBuilding).Model.QueuedGoodIds.Count > 0);
        }

        /// <summary>
        /// Returns true when there is nothing to rush, that is when the building is not
        /// constructing or has no timer, and false only when premium currency falls short.
        /// </summary>
        public static bool TryCompleteBuildingConstruction(BaseBuilding building)
        {
            if (building.Model.BuildingState == BaseBuildingModel.BuildingStates.Constructing && building.Timer != null)
            {
                // The rush price comes from the economy rules for "building-construction" applied
                // to the building's remaining timer.
                int priceToComplete = Managers.EconomyManager.GetRushCost("building-construction", building.Timer);

                // For example, a balance of 10 against a price of 12 returns false and spends
                // nothing; a balance of 12 proceeds.
                if (PlayerModel.Instance.CurrencyBalance("premium") >= priceToComplete)
                {
                    // The currency is consumed and applied before construction completes, so the
                    // charge is made before ConstructBuilding runs.
                    PlayerModel.Instance.CurrencyConsume("premium", priceToComplete).Apply();
                    // Completes construction immediately; the false argument is passed through to
                    // ConstructBuilding as it stands.
                    building.ConstructBuilding(false);
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Invokes BuildingConstructionStartedEvent for the given building; the null check lets
        /// this run with no subscribers.
        /// </summary>
        public static void BuildingConstructionStarted(BaseBuilding building)
        {
            if (BuildingConstructionStartedEvent != null)
                BuildingConstructionStartedEvent.Invoke(building);
        }

        /// <summary>
        /// Invokes BuildingConstructedEvent for the given building; the null check lets this run
        /// with no subscribers.
        /// </summary>
        public static void BuildingConstructed(BaseBuilding building)
        {
            if (BuildingConstructedEvent != null)
                BuildingConstructedEvent.Invoke(building);
        }

        /// <summary>
        /// Only the two warehouse group ids resolve; any other group returns null, as does a
        /// warehouse that has not been added yet.
        /// </summary>
        public static StorageBuilding GetStorageBuildingByGroup(string groupId)
        {
            if (groupId == BUILDING_GROUP_GOODS_WAREHOUSE)
            {
                return goodsStorageBuilding;
            }
            else if (groupId == BUILDING_GROUP_BUILDING_MATERIALS_WAREHOUSE)
            {
                return buildingMaterialsStorageBuilding;
            }
            return null;
        }

        /// <summary>
        /// Asks each registered building whether it is associated with the character and returns
        /// the first that says yes, or null.
        /// </summary>
        public static BaseBuilding GetBuildingWithAssociatedCharacter(Character character)
        {
            foreach (BaseBuilding building in buildingMap.Values)
            {
                if (building.HasAssociatedCharacter(character))
                {
                    return building;
                }
            }
            return null;
        }

        /// <summary>
        /// Usable means the building is registered, is idling or working, and does not stand in a
        /// locked region.
        /// </summary>
        public static bool IsBuildingUnlockedAndUseable(string buildingId)
        {
            BaseBuilding building = GetBuilding(buildingId);

            if (building == null)
                return false;
            
            if ((building.Model.BuildingState != BaseBuildingModel.BuildingStates.Idling) && (building.Model.BuildingState != BaseBuildingModel.BuildingStates.Working))
                return false;

            RegionDef regionDef;
            // The locked region reported through the out parameter is not used; only the boolean
            // matters here.
            return !building.Placeable.IsInLockedRegion(out regionDef);
        }

        // ----------------------------------------------------------
        // Production Buildings Slot Def helpers
        // ----------------------------------------------------------
        public static int GetDefaultProductionBuildingQueueSize(string buildingId)
        {
            // Requires LoadDefs to have loaded an entry for this id or a "default" one; without
            // either, the lookup logs an error and returns null, and reading FreeSlots then
            // throws.
            ProductionBuildingSlotDef buildingSlotDef = GetProductionBuildingSlotDef(buildingId);
            return buildingSlotDef.FreeSlots;
        }

        public static int GetMaxProductionBuildingQueueSize(string buildingId)
        {
            // TotalSlots is the upper bound a production queue can grow to, against FreeSlots as
            // the starting size; the same lookup precondition applies.
            ProductionBuildingSlotDef buildingSlotDef = GetProductionBuildingSlotDef(buildingId);
            return buildingSlotDef.TotalSlots;
        }

        /// <summary>
        /// Returns the soft currency cost of the slot after currentQueueSize, or 0 when the slot
        /// definition has no further cost entry.
        /// </summary>
        public static int GetNextSlotUnlockSoftCurrencyAmount(string buildingId, int currentQueueSize)
        {
            ProductionBuildingSlotDef.SlotCostDef slotCostDef = GetNextProductionBuildingSlotCostDef(buildingId, currentQueueSize);

            if (slotCostDef == null)
                return 0;

            return slotCostDef.SoftCurrencyAmount;
        }

        /// <summary>
        /// Same lookup as the soft currency variant, returning the premium amount, or 0 when no
        /// further slot cost exists.
        /// </summary>
        public static int GetNextSlotUnlockPremiumCurrencyAmount(string buildingId, int currentQueueSize)
        {
            ProductionBuildingSlotDef.SlotCostDef slotCostDef = GetNextProductionBuildingSlotCostDef(buildingId, currentQueueSize);

            if (slotCostDef == null)
                return 0;

            return slotCostDef.PremiumCurrencyAmount;
        }

        /// <summary>
        /// Delegates to the slot definition, so it shares the null-definition precondition of
        /// GetProductionBuildingSlotDef.
        /// </summary>
        private static ProductionBuildingSlotDef.SlotCostDef GetNextProductionBuildingSlotCostDef(string buildingId, int currentQueueSize)
        {
            ProductionBuildingSlotDef slotDef = GetProductionBuildingSlotDef(buildingId);

            return slotDef.GetNextProductionBuildingSlotCostDef(currentQueueSize);
        }

        /// <summary>
        /// Looks up the building's own entry first, then falls back to the "default" entry; returns
        /// null only when neither exists.
        /// </summary>
        private static ProductionBuildingSlotDef GetProductionBuildingSlotDef(string buildingId)
        {
            ProductionBuildingSlotDef slotDef; 

            if (productionBuildingSlotDefs.TryGetValue(buildingId, out slotDef))
            {
                return slotDef;
            }
            else if (productionBuildingSlotDefs.TryGetValue("default", out slotDef))
            {
                return slotDef;
            }
            else
            {
                // The logged message is the only signal of a missing definition; callers above
                // dereference the result without a null check.
                logger.Error("There is no ProductionBuildingSlotDef for {0} and there is no default.", buildingId);
                return null;
            }
        }

        // Finds the storage building by type
        public static StorageBuilding GetStorageBuildingByStorageType(string storageType)
        {
            switch (storageType)
            {
                case "goods":
                    return goodsStorageBuilding;

                case "build-mat":
                    return buildingMaterialsStorageBuilding;
            }
            return null;
        }

        /// <summary>
        /// Only road and fence count as repeatable; every other type string returns false.
        /// </summary>
        public static bool IsRepeatableBuildingType(string buildingType)
        {
            return buildingType == BUILDING_TYPE_ROAD || buildingType == BUILDING_TYPE_FENCE;
        }

        /// <summary>
        /// Reads a comma-separated list from the globals; when the option is missing or empty every
        /// building type is grantable.
        /// </summary>
        public static bool IsBuildingTypeGrantable(string buildingType)
        {
            string listType = GlobalsManager.Opt<string>("grantable-building-types", null);

            if (string.IsNullOrEmpty(listType))
                return true;

            // Entries are not trimmed, so for a value of "road, farm" the second entry is " farm"
            // and the type "farm" would not match.
            string[] typeList = listType.Split(',');

            if (typeList.Length == 0)
                return true;

            // With a value of "road,fence", a buildingType of "fence" is at index 1 and returns
            // true, while "farm" gives -1 and returns false.
            return (Core.ObjectUtils.IndexOf(typeList, buildingType) != -1);
        }
        // ---------------------------------------------------
        // PROPERTIES
        // ---------------------------------------------------
        public static Dictionary<string, BaseBuilding> PlacedBuildings
        {
            // Returns the live registry, not a copy, so a caller that changes it changes what
            // every query here sees.
            get { return buildingMap; }
        }

        /// <summary>
        /// Holds the definition id of every placed building regardless of state, with one entry per
        /// building, so ids can repeat.
        /// </summary>
        public static List<string> UnlockedBuildingIds
        {
            get
            {
                List<string> buildingIds = new  List<string>();

                foreach (BaseBuilding building in PlacedBuildings.Values)
                {
                    buildingIds.Add(building.Model.BuildingDefId);
                }

                return buildingIds;
            }
        }

        /// <summary>
        /// Returns a new list of every placed building regardless of state, so callers may change
        /// the list without touching the registry.
        /// </summary>
        public static List<BaseBuilding> UnlockedBuildings
        {
            get
            {
                List<BaseBuilding> buildings = new  List<BaseBuilding>();

                foreach (BaseBuilding building in PlacedBuildings.Values)
                {
                    buildings.Add(building);
                }

                return buildings;
            }
        }

        /// <summary>
        /// Each of these getters returns the reference cached by AddBuilding, or null when no
        /// building of that kind has been added.
        /// </summary>
        public static TownHallBuilding TownHallBuilding
        {
            get
            {
                return townHallBuilding;
            }
        }

        public static StorageBuilding GoodsStorageBuilding
        {
            get
            {
                return goodsStorageBuilding;
            }
        }

        public static StorageBuilding BuildingMaterialsStorageBuilding
        {
            get
            {
                return buildingMaterialsStorageBuilding;
            }
        }

        public static TrainStationBuilding TrainStationBuilding
        {
            get
            {
                return trainStationBuilding;
            }
        }

        public static TimedOrdersBuilding TimedOrdersBuilding
        {
            get
            {
                return timedOrdersBuilding;
            }
        }

        public static FeedingBuilding FeedingBuilding
        {
            get
            {
                return feedingBuilding;
            }
        }

        public static FishingPondBuilding FishingBuilding
        {
            get
            {
                return fishingBuilding;
            }
        }

        public static DailyQuestBuilding DailyQuestBuilding
        {
            get
            {
                return dailyQuestBuilding;
            }
        }
    }
}
