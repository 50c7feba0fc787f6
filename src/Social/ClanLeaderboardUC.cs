/*
 * Drives the clan leaderboard tab of the competition screen. Init stores the shared competition
 * view. Show takes that view's leaderboard panel, registers it, makes it the active content and
 * draws it. Hide reverses those steps. UpdateView first requests contact info for every player in
 * the client clan's leaderboard entries. It redraws the panel only when that request completes,
 * using the league definition for the client's league.
 */
using UnityEngine;
using System.Linq;
using Core;
using Core.AsyncTasks;
using Kitty.Social.Clans;
using Kitty.Social.Competitions;
using Kitty.Social.Contacts;
using Kitty.Managers;

namespace Kitty.Social
{
    public class ClanLeaderboardUC : ICompetitionUC, IEventHandler
    {
        private CompetitionVH competitionVH;
        private ClanLeaderboardVH leaderboardVH;

        #region ICompetitionUC
        public void Init(CompetitionVH competitionVH)
        {
            this.competitionVH = competitionVH;
        }

        public void Dispose()
        {
            if (leaderboardVH != null)
            {
                leaderboardVH.UnregisterPanels();
            }

            competitionVH = null;
        }

        public void Show()
        {
            leaderboardVH = competitionVH.ClanLeaderboard;
            leaderboardVH.RegisterPanels();
            competitionVH.SetActiveContent(leaderboardVH.gameObject);

            UpdateView();
        }

        public void Hide()
        {
            if (leaderboardVH == null)
            {
                return;
            }

            leaderboardVH.UnregisterPanels();
            competitionVH.SetActiveContent(null);
        }

        public void Update()
        {
        }

        /// <summary>
        /// Returns early until Show has assigned leaderboardVH.
        /// </summary>
        public void UpdateView()
        {
            if (leaderboardVH == null)
            {
                return;
            }

            CompetitionDataManager data = CompetitionDataManager.Instance;

            var vos = data.ClientClanLeaderboardVOs;
            var request = ContactsManager.CreateGetContactInfoRequest(vos.Select(x => x.playerContact), false);
            request.TaskCompleted +=
                (obj) =>
                {
                    // Reads ClientClanLeaderboardVOs again rather than using the captured vos, so
                    // the redraw uses whatever list the manager holds when the task finishes.
                    leaderboardVH.UpdateView(data.ClientClanLeaderboardVOs, ClanDataManager.LeagueDefs[data.ClientLeagueId]);
                };
            request.StartTask();
        }

        /// <summary>
        /// This tab never redirects or blocks a tab click.
        /// </summary>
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
            }
        }
        #endregion
    }
}
