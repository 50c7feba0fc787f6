/*
 * Definition for one building material item, read from the "buildingmaterials.<id>" config path
 * and cached when it is constructed.
 */
using gs.util;

namespace Kitty.DataModel
{
    public class BuildingMaterialDef : ItemDef
    {
        public const string CONFIG_PATH = "buildingmaterials";

        public BuildingMaterialDef(string id) : base(id)
        {
            fullConfigPath = CONFIG_PATH + "." + id;
            CacheGSData();
        }
    }
}
