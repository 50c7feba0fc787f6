/*
 * Runs the league tab of the competition screen. It draws the league definitions together with the
 * client's league id and the active league ids. While shown, it listens for three events. Opening
 * the global leaderboard fetches it asynchronously and shows it if the league panel is still
 * active. Pressing a league's info opens a tooltip for that league, and viewing a clan from a
 * leaderboard row opens that clan. Hide unsubscribes all three events and clears the active
 * content.
 */
using UnityEngine;
using Core;
using Kitty.Managers;
using Kitty.Social.Clans;
using Kitty.Utils;

namespace Kitty.Social
{
    public class LeagueContentUC : ICompetitionUC, IEventHandler
    {
        private CompetitionVH competitionVH;
        private LeagueContentVH leagueVH;

        #region ICompetitionUC
        public void Init(CompetitionVH competitionVH)
        {
            this.competitionVH = competitionVH;
        }

        public void Dispose()
        {
            if (leagueVH != null)
            {
                leagueVH.UnregisterPanels();
            }

            competitionVH = null;
        }

        public void Show()
        {
            leagueVH = competitionVH.LeagueContent;
            leagueVH.RegisterPanels();

            GlobalEventDispatcher.Subscribe(Events.CLAN_COMP_OPEN_LEADERBOARD_PRESSED, this);
            GlobalEventDispatcher.Subscribe(Events.CLAN_COMP_LEAGUE_INFO_PRESSED, this);
            GlobalEventDispatcher.Subscribe(Events.CLAN_COMP_LEADERBOARD_VIEW_PRESSED, this);

            competitionVH.SetActiveContent(leagueVH.gameObject);

            UpdateView();
        }

        public void Hide()
        {
            if (leagueVH == null)
            {
                return;
            }

            leagueVH.UnregisterPanels();

            GlobalEventDispatcher.Unsubscribe(Events.CLAN_COMP_LEADERBOARD_VIEW_PRESSED, this);
            GlobalEventDispatcher.Unsubscribe(Events.CLAN_COMP_LEAGUE_INFO_PRESSED, this);
            GlobalEventDispatcher.Unsubscribe(Events.CLAN_COMP_OPEN_LEADERBOARD_PRESSED, this);

            competitionVH.SetActiveContent(null);
        }

        public void Update()
        {
        }

        public void UpdateView()
        {
            // Nothing is drawn until Show has assigned leagueVH.
            if (leagueVH == null)
            {
                return;
            }

            var cdm = CompetitionDataManager.Instance;
            // The full LeagueDefs collection is passed, not just the client's league.
            leagueVH.UpdateView(ClanDataManager.LeagueDefs, cdm.ClientLeagueId, cdm.ActiveLeagueIds);
        }

        public bool HandlesTabClick(int tabIndex, ref int targetTab)
        {
            return false;
        }
        #endregion

        #region IEventHandler
        public void HandleEvent(string eventType, object eventData)
        {
            switch (eventType)
            {
                case Events.CLAN_COMP_OPEN_LEADERBOARD_PRESSED:
                {
                    var cdm = CompetitionDataManager.Instance;
                    cdm.GetGlobalLeaderboard(
                        (leaderboard) =>
                        {
                            // The fetch completes later, so the result is dropped if the league
                            // panel is no longer active by then.
                            if (leagueVH.gameObject.activeSelf)
                            {
                                var clientClanProxy = ClientClanManager.ClientClanProxy();
                                // An empty id is passed when the player has no clan.
                                competitionVH.GlobalLeaderboard.Show(leaderboard, clientClanProxy != null ? clientClanProxy.ClanId : string.Empty);
                            }
                        });
                    break;
                }
                case Events.CLAN_COMP_LEAGUE_INFO_PRESSED:
                {
                    // eventData must be a LeagueInfoVH, or the cast throws. Its LeagueId is looked
                    // up with the LeagueDefs indexer, so it is expected to be defined.
                    var entry = (LeagueInfoVH)eventData;
                    competitionVH.Tooltip.UpdateForLeagueInfo(ClanDataManager.LeagueDefs[entry.LeagueId], entry.ToolTipPosition);
                    break;
                }
                case Events.CLAN_COMP_LEADERBOARD_VIEW_PRESSED:
                {
                    string clanId = (string)eventData;
                    // GlobalLeaderboardEntry dispatches null for a row without clan data, and such
                    // presses are ignored here.
                    if (!string.IsNullOrEmpty(clanId))
                    {
                        competitionVH.OnViewClanClicked(clanId);
                    }
                    break;
                }
            }
        }
        #endregion
    }
}
