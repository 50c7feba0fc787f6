namespace Kitty
{
    /// <summary>
    /// Values are const, so they are copied into each caller at compile time. Changing a value only
    /// takes effect once the code that uses it is rebuilt. Case and spacing are part of each value.
    /// </summary>
    public static class AnalyticsConsts
    {
        /// <summary>
        /// Action names keep mixed case and spaces. For example, "Store In Inventory" sits next to
        /// "Store in building storage".
        /// </summary>
        public static class Actions
        {
            public const string ADD = "Add";
            public const string COLLECT = "Collect";
            public const string DEBUG_ADD = "Debug Add";
            public const string FB_CONNECT = "FB connect";
            public const string FEATURE_UNLOCK = "Feature unlock";
            public const string HURRY = "Hurry";
            /// <summary>
            /// Shares its name with Categories.INVALID, but the values differ: "INVALID ACTION" and
            /// "INVALID CATEGORY".
            /// </summary>
            public const string INVALID = "INVALID ACTION";
            public const string MISSING_COINS = "Missing coins";
            public const string MISSING_RESOURCE = "Missing resource";
            public const string ORDER_COMPLETION = "Order completion";
            public const string PURCHASE = "Purchase";
            public const string RECEIVED_FROM_QUEST = "Received from quest";
            public const string RECEIVED_GIFT = "Received gift";
            public const string RUSH_NEW_TASK = "Rush new task";
            public const string SELL = "Sell";
            public const string STARTING_BALANCE = "Starting balance";
            public const string STORE_IN_BUILDING_STORAGE = "Store in building storage";
            public const string STORE_IN_INVENTORY = "Store In Inventory";
            /// <summary>
            /// The value is "Tier completion", not the constant's name.
            /// </summary>
            public const string TIER_COMPLETE = "Tier completion";
            public const string TRAIN_COOLDOWN = "Train cooldown";
            public const string TRUCK_COOLDOWN = "Truck cooldown";
            public const string URL_CLICK = "Url Click";
            public const string USE = "Use";
            public const string USED_FISHING_TOOL = "Used fishing tool";

            public const string HELP = "Help";
        }

        /// <summary>
        /// Category values mix lowercase ("farm", "trainstation"), uppercase ("FLOW", "CRM") and
        /// title case, and they are used exactly as written.
        /// </summary>
        public static class Categories
        {
            /// <summary>
            /// This "unknown" is a separate value from Defaults.DEFAULT_CATEGORY ("Unknown
            /// category"). The two are not interchangeable.
            /// </summary>
            public const string UNKNOWN_CATEGORY = "unknown";
            public const string ACHIEVEMENT = "Achievement";
            public const string BAITSHOP = "Baitshop";
            public const string BONUS = "Bonus";
            public const string BUILDING_SHOP = "Building shop";
            public const string BUILDING_STORAGE = "Building Storage";
            public const string CRM = "CRM";
            public const string DAILY_QUEST = "Daily quest";
            public const string DEBRIS = "Debris";
            public const string DEBUG_CONSOLE = "Debug Console";
            /// <summary>
            /// The value is the short form "Deco".
            /// </summary>
            public const string DECORATION = "Deco";
            public const string FARM = "farm";
            public const string FARM_PLOT = "Farm plot";
            public const string FEEDING = "Feeding";
            public const string FISHING = "Fishing";
            public const string FLOW = "FLOW";
            public const string GIFT = "Gift";
            public const string GUILDS = "Guilds";
            public const string GUILD_EVENT = "Guild event";
            public const string IAP = "IAP";
            public const string INVALID = "INVALID CATEGORY";
            public const string INVENTORY = "Inventory";
            public const string KITTEN = "Kitten";
            public const string LAND_EXPAND = "Land expand";
            public const string LEVEL_UP = "Level up";
            public const string LOCK_BOX = "Lockbox";
            public const string LOOT = "Loot";
            public const string MARKET = "Market";
            public const string MILL = "Mill";
            public const string OFFERWALL = "Offerwall";
            public const string QUEST = "Quest";
            public const string REWARDED_VIDEO = "Rewarded video";
            public const string SUPPORT = "Support";
            public const string STORAGE = "Storage";
            /// <summary>
            /// The value is "trainstation", not "train".
            /// </summary>
            public const string TRAIN = "trainstation";
            public const string TREE = "Tree";

            public const string TIMED_ORDER = "timedorderbuilding";
            public const string SHINDIG = "shindig";
            public const string MINIGAME = "minigame";
        }

        /// <summary>
        /// Parameter keys in lowercase snake case. Some constant names differ from their values,
        /// e.g. MISSION_CD and XP_CD.
        /// </summary>
        public static class DataTypes
        {
            public const string ACTION = "action";                                  // name of the action
            public const string ACTION_ID = "action_id";                            // identifier for the action
            public const string ADVERTISER_ID = "advertiser_id";                    // identifier for the advertiser that provided a reward/popup
            public const string APPLICATION_CD = "application_cd";                  // app version
            public const string BACKEND_ID = "backend_id";                          // identifier for the user on the backend
            public const string BUNDLE_ID = "bundle_id";                            // identifier for the package
            public const string CATEGORY = "category";                              // name of the area of the game that is tracking analytic event
            public const string CLICK_CD = "click_cd";                              // identifier for the click
            public const string COMP_RATE = "comp_rate";                            // completion rate
            public const string CONNECTION_TYPE = "connection_type";                // name of the connection type
            /// <summary>
            /// Uses the same key "amount" as ITEM_AMOUNT, so both constants name one parameter.
            /// Changing one does not change the other.
            /// </summary>
            public const string CURRENCY_AMOUNT = "amount";                         // value of currency in transaction
            public const string CURRENCY_CD = "currency_cd";                        // type of currency in transaction
            public const string ERROR_CD = "error_cd";                              // name of the error
            public const string ERROR_DESC = "error_desc";                          // description of the error
            public const string EVENT_ID = "event_id";
            public const string FACEBOOK_ID = "facebook_id";                        // identifier for the user in facebook
            public const string GAME_BALANCE_JITEM_BAL = "jitem_bal";               // json string representing all shiftable currencies
            public const string GAME_BALANCE_JSIZE = "jsize";                       // json string representing all nshiftable currencies
            public const string GAME_STATS_AVG_FPS = "fps";                         // frames per second
            public const string GAME_STATS_DISK = "disk";                           // available disk space
            public const string GAME_STATS_MAX_MEM = "max_mem";                     // maximum memory usage
            public const string GAME_STATS_MEM = "mem";                             // current memory
            public const string GAME_STATS_MIN_FPS = "min_fps";                     // min frames per second
            public const string GAME_STATS_POSITION = "position";
            public const string GAME_STATS_TOTAL_DISK = "total_disk";               // total available disk space
            public const string GAME_STATS_TOTAL_MEMORY = "total_memory";           // total memory
            public const string GIFT_ID = "gift_id";                                // identifier for the gift
            public const string HELP_IND = "help_ind";                              // 1 - someone help you, o - someone accepted help
            public const string ITEM_AMOUNT = "amount";                             // currency amount
            public const string ITEM_BALANCE = "item_bal";                          // item item_qty balance
            public const string ITEM_ID = "item_id";                                // identifier for the item
            public const string ITEM_QUANTITY = "item_qty";                         // amount of items in transaction
            public const string ITEM_SKU = "item_sku";                              // stock keeping unit identifier for the item
            public const string ITEM_TYPE = "item_type";                            // item type
            public const string JUDI = "judi";                                      // Analytics ID equivalent
            public const string LANGUAGE = "language";                              // device's langauge
            public const string LAST_INVITE_REQUEST_ID = "last_invite_request_id";  // request id we're expecting gift from
            public const string LEVEL_CD = "level_cd";                              // current player level
            public const string LOC = "loc";
            /// <summary>
            /// The value is "mission_id" despite the _CD name. QUEST_ID is a separate key,
            /// "quest_id".
            /// </summary>
            public const string MISSION_CD = "mission_id";                          // current quest id
            public const string NETWORK_ID = "network_id";                          // identifier for the network that provided a reward/popup
            public const string OUTPUT_RESOURCE_ID = "output_resource_id";          // identifier for the output resource
            public const string POPUP_CD = "popup_cd";                              // identifier for the popup
            public const string PREMIUM_BALANCE = "hc_bal";                         // balance of the premium currency
            public const string PRIVACY = "privacy";
            public const string QUEST_ID = "quest_id";                              // identifier for quest
            public const string RANK = "rank";                                      // order of acceptance
            public const string RECIPIENT_ID = "recipient_id";                      // who you're sending the asset or request
            public const string REQUEST_ID = "request_id";                          // unique id for request
            public const string RESULT_TYPE = "result_type";
            public const string SENDER_ID = "sender_id";                            // facebook identifier of the sender
            public const string SESSION_TYPE = "session_type";
            public const string SOCIAL_REF = "social_ref";                          // specific ref or standard
            public const string SOFT_BALANCE = "sc_bal";                            // balance of the soft currency
            public const string SRC = "src";
            public const string STORE_TRANSACTION_ID = "store_transaction_id";      // unique id for the store transaction
            public const string SUB_EVENT_ID = "sub_event_id";
            public const string TARGET_ID = "target_id";                            // target of the click action
            public const string TASK_ASSIG_QTY = "task_assig_qty";                  // amount of resources to create for the recipient
            public const string TASK_ID = "task_id";                                // identifier for current task
            public const string TASK_REQ_QTY = "task_req_qty";                      // amount of task made for the recipient
            public const string TEAM_DESC = "team_desc";                            // small introduction of the team
            public const string TEAM_ID = "team_id";                                // a unique id for the team
            public const string TEAM_MIN_LEVEL = "team_min_level";
            public const string TEAM_NAME = "team_name";                            // name of the team
            public const string TOKEN_ID = "token_id";                              // identifier for the current token
            public const string TOT_TIME = "tot_time";                              // time spent on the screen
            public const string TYPE_ID = "type_id";
            public const string USER_BIRTH_DATE = "user_birth_date";                // birth date
            public const string USER_EMAIL = "user_email";                          // mail of the user
            public const string USER_GENDER = "user_gender";                        // M ou F
            public const string USER_NAME = "user_name";                            // real name of the user
            /// <summary>
            /// The value is "sub_level_cd", not "xp_cd".
            /// </summary>
            public const string XP_CD = "sub_level_cd";                             // Sub player level
            /// <summary>
            /// Key "cmd_id", grouped with the "cmd_index" and "cmd_phase" keys below.
            /// </summary>
            public const string QUEST_COMMAND_ID = "cmd_id";

            /// <summary>
            /// <c>QUEST_COMMAND_INDEX</c> parameter is added to all events that originate from a quest command.
            /// </summary>
            public const string QUEST_COMMAND_INDEX = "cmd_index";

            /// <summary>
            /// <c>QUEST_COMMAND_PHASE</c> parameter is added to all events that originate from a quest command.
            /// </summary>
            public const string QUEST_COMMAND_PHASE = "cmd_phase";

            public const string GROUP_ID = "group_id"; // A/B testing result
            public const string TEST_ID = "test_id"; // A/B testing result
        }

        /// <summary>
        /// Fallback texts. These are distinct from Categories.UNKNOWN_CATEGORY and from the INVALID
        /// values in Actions and Categories.
        /// </summary>
        public static class Defaults
        {
            public const string DEFAULT_ACTION = "Unknown action";
            public const string DEFAULT_CATEGORY = "Unknown category";
            public const string DEFAULT_ITEM_ID = "Unknown Item Id";
        }

        /// <summary>
        /// Every hook value equals its constant name in upper case, e.g. GAME_BALANCE is
        /// "GAME_BALANCE".
        /// </summary>
        public static class Hooks
        {
            public const string APP_ERROR = "APP_ERROR";
            public const string APP_INIT_END = "APP_INIT_END";
            public const string APP_INIT_START = "APP_INIT_START";
            public const string APP_ITEM_CLICKED = "APP_ITEM_CLICKED";
            public const string APP_ITEM_SHOWED = "APP_ITEM_SHOWED";
            public const string APP_ITEMLOAD_END = "APP_ITEMLOAD_END";
            public const string APP_ITEMLOAD_START = "APP_ITEMLOAD_START";
            public const string APP_POPUP_SHOWED = "APP_POPUP_SHOWED";
            public const string APP_POPUP_CLICKED = "APP_POPUP_CLICKED";
            public const string GAME_BALANCE = "GAME_BALANCE";
            public const string GAME_BONUS = "GAME_BONUS";
            public const string GAME_ITEMBUY = "GAME_ITEMBUY";
            public const string GAME_ITEMSELL = "GAME_ITEMSELL";
            public const string GAME_POWERUP = "GAME_POWERUP";
            public const string GAME_STATS = "GAME_STATS";
            public const string GAME_STOREBUY = "GAME_STOREBUY";
            public const string GAME_TUTORIALSKIP = "GAME_TUTORIALSKIP";
            public const string GAME_TUTORIALSTEP = "GAME_TUTORIALSTEP";
            public const string LEVEL_UP = "LEVEL_UP";
            public const string QUEST_COMPLETE = "QUEST_COMPLETE";
            public const string QUEST_START = "QUEST_START";
            public const string SESSION_DATA = "SESSION_DATA";
            public const string SOCIAL_ASKGIFT = "SOCIAL_ASKGIFT";
            public const string SOCIAL_CLICK = "SOCIAL_CLICK";
            public const string SOCIAL_CONNECT = "SOCIAL_CONNECT";
            public const string SOCIAL_CONNECT_START = "SOCIAL_CONNECT_START";
            public const string SOCIAL_SENDGIFT = "SOCIAL_SENDGIFT";
            public const string SOCIAL_RECEIVEGIFT = "SOCIAL_RECEIVEGIFT";
            public const string TASK_START = "TASK_START";
            public const string TASK_UPDATE = "TASK_UPDATE";
            public const string TEAM_EVENT = "TEAM_EVENT";
            public const string TEAM_MEMBER_EVENT = "TEAM_MEMBER_EVENT";
            public const string TRANSACTION = "TRANSACTION";
            public const string ABTEST_GROUP = "ABTEST_GROUP";
        }

        /// <summary>
        /// Item ids are lowercase words with no separators, e.g. "worldoninit".
        /// </summary>
        public static class ItemLoadItemIds
        {
            public const string INTRO_VIDEO = "introvideo";
            public const string GS_INIT = "gs";
            public const string PLAYER_INIT = "player";
            public const string MANAGER_INIT = "managers";
            public const string WORLD_STATE = "world";
            public const string WORLD_ASSETS = "worldassets";
            public const string WORLD_QUEST = "worldquest";
            public const string WORLD_INIT_WORLD = "initworld";
            public const string WORLD_ON_INIT = "worldoninit";
        }

        /// <summary>
        /// Two-letter codes: "AM" and "FB".
        /// </summary>
        public static class NetworkType
        {
            public const string INTERNAL = "AM";
            public const string FACEBOOK = "FB";
        }

        /// <summary>
        /// Mixes parameter keys ("event_unix_tm", "step_num") with action labels ("Upgrade",
        /// "Create guild", "Reset spinner").
        /// </summary>
        public static class Others
        {
            public const string EVENT_UNIX_TIMESTAMP = "event_unix_tm";
            public const string STEP_NUM = "step_num";
            public const string UPGRADE = "Upgrade";
            public const string CREATE_GUILD = "Create guild";
            public const string RESET_SPINNER = "Reset spinner";
        }

        /// <summary>
        /// Social ref values are lowercase snake case.
        /// </summary>
        public static class SocialRefs
        {
            // social refs
            public const string AUTO_CONNECT = "auto_connect";
            public const string DEBUG = "debug";
            public const string FB_INCENT_CONNECT = "fb_incent_connect";
            public const string SETTINGS_MENU = "settings_menu";
            public const string SOCIAL_HUB = "social_hub";
            public const string UNKNOWN_CRM = "unknown_crm";
        }
    }
}
