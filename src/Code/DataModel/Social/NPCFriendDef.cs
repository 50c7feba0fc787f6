using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using gs.data;
using log = gs.log;
using gs; 

namespace Kitty.DataModel.Social
{
    /// <summary>
    /// NPC friend built from one raw entry of the "npcs" config array. It is not a BaseDefinition,
    /// so it is built from the entry object directly.
    /// </summary>
    public class NPCFriendDef
    {
        public const string CONFIG_KEY = "npcs";

        /// <summary>
        /// The user identifier key.
        /// </summary>
        private const string USER_ID_KEY = "userid";

        /// <summary>
        /// The name key.
        /// </summary>
        private const string NAME_KEY = "name";

        /// <summary>
        /// The name of the world to which the player was logged into.
        /// </summary>
        private const string WORLD_NAME_KEY = "worldname";

        /// <summary>
        /// The level key.
        /// </summary>
        private const string LEVEL_KEY = "level";

        /// <summary>
        /// The icon key.
        /// </summary>
        private const string ICON_KEY = "icon";

        /// <summary>
        /// The character key.
        /// </summary>
        private const string CHARACTER_KEY = "character";

        /// <summary>
        /// The friend key.
        /// </summary>
        private const string FRIEND_KEY = "friend";

        /// <summary>
        /// The help cooldown key.
        /// </summary>
        private const string HELP_COOLDOWN_KEY = "helpcooldown";

        /// <summary>
        /// Config is never null, because an empty object replaces a null argument. Missing keys
        /// give null strings, Level 0 and IsFriend false.
        /// </summary>
        public NPCFriendDef(object config = null)
        {
            this.Config = config ?? (Dictionary<string, object>)Data.Obj(new object[0]);

            this.UserId =            config.Opt<string>(USER_ID_KEY, null);
            this.FriendName=              config.Opt<string>(NAME_KEY, null);
            this.WorldName=              config.Opt<string>(WORLD_NAME_KEY, null);
            this.Level=                config.Opt<int>(LEVEL_KEY, 0);
            this.IconId=             config.Opt<string>(ICON_KEY, null);
            this.CharacterId=        config.Opt<string>(CHARACTER_KEY, null);
            this.IsFriend=       config.Opt<bool>(FRIEND_KEY, false);
            // The helpcooldown string is turned into a TimeSpan by
            // TimeUtils.FormattedTimeToTimeSpan.
            this.HelpCooldown = TimeUtils.FormattedTimeToTimeSpan(config.Opt<string>(HELP_COOLDOWN_KEY, null), true);
        }

        /// <summary>
        /// Get data as set by GS
        /// </summary>
        public object Config
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the user identifier.
        /// </summary>
        /// <value>The user identifier.</value>
        public string UserId
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the friend name.
        /// </summary>
        /// <value>The name of the friend.</value>
        public string FriendName
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the name of the world to which the player was logged into.
        /// </summary>
        public string WorldName
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the level.
        /// </summary>
        /// <value>The level.</value>
        public int Level
        {
            get;
            private set;
        }

        /// <summary>
        /// The character id bound to this friend
        /// </summary>
        public string CharacterId
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the icon identifier.
        /// </summary>
        /// <value>The icon identifier.</value>
        public string IconId
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is friend.
        /// </summary>
        /// <value><c>true</c> if this instance is friend; otherwise, <c>false</c>.</value>
        public bool IsFriend
        {
            get;
            private set;
        }

        public TimeSpan HelpCooldown
        {
            get;
            private set;
        }

        /// <summary>
        /// Utility method that returns the def with a given user Id. 
        /// </summary>
        public static NPCFriendDef GetDef(string userId)
        {
            // This pulls from the config every time, even if the def hasn't changed.
            object[] data = GSUtils.OptArray<object>(Kitty.Managers.KittyDataManager.Config, CONFIG_KEY, x => x, null);
            if (data == null)
            {
                return null;
            }

            foreach (object config in data)
            {
                NPCFriendDef def = new NPCFriendDef(config);
                if (def.UserId == userId)
                {
                    return def;
                }
            }

            return null;
        }
    }
}
