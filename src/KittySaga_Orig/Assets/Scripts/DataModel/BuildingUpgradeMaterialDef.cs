/*
 * Item definition for one building upgrade material, read from "buildingupgradematerials.<id>" and
 * cached in the constructor, including its building type.
 */
using gs;

namespace Kitty.DataModel
{
    public class BuildingUpgradeMaterialDef : ItemDef
    {
        public const string CONFIG_PATH = "buildingupgradematerials";

        public const string BUILDING_TYPE_KEY = "buildingtype";

        static gs.log.Logger logger = LoggerFactory.GetLogger<BuildingUpgradeMaterialDef>();

        string cachedBuildingType;

        public BuildingUpgradeMaterialDef(string id)
            : base(id)
        {
            fullConfigPath = CONFIG_PATH + "." + id;
            CacheGSData();
        }

        /// <summary>
        /// Runs the base caching first, then reads the building type. A missing or unreadable value
        /// only logs an error with the id, so BuildingType may have no usable value.
        /// </summary>
        protected override void CacheGSData()
        {
            base.CacheGSData();

            // Cache Building Type
            if (!TryGetConfigProperty(BUILDING_TYPE_KEY, out cachedBuildingType))
            {
                logger.Error(string.Format("Building Upgrade Material {0} has an invalid Building Type", id));
            }
        }

        public string BuildingType
        {
            get
            {
                return cachedBuildingType;
            }
        }
    }
}
