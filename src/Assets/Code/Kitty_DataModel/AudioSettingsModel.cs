/*
 * Persists sound and music on/off flags in a dictionary kept at the "audiosettings" path of
 * KittyDataManager.State. When State is null on construction, an empty dictionary is stored there
 * first, so the property setters have somewhere to write.
 */
namespace Kitty.DataModel {
    using Kitty.Managers;
    using gs.data;

    public class AudioSettingsModel : BaseModel
    {
        public const string STATE_PATH = "audiosettings";

        public const string SOUND_ON_KEY = "soundon";
        public const string MUSIC_ON_KEY = "musicon";

        public AudioSettingsModel()
        {
            fullStatePath = STATE_PATH;

            if (State == null)
            {
                Data.Set(KittyDataManager.State, STATE_PATH, new System.Collections.Generic.Dictionary<string, object>());               
            }
        }

        public bool SoundOn
        {
            get
            {
                // A missing key reads as true, so both sound and music count as on until a value
                // is set.
                return Data.Opt<bool>(State, SOUND_ON_KEY, true);
            }
            set
            {
                Data.Set(State, SOUND_ON_KEY, value);                
            }
        }

        public bool MusicOn
        {
            get
            {
                return Data.Opt<bool>(State, MUSIC_ON_KEY, true);
            }
            set
            {
                Data.Set(State, MUSIC_ON_KEY, value);             
            }
        }
    }
}
