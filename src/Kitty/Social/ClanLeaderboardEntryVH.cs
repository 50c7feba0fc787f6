/*
 * Fills one row of the club leaderboard from a LeaderboardEntryVO. UpdateView turns the row on and
 * writes its contact, rank, score and task count, then sets whichever optional markers are
 * assigned. Hide clears the contact and turns the row off so ClanLeaderboardVH can reuse it for a
 * later list.
 */
using System.Collections.Generic;
using Kitty.Social.Competitions;
using Kitty.Social.UI;
using Kitty.UI.State;
using Kitty.Utils;
using TMPro;
using UnityEngine;

namespace Kitty.Social
{
    /// <summary>
    /// One member in the competition's "my club" list: rank, the player, their points and tasks, whether they
    /// asked for help or did the bonus task. The state controller shows the member's participation ("Active",
    /// "OptOut", "NewMember", "Abandoned").
    /// </summary>
    public class ClanLeaderboardEntryVH : MonoBehaviour
    {
        [SerializeField]
        private ContactRenderer contactRenderer;
        [SerializeField]
        private TextMeshPro rankLabel;
        [SerializeField]
        private TextMeshPro scoreLabel;
        [SerializeField]
        private TextMeshPro tasksLabel;
        [SerializeField]
        private GameObject helpRequestedGO;
        [SerializeField]
        private GameObject bonusCompletedGO;
        [SerializeField]
        private UIStateController participationSC;

        public void UpdateView(int rankIndex, LeaderboardEntryVO vo, LeagueDef league)
        {
            // Rows are pooled by ClanLeaderboardVH and may have been turned off by Hide, so every
            // update turns the row back on first.
            gameObject.SetActive(true);
            contactRenderer.Contact = vo.playerContact;
            // rankIndex is the zero-based index in the sorted list, so the first row shows "1".
            rankLabel.text = (rankIndex + 1).ToString();
            scoreLabel.text = vo.playerScore.ToString();
            if (tasksLabel != null)
            {
                // Fills the "n-of-m" key's placeholders: with 3 tasks started in a league of 5
                // tasks, {NUMERATOR} is 3 and {DENOMINATOR} is 5; with no league the denominator
                // is "0".
                tasksLabel.text = LocalizationUtils.Get("n-of-m", new Dictionary<string, string>
                {
                    { "{NUMERATOR}", vo.taskStarted.ToString() },
                    { "{DENOMINATOR}", league != null ? league.TaskCount.ToString() : "0" }
                });
            }
            // The tasks label, both markers and the state controller are optional on the prefab;
            // each is skipped when not assigned.
            if (helpRequestedGO != null)
            {
                helpRequestedGO.SetActive(vo.helpRequested);
            }
            if (bonusCompletedGO != null)
            {
                bonusCompletedGO.SetActive(vo.bonusCompleted);
            }
            if (participationSC != null)
            {
                // The enum name of the participation value is the state name, so the controller's
                // states must be named after those values.
                participationSC.ChangeState(vo.participation.ToString());
            }
        }

        public void Hide()
        {
            // Clearing the contact means a hidden row no longer holds the player it showed last.
            contactRenderer.Contact = null;
            gameObject.SetActive(false);
        }
    }
}
