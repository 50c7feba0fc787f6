/*
 * Rebuilds the member list from the entries given. Rows are reused by index, and new ones are
 * cloned from the template only when the list grows. Rows past the end of the list are hidden
 * rather than destroyed. The layout is then reflowed and the scroll view is put back at its start.
 */
using System.Collections.Generic;
using Kitty.Social.Competitions;
using Kitty.UI;
using Kitty.Utils;
using TMPro;
using UnityEngine;

namespace Kitty.Social
{
    /// <summary>
    /// The competition menu's "my club" tab: the clan's members and what each has done in the competition, best
    /// score first (one ClanLeaderboardEntryVH per member, made from the template).
    /// </summary>
    public class ClanLeaderboardVH : BaseSocialVH
    {
        public const string ASSET_ID = "SocialCompetition_MyClubsPanel";

        [SerializeField]
        public MenuTransition menuTransition;

        [SerializeField]
        private UIScrollView scrollView;

        [SerializeField]
        private UILayout layout;

        [SerializeField]
        private ClanLeaderboardEntryVH entryTemplate;

        [SerializeField]
        private TextMeshPro leagueLabel;

        private readonly List<ClanLeaderboardEntryVH> entries = new List<ClanLeaderboardEntryVH>();

        public void UpdateView(List<LeaderboardEntryVO> vos, LeagueDef league)
        {
            // The template sits among the rows' siblings but must never show as a row itself.
            entryTemplate.gameObject.SetActive(false);
            // With no league or no label, the label keeps whatever text it had.
            if (leagueLabel != null && league != null)
            {
                leagueLabel.text = LocalizationUtils.Get(league.LeagueNameId);
            }

            // Example: with 7 rows already made and 4 entries, rows 0 to 3 are updated and rows 4
            // to 6 hidden; with 9 entries, 2 more rows are cloned.
            for (int i = 0; i < vos.Count; i++)
            {
                if (i >= entries.Count)
                {
                    GameObject entry = Instantiate(entryTemplate.gameObject);
                    entry.transform.SetParent(layout.transform, false);
                    entries.Add(entry.GetComponent<ClanLeaderboardEntryVH>());
                }
                // The index is passed as the rank, so vos must already be sorted best first.
                entries[i].UpdateView(i, vos[i], league);
            }
            for (int i = vos.Count; i < entries.Count; i++)
            {
                entries[i].Hide();
            }

            // Runs after every row has been shown or hidden, so the layout reflects this update
            // before the scroll view is reset.
            layout.Reposition();
            scrollView.ResetPosition();
        }

        private void OnDestroy()
        {
            // Only the references are dropped; the cloned rows are not destroyed here.
            entries.Clear();
        }
    }
}
