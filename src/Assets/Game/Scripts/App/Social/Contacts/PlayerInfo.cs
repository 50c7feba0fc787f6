using System;
using System.Collections.Generic;

namespace Kitty.Social.Contacts
{
    /// <summary>
    /// Encapsulates the information we're interested in when finding out about player data.
    /// </summary>
    public class PlayerInfo
    {
        /// <summary>
        /// The state path for the player's name/title.
        /// </summary>
        private const string CITY_NAME_STATE_PATH = "world.name";

        /// <summary>
        /// The state path for the player's level.
        /// </summary>
        private const string PLAYER_LEVEL_STATE_PATH = "account.level";

        /// <summary>
        /// The states to update on the server when we want the information needed.
        /// </summary>
        public static readonly string[] STATE_PATHS = 
            {   CITY_NAME_STATE_PATH
            ,   PLAYER_LEVEL_STATE_PATH
            };

        /// <summary>
        /// Initializes a new instance of the <see cref="Kitty.Social.Contacts.PlayerInfo"/> class.
        /// </summary>
        public PlayerInfo ()
        {
        }

        /// <summary>
        /// Gets or sets the player's name/title.
        /// </summary>
        /// <value>The name of the player.</value>
        public string CityName { get; set; }

        /// <summary>
        /// Gets or sets the player's level.
        /// </summary>
        /// <value>The player level.</value>
        public int PlayerLevel { get; set; }

        /// <summary>
        /// Creates a PlayerInfo instance from a JSON object.
        /// </summary>
        /// <param name="json">A JSON object.</param>
        /// <exception cref="ArgumentException" />
        /// <returns></returns>
        public static PlayerInfo FromJson(object json)
        {
            // A non-dictionary input gives null here; the indexer below then throws inside the
            // try, so callers still receive ArgumentException.
            IDictionary<string, object> data = json as IDictionary<string, object>;

            try
            {
                PlayerInfo info  = new PlayerInfo();
                info.CityName    = (string)data[CITY_NAME_STATE_PATH];
                // The level arrives boxed as a long and must be unboxed as long first, since
                // unboxing straight to int throws. Values outside int range wrap in an unchecked
                // context.
                info.PlayerLevel = (int)(long)data[PLAYER_LEVEL_STATE_PATH];

                return info;
            }
            catch (Exception e)
            {
                throw new ArgumentException("Invalid JSON", "json", e);
            }
        }

        /// <summary>
        /// Converts this instance into a JSON object.
        /// </summary>
        /// <returns></returns>
        public object ToJson()
        {
            var result = new Dictionary<string, object>();
            result.Add(CITY_NAME_STATE_PATH, this.CityName);
            // Stored as long so that FromJson's (int)(long) unboxing accepts what ToJson produces.
            result.Add(PLAYER_LEVEL_STATE_PATH, (long)this.PlayerLevel);
            return result;
        }
    }

}
