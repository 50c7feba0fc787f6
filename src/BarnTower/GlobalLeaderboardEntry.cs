/*
 * Shows one clan's row in the global leaderboard and broadcasts that clan's id when its view
 * button is pressed. UpdateView either fills the labels and badge from the clan looked up by the
 * entry's id, or hides the whole row when the entry is null or that clan has no loaded data.
 */
using UnityEngine;
using TMPro;
using Kitty.Social.Clans;
using Kitty.Social.Competitions;
using Core;

namespace Kitty.Social
{
    public class GlobalLeaderboardEntry : MonoBehaviour
    {
        [SerializeField]
        private TextMeshPro nameLabel;

        [SerializeField]
        private TextMeshPro rankLabel;

        [SerializeField]
        private TextMeshPro scoreLabel;

        [SerializeField]
        private ClanBadgeRenderer badgeRenderer;

        [SerializeField]
        private GameObject viewBtn;

        private string clanId;

        /// <summary>
        /// rankIndex is zero-based, so index 0 is shown as rank 1. clanId is reset first, so it
        /// holds an id only while the row shows a clan with loaded data.
        /// </summary>
        public void UpdateView(int rankIndex, Leaderboard.Entry entry, bool isClientClan)
        {
            clanId = null;

            if (entry != null)
            {
                ClanProxy clanProxy = ClientClanManager.GetClanProxy(entry.ClanId);
                gameObject.SetActive(true);

                if (clanProxy.Clan != null)
                {
                    clanId = entry.ClanId;
                    nameLabel.text = clanProxy.Clan.displayName;
                    rankLabel.text = (rankIndex + 1).ToString();
                    scoreLabel.text = entry.Points.Points.ToString();
                    badgeRenderer.ClanProxy = clanProxy;
                    // The view button is hidden on the player's own clan row.
                    viewBtn.SetActive(!isClientClan);
                }
                else
                {
                    gameObject.SetActive(false);
                }
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        public void OnView()
        {
            // LeagueContentUC ignores this event when the id is null or empty.
            GlobalEventDispatcher.DispatchEvent(Events.CLAN_COMP_LEADERBOARD_VIEW_PRESSED, clanId);
        }
    }
}
