/*
 * Unity asset that maps a quest and phase pair to a JSON list of commands, held as two parallel
 * serialized arrays where CommandData[i] belongs to Identifiers[i]. Lookups build a lowercase
 * "quest.phase" key, scan Identifiers once and remember the index, misses included, in
 * cachedIndexes until Dispose clears it.
 */
using gs;
using System.Collections.Generic;
using gs.data;
using UnityEngine;
using Log = gs.log;

namespace Kitty.DataModel
{
    public class QuestDataScriptableObject : ScriptableObject
    {
        private const string FORMAT = "{0}.{1}";

        private const int NO_COMMANDS_INDEX = -1;

        [SerializeField]
        public string[] Identifiers;

        [SerializeField]
        public string[] CommandData;

        private Dictionary<string, int> cachedIndexes = new Dictionary<string, int>();


        #region public

        public QuestDataScriptableObject()
        {

        }

        public void Dispose()
        {
            this.cachedIndexes.Clear();
        }

        public bool HasCommands(string questId, string questPhase)
        {
            return (this.GetCommandsIndex(questId, questPhase) != NO_COMMANDS_INDEX);
        }

        public List<object> GetCommands(string questId, string questPhase)
        {
            int index = this.GetCommandsIndex(questId, questPhase);
            if (index != NO_COMMANDS_INDEX)
            {
                // The stored string is parsed again on every call; a top-level value that is not a
                // list makes the as-cast yield null.
                return JSON.Parse(this.CommandData[index]) as List<object>;
            }
            return null;
        }

        #endregion


        #region private

        private int GetCommandsIndex(string questId, string questPhase)
        {
            string key = this.GetKey(questId, questPhase);
            int index = NO_COMMANDS_INDEX;
            if (this.cachedIndexes.TryGetValue(key, out index))
            {
                return index;
            }

            for (int i = 0; i < this.Identifiers.Length; i++)
            {
                // Identifiers are compared exactly against the lowercased key, so stored entries
                // must already be lowercase to be found.
                if (this.Identifiers[i] == key)
                {
                    this.cachedIndexes.Add(key, i);
                    return i;
                }
            }

            // Misses are cached too, so later calls for an unknown pair skip the scan; changes to
            // the arrays are not seen until Dispose clears the cache.
            this.cachedIndexes.Add(key, NO_COMMANDS_INDEX);
            return NO_COMMANDS_INDEX;
        }

        private string GetKey(string questId, string questPhase)
        {
            // Example: ("Q1", "Start") gives "q1.start". A null questId or questPhase throws here.
            return string.Format(FORMAT, questId.ToLower(), questPhase.ToLower());
        }

        #endregion
    }
}
