using System;
using System.Collections.Generic;

namespace gs.quest
{
    /// <summary>
    /// The player's quests (Client.QuestManager): their definitions in the configuration, their state records in the
    /// player's state, and the checks that move them from state to state (see DefaultQuestManager).
    /// </summary>
    public interface QuestManager
    {
        /// <summary>Raised with QuestEventArgs each time the library changes a quest's state.</summary>
        event EventHandler OnQuestStateChanged;

        /// <summary>The quest's live state record ({"state": GSEnum.QuestState number, ...}); null for an unknown quest.</summary>
        IDictionary<string, object> GetQuestState(string id);

        /// <summary>The quests in that state: quest id → state record.</summary>
        IDictionary<string, object> GetQuestStates(int state);

        /// <summary>Makes an available quest active. False when the quest is not available.</summary>
        bool ActivateQuest(string id);

        /// <summary>Turns in a quest whose completion requirements are met. False when they are not.</summary>
        bool CompleteManualQuest(string id);

        /// <summary>Checks the quests' requirements now and moves their states.</summary>
        void RunChecks();
    }
}
