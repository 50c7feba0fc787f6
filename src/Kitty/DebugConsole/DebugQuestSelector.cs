using System.Linq;
using gs;
using gs.log;
using Kitty.Managers;

namespace Kitty.DebugConsole
{
    /// <summary>
    /// The debug console's "auto-complete-quests": fast-forwards the quests up to the one selected, playing their
    /// commands on the way. The selection is the console's parameter: "EPIC_QUEST_ID" completes the last sub quest
    /// of each of that epic quest's chains, "EPIC_QUEST_ID,i,j,..." the i-th sub quest of the first chain, the j-th
    /// of the second and so on; an empty parameter completes every epic quest. As with "skip-all-quests", the state is
    /// then saved and the game quits 300 frames later (the fast-forward drops the active epic quest that the HUD's quest
    /// log holds; the next start builds it again).
    /// </summary>
    public class DebugQuestSelector
    {
        private static readonly Logger logger = LoggerFactory.GetLogger<DebugQuestSelector>();
        private static DebugQuestSelector instance;

        public static DebugQuestSelector Instance
        {
            get { return instance ?? (instance = new DebugQuestSelector()); }
        }

        public void Show(string selection)
        {
            if (string.IsNullOrEmpty(selection))
            {
                KittyQuestManager.ForceCompleteAllQuests(OnComplete);
                return;
            }

            string[] parts = selection.Split(',').Select(part => part.Trim()).ToArray();
            int[] subQuestChainIndices = null;
            if (parts.Length > 1)
            {
                subQuestChainIndices = new int[parts.Length - 1];
                for (int i = 1; i < parts.Length; i++)
                {
                    if (!int.TryParse(parts[i], out subQuestChainIndices[i - 1]))
                    {
                        logger.Error("Not a sub quest index: '{0}'", parts[i]);
                        return;
                    }
                }
            }
            KittyQuestManager.FastForwardThroughEpicQuest(parts[0], OnComplete, subQuestChainIndices);
        }

        private void OnComplete()
        {
            logger.Info("Quests completed");
            GS.Api.Update();
            KittyDataManager.ForceDiskCommit();
            Core.DelayedCallController.WaitForEndOfNFrames(300, Kitty.Utils.GameUtils.KillApp);
        }
    }
}
