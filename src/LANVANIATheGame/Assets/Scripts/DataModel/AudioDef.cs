/*
 * Definition for one audio entry at "audio.<id>", exposing its asset id and load preference.
 */
using gs.data;

namespace Kitty.DataModel
{
    public class AudioDef : BaseDefinition
    {
        public const string CONFIG_PATH = "audio";

        public const string AUDIO_ASSET_ID_KEY = "audioassetid";
        public const string LOAD_PREFERENCE_KEY = "loadpreference";

        public AudioDef(string id) : base(id)
        {
            fullConfigPath = CONFIG_PATH + "." + id;
            CacheGSData();
        }

        /// <summary>
        /// This is left empty, so nothing is cached and the base caching step is not run. Both
        /// properties query Config on every read instead.
        /// </summary>
        protected override void CacheGSData()
        {
            
        }

        public string AudioAssetId
        {
            get
            {
                // An empty string is the default passed for a missing key.
                return Config.Opt<string>( AUDIO_ASSET_ID_KEY, string.Empty);   
            }
        }

        public string LoadPreference
        {
            get
            {
                return Config.Opt<string>(LOAD_PREFERENCE_KEY, string.Empty);
            }
        }
    }
}
