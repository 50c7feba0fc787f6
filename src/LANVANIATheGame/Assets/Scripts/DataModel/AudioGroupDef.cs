/*
 * Definition for a group of audio ids read from "audiogroups.<id>", from which one id can be
 * picked at random.
 */
using System.Collections.Generic;
using UnityEngine;
using gs;
using gs.data;

namespace Kitty.DataModel
{
    public class AudioGroupDef : BaseDefinition
    {
        public const string CONFIG_PATH = "audiogroups";

        public const string AUDIO_ID_BASE_KEY = "audioid";

        static gs.log.Logger logger = LoggerFactory.GetLogger<AudioGroupDef>();

        private List<string> audioDefIdList = new List<string>();

        public AudioGroupDef(string id) : base(id)
        {
            fullConfigPath = CONFIG_PATH + "." + id;
            CacheGSData();
        }

        protected override void CacheGSData()
        {
            // Reads the numbered keys audioid1, audioid2 and so on, stopping at the first missing
            // one. If audioid1, audioid2 and audioid4 are present, only the first two are kept.
            int count = 1;
            string audioId = Config.Opt<string>(AUDIO_ID_BASE_KEY + count.ToString());
            while(audioId != null)
            {
                audioDefIdList.Add(audioId);
                count++;
                audioId = Config.Opt<string>(AUDIO_ID_BASE_KEY + count.ToString());
            }
        }

        public string GetRandomAudioDefId()
        {
            if(audioDefIdList.Count == 0)
            {
                logger.Error("No audio def ids present for audio group with id '{0}'", Id);
                return null;
            }
            // Unity's integer Random.Range excludes the upper bound, so index runs from 0 to Count
            // - 1. An empty list has already logged an error and returned null above.
            var index = Random.Range(0, audioDefIdList.Count);
            return audioDefIdList[index];
        }

        public List<string> AudioDefIds
        {
            get
            {
                return audioDefIdList;
            }
        }
    }
}
