/*
 * Holds the string keys for the game's music, ambience and sound effect clips, one constant per
 * clip, so callers share a single name instead of repeating literals. Each value is its constant
 * name in lowercase, beginning with a mus, sfx or amb prefix.
 */
namespace Kitty
{
    /// <summary>
    /// These are const fields, so their values are compiled into each calling assembly, and
    /// changing one only takes effect once those callers are rebuilt.
    /// </summary>
    public static class AudioConsts
    {
        /// <summary>
        /// Only the first two keys use the mus prefix.
        /// </summary>
        public const string MUS_GAMELOOP = "mus_gameloop";
        public const string MUS_INTRO = "mus_intro";
        public const string SFX_DEFAULT_CLICK = "sfx_default_click";
        public const string SFX_BUILDING_PICKUP = "sfx_building_pickup";
        public const string SFX_BUILDING_PLACEMENT = "sfx_building_placement";
        public const string SFX_BUILDING_ROTATE = "sfx_building_rotate";
        /// <summary>
        /// Three numbered construction keys exist, 01 through 03, so a caller picking one by number
        /// must stay in that range.
        /// </summary>
        public const string SFX_BUILDING_CONSTRUCTION_01 = "sfx_building_construction_01";
        public const string SFX_BUILDING_CONSTRUCTION_02 = "sfx_building_construction_02";
        public const string SFX_BUILDING_CONSTRUCTION_03 = "sfx_building_construction_03";
        public const string SFX_COLLECT_DOOBER = "sfx_collect_doober";
        public const string SFX_COLLECT_GEMS = "sfx_collect_gems";
        public const string SFX_ITEM_TO_STORAGE = "sfx_item_to_storage";
        public const string SFX_RECEIVE_COIN = "sfx_receive_coin";
        public const string SFX_RECEIVE_XP = "sfx_receive_xp";
        public const string SFX_REMOVE_MAP_OBJECT = "sfx_remove_map_object";
        public const string SFX_PLANT_GOOD = "sfx_plant_good";
        public const string SFX_HARVEST_GOOD = "sfx_harvest_good";
        public const string SFX_START_PRODUCTION_ITEM = "sfx_start_production_item";
        public const string SFX_TRAIN_ARRIVES = "sfx_train_arrives";
        public const string SFX_TRAIN_DEPARTS = "sfx_train_departs";
        /// <summary>
        /// This is the only amb-prefixed key, so code that sorts keys by prefix will treat it apart
        /// from the sfx building keys around it.
        /// </summary>
        public const string AMB_BUILDING_FRANNYSFARM = "amb_building_frannysfarm";
        /// <summary>
        /// From here through the fishing pond, each key follows the sfx_building_ pattern with a
        /// building name appended.
        /// </summary>
        public const string SFX_BUILDING_COW_PASTURE = "sfx_building_cow_pasture";
        public const string SFX_BUILDING_CHICKEN_COOP = "sfx_building_chicken_coop";
        public const string SFX_BUILDING_PIG_PEN = "sfx_building_pig_pen";
        public const string SFX_BUILDING_BAKERY = "sfx_building_bakery";
        public const string SFX_BUILDING_BREAKFAST_DINER = "sfx_building_breakfast_diner";
        public const string SFX_BUILDING_SHEEP_PEN = "sfx_building_sheep_pen";
        public const string SFX_BUILDING_ALPACA_PEN = "sfx_building_alpaca_pen";
        public const string SFX_BUILDING_LOOM = "sfx_building_loom";
        public const string SFX_BUILDING_ITALIAN_RESTAURANT = "sfx_building_italian_restaurant";
        public const string SFX_BUILDING_TAILOR = "sfx_building_tailor";
        public const string SFX_BUILDING_BEE_HIVE = "sfx_building_bee_hive";
        public const string SFX_BUILDING_CREAMERY = "sfx_building_creamery";
        public const string SFX_BUILDING_FEED_MILL = "sfx_building_feed_mill";
        public const string SFX_BUILDING_PIE_OVEN = "sfx_building_pie_oven";
        public const string SFX_BUILDING_KIBBLE_KANTINA = "sfx_building_kibble_kantina";
        public const string SFX_BUILDING_MINE = "sfx_building_mine";
        public const string SFX_BUILDING_CONCESSION_STAND = "sfx_building_concession_stand";
        public const string SFX_BUILDING_FISHING_POND = "sfx_building_fishing_pond";
        /// <summary>
        /// The remaining keys are not tied to any named building.
        /// </summary>
        public const string SFX_PRODUCTION_SELECT = "sfx_production_select";
        public const string SFX_LEVEL_UP = "sfx_level_up";
        public const string SFX_RUSH_BUTTON = "sfx_rush_button";
        public const string SFX_CLEAN_BUILDING = "sfx_clean_building";
        public const string SFX_CHARACTER_DIALOGUE_POPUP = "sfx_character_dialogue_popup";
        public const string SFX_MISSING_RESOURCES = "sfx_missing_resources";
        public const string SFX_FOG_LIFT = "sfx_fog_lift";
        public const string SFX_INCREASE_STORAGE = "sfx_increase_storage";
    }
}
