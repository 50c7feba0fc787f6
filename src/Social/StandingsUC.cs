/*
 * Runs the standings tab: it animates the league standings and, once league rewards are ready,
 * drives the end-of-competition flow. When the standings animation finishes, OnAnimationsComplete
 * shows the competition-complete panel with the league movement result, loading and parenting that
 * panel on first use. If no finalization result exists yet, it asks the data manager to finalize
 * and reruns when that finishes. Dismissing the panel claims league rewards, animates them from
 * the panel's reward positions, then selects the end-flow tab. The animating flag suppresses clan
 * tooltips and defers the competition-ended event until the standings animation is done.
 */
using UnityEngine;
using System;
using System.Linq;
using Core;
using Core.AssetManager;
using Kitty.DataModel;
using Kitty.Social.Clans;
using Kitty.Social.Competitions;
using Kitty.Managers;
using Kitty.Utils;

namespace Kitty.Social
{
    public class StandingsUC : ICompetitionUC, IEventHandler
    {
        private CompetitionVH competitionVH;
        private ClanStandingsVH standingsVH;
        /// <summary>
        /// Created on demand in OnAnimationsComplete once a finalization result exists, and reused
        /// while the field holds it.
        /// </summary>
        private CompetitionCompleteVH compCompleteVH;
        /// <summary>
        /// Proxy for the synchronously loaded complete-panel asset. Dispose unloads the asset by
        /// its load id.
        /// </summary>
        private AssetLoadProxy compCompleteAssetLoadProxy;
        /// <summary>
        /// True from the start of a standings redraw until OnAnimationsComplete runs.
        /// </summary>
        private bool animating;

        #region ICompetitionUC
        public void Init(CompetitionVH competitionVH)
        {
            this.competitionVH = competitionVH;
        }

        public void Dispose()
        {
            if (standingsVH != null)
            {
                standingsVH.UnregisterPanels();
            }

            competitionVH = null;

            if (compCompleteAssetLoadProxy != null)
            {
                AssetManager.Instance.UnloadAssets(compCompleteAssetLoadProxy.LoadId);

                compCompleteAssetLoadProxy = null;
            }
        }

        public void Show()
        {
            standingsVH = competitionVH.ClanStandings;
            standingsVH.RegisterPanels();

            animating = false;

            competitionVH.SetActiveContent(standingsVH.gameObject);

            GlobalEventDispatcher.Subscribe(Events.CLAN_COMP_LEAGUE_RESULT_DIMISS_PRESSED, this);
            GlobalEventDispatcher.Subscribe(Events.CLAN_COMP_LEAGUE_BONUS_CLAIM_PRESSED, this);
            GlobalEventDispatcher.Subscribe(Events.CLAN_COMP_SHOW_ITEM_CLAN_TIP, this);
            GlobalEventDispatcher.Subscribe(Events.CLAN_COMP_COMPETITION_ENDED, this);

            UpdateView();
        }

        public void Hide()
        {
            if (standingsVH == null)
            {
                return;
            }

            standingsVH.UnregisterPanels();
            standingsVH.Hide();
            competitionVH.SetActiveContent(null);

            GlobalEventDispatcher.Unsubscribe(Events.CLAN_COMP_LEAGUE_RESULT_DIMISS_PRESSED, this);
            GlobalEventDispatcher.Unsubscribe(Events.CLAN_COMP_LEAGUE_BONUS_CLAIM_PRESSED, this);
            GlobalEventDispatcher.Unsubscribe(Events.CLAN_COMP_SHOW_ITEM_CLAN_TIP, this);
            GlobalEventDispatcher.Unsubscribe(Events.CLAN_COMP_COMPETITION_ENDED, this);

            // The complete panel was added to the panel manager when created, so it is removed
            // there before its object is destroyed.
            if (compCompleteVH != null)
            {
                PanelManager.RemovePanel(compCompleteVH.GetComponent<UIPanel>());
                GameObject.Destroy(compCompleteVH.gameObject);
            }
        }

        public void Update()
        {
        }

        public void UpdateView()
        {
            if (standingsVH == null)
            {
                return;
            }

            var cdm = CompetitionDataManager.Instance;
            var standings = cdm.ClanStandings;

            // When league rewards are ready, each clan's previous score is lowered by the view's
            // final dash amount, floored at 0. Example: with a dash of 50, a previous score of 120
            // becomes 70 and 30 becomes 0.
            if (cdm.ReadyToCollectLeagueRewards)
            {
                foreach (var vo in standings)
                {
                    vo.previousScore = Mathf.Max(0, vo.previousScore - standingsVH.FinalDashAmount);
                }
            }

            // Set just before the view starts animating. The view is given OnAnimationsComplete as
            // its completion callback.
            animating = true;

            standingsVH.UpdateView(ClanDataManager.LeagueDefs[cdm.ClientLeagueId], standings, OnAnimationsComplete);
        }

