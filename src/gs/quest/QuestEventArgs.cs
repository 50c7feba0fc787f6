using System;

namespace gs.quest
{
    /// <summary>The quest whose state changed (QuestManager.OnQuestStateChanged).</summary>
    public class QuestEventArgs : EventArgs
    {
        public QuestEventArgs(string id)
        {
            Id = id;
        }

        public string Id { get; private set; }
    }
}