        private void OnAnimationsComplete()
        {
            var cdm = CompetitionDataManager.Instance;

            // Unless league rewards are ready, this only clears animating.
            if (cdm.ReadyToCollectLeagueRewards)
            {
                if (cdm.CurrentCompetitionInstanceClanData.FinalizationResult != null)
                {
                    if (compCompleteVH == null)
                    {
                        // Loaded synchronously, and the proxy is kept so Dispose can unload the
                        // asset.
                        var loadResult = AssetManager.Instance.LoadAssetSync("SocialCompetition_FundraiserComplete");
                        compCompleteAssetLoadProxy = loadResult.AssetLoadProxy;
                        var objectAsset = AssetManager.Instance.Instantiate<GameObject>("SocialCompetition_FundraiserComplete");
                        // parent the panel to the content area
                        objectAsset.transform.SetParent(standingsVH.transform, false);
                        PanelManager.AddPanel(objectAsset.GetComponent<UIPanel>(), false, true, string.Empty, false);

                        compCompleteVH = objectAsset.GetComponent<CompetitionCompleteVH>();
                    }

                    compCompleteVH.ShowLeagueMovement(cdm.CurrentCompetitionInstanceClanData.FinalizationResult, cdm.HasReachedFirstCheckpoint);
                }
                else
                {
                    // With no finalization result yet, finalization is requested and this method
                    // runs again in its callback. It takes the panel branch there if the result
                    // has arrived.
                    cdm.FinalizeCompetition(
                        () =>
                        {
                            OnAnimationsComplete();
                        });
                }
            }

            // Cleared immediately, even while a finalization request is still pending.
            animating = false;
        }

        /// <summary>
        /// While league rewards are ready, returns true with targetTab set to the standings tab.
        /// Otherwise it leaves targetTab unchanged and returns false.
        /// </summary>
        public bool HandlesTabClick(int tabIndex, ref int targetTab)
        {
            var cdm = CompetitionDataManager.Instance;

            if (cdm.ReadyToCollectLeagueRewards)
            {
                targetTab = CompetitionVH.STANDINGS_TAB;
                return true;
            }

            return false;
        }
        #endregion

        #region IEventHandler
        public void HandleEvent(string eventType, object eventData)
        {
            CompetitionDataManager cdm = CompetitionDataManager.Instance;

            switch (eventType)
            {
                case Events.CLAN_COMP_LEAGUE_BONUS_CLAIM_PRESSED:
                {
                    // The bonus rewards can only be shown once the complete panel exists.
                    if (compCompleteVH != null)
                    {
                        compCompleteVH.ShowBonusRewards(CompetitionDataManager.Instance.LeagueLootEntries);
                    }
                    break;
                }
                case Events.CLAN_COMP_LEAGUE_RESULT_DIMISS_PRESSED:
                {
                    // Claims only while league rewards are uncollected, so a later dismiss grants
                    // nothing.
                    if (cdm.State != null && !cdm.State.CollectedLeagueRewards)
                    {
                        var loot = cdm.LeagueLootEntries;
                        var deltaContexts = cdm.ClaimLeagueRewards();

                        // Each reward view on the complete panel supplies one animation start
                        // position, in the panel's order.
                        var pos = compCompleteVH.RewardVHs.Select(x => x.transform.position).ToList();
                        competitionVH.ShowDoobers(deltaContexts, pos, loot, () =>
                        {
                            // Stay on current tab state since we're transitioning into different competition states within the
                            // callback
                            if (competitionVH != null)
                            {
                                // competitionVH is null if Dispose ran before the animation ended,
                                // and then no tab is selected.
                                int tab = competitionVH.GetTabForCompetitionEndFlow();
                                competitionVH.TabContainer.SelectTab(tab);
                            }
                        });
                    }

                    break;
                }

                case Events.CLAN_COMP_SHOW_ITEM_CLAN_TIP:
                {
                    // Clan tooltips are suppressed while the standings animate and once the
                    // complete panel exists.
                    if (animating)
                    {
                        return;
                    }

                    if (compCompleteVH != null)
                    {
                        return;
                    }

                    var tooltipVO = eventData as ClanTooltipVO;

                    if (tooltipVO == null)
                    {
                        return;
                    }

                    var clanProxy = ClientClanManager.GetClanProxy(tooltipVO.ClanId);

                    // Clans without a proxy or without loaded clan data get no tooltip.
                    if (clanProxy == null || clanProxy.Clan == null)
                    {
                        return;
                    }

                    // Compares proxy references to tell whether the tapped clan is the player's
                    // own.
                    var clientClan = clanProxy == ClientClanManager.ClientClanProxy();

                    competitionVH.Tooltip.UpdateForClanInfo(clanProxy.Clan.displayName, tooltipVO.BadgePosition, clientClan,
                        () =>
                        {
                            competitionVH.Tooltip.Hide();
                            competitionVH.OnViewClanClicked(tooltipVO.ClanId);
                        });
                    break;
                }
                case Events.CLAN_COMP_COMPETITION_ENDED:
                {
                    // While animating, the event is not acted on here. OnAnimationsComplete runs
                    // anyway when the view's animation callback fires.
                    if (!animating)
                    {
                        OnAnimationsComplete();
                    }
                    break;
                }
            }
        }
        #endregion
    }
}
