/*
 * Runs the competition rewards tab. While a competition is live it previews checkpoint reward
 * groups against the client clan's score. After the competition ends it lets the player pick one
 * entry per reached group and claim them. Show registers the panel, subscribes to the claim,
 * entry-press and tooltip events, and draws the view, and Hide undoes all of that. A claim hands
 * the chosen entries to the data manager and plays the reward animation from each entry's screen
 * position. When the animation finishes, the tab chosen by the end flow is selected, and the
 * animating flag holds off redraws and tab changes until then.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Kitty.DataModel;
using Kitty.Social.Competitions;
using Kitty.Managers;
using Kitty.Utils;

namespace Kitty.Social
{
    public class CompetitionRewardUC : ICompetitionUC, IEventHandler
    {
        private CompetitionVH competitionVH;
        private CompetitionRewardsVH rewardVH;

        /// <summary>
        /// Reward groups are cached on the first draw after Show and kept until Hide. Selections
        /// made with SelectEntry therefore stay on the same objects across redraws.
        /// </summary>
        private RewardGroupVO[] rewardGroupVOs;

        /// <summary>
        /// Passed to the collection view. It is true on Show, and after each selection it is true
        /// only if that group had no selection before.
        /// </summary>
        private bool shouldScroll;
        /// <summary>
        /// True from the start of a claim until its animation callback runs. Meanwhile UpdateView
        /// does nothing and tab clicks are refused.
        /// </summary>
        private bool animating;

        #region ICompetitionUC
        public void Init(CompetitionVH competitionVH)
        {
            this.competitionVH = competitionVH;
        }

        public void Dispose()
        {
            if (rewardVH != null)
            {
                rewardVH.UnregisterPanels();
            }

            competitionVH = null;
        }

        public void Show()
        {
            rewardVH = competitionVH.RewardContent;
            rewardVH.RegisterPanels();
            shouldScroll = true;
            animating = false;

            competitionVH.SetActiveContent(rewardVH.gameObject);

            GlobalEventDispatcher.Subscribe(Events.CLAN_COMP_REWARD_CLAIM_PRESSED, this);
            GlobalEventDispatcher.Subscribe(Events.CLAN_COMP_REWARD_ENTRY_PRESSED, this);
            GlobalEventDispatcher.Subscribe(Events.CLAN_COMP_REWARD_SHOW_TOOLTIP, this);

            UpdateView();
        }

        public void Hide()
        {
            if (rewardVH == null)
            {
                return;
            }

            rewardVH.UnregisterPanels();
            // Clearing the cache makes the next draw after Show read RewardGroupVOs from the data
            // manager again.
            rewardGroupVOs = null;

            competitionVH.SetActiveContent(null);
            competitionVH.Tooltip.Hide();

            GlobalEventDispatcher.Unsubscribe(Events.CLAN_COMP_REWARD_SHOW_TOOLTIP, this);
            GlobalEventDispatcher.Unsubscribe(Events.CLAN_COMP_REWARD_ENTRY_PRESSED, this);
            GlobalEventDispatcher.Unsubscribe(Events.CLAN_COMP_REWARD_CLAIM_PRESSED, this);
        }

        public void Update()
        {
        }

        public void UpdateView()
        {
            if (rewardVH == null)
            {
                return;
            }

            if (animating)
            {
                return;
            }

            var cdm = CompetitionDataManager.Instance;
            if (rewardGroupVOs == null)
            {
                rewardGroupVOs = cdm.RewardGroupVOs;
            }

            // After the end, there are three cases. If checkpoint rewards are uncollected and the
            // first checkpoint was reached, the collection view is drawn. If they are uncollected
            // and the first checkpoint was not reached, an empty claim runs. Once they are
            // collected, the panel is hidden. Before the end, only a preview is drawn.
            if (cdm.CompetitionEnded)
            {
                if (!cdm.State.CollectedCheckpointRewards)
                {
                    if (cdm.HasReachedFirstCheckpoint)
                    {
                        rewardVH.UpdateForCollection(cdm.ClientClanScore, rewardGroupVOs, shouldScroll);
                    }
                    else
                    {
                        // An empty claim still goes through ClaimRewards, so the claim call and
                        // the tab change in the animation callback happen even with nothing to
                        // grant.
                        ClaimRewards(new List<RewardEntryVO>(), new List<Vector3>());

                        // If they did not get the first checkpoint, autoclaim
                    }

                }
                else
                {
                    rewardVH.gameObject.SetActive(false);
                }
            }
            else
            {
                rewardVH.UpdateForPreview(cdm.ClientClanScore, rewardGroupVOs);
            }
        }

        /// <summary>
        /// targetTab is set to the reward tab before any check. A click on the tab that is already
        /// current is never blocked. Otherwise the click is blocked in two cases: while a claim
        /// animation runs, or when rewards are ready and league rewards are collected, which also
        /// shows a rejection message.
        /// </summary>
        public bool HandlesTabClick(int tabIndex, ref int targetTab)
        {
            targetTab = CompetitionVH.REWARD_TAB;

            int currentTab = competitionVH.TabContainer.CurrentTab;
            if (targetTab == currentTab)
            {
                return false;
            }

            CompetitionDataManager cdm = CompetitionDataManager.Instance;
            if (cdm.ClientRewardsReady && cdm.State.CollectedLeagueRewards)
            {
                competitionVH.ShowTabClickRejectedMessage(LocalizationUtils.Get("clan-comp-collect-rewards"), currentTab);
                return true;
            }

            if (animating)
            {
                return true;
            }

            return false;
        }
        #endregion

        /// <summary>
        /// rewardsToClaim and spawnPos are parallel lists, and spawnPos[i] is where the animation
        /// for rewardsToClaim[i] starts.
        /// </summary>
        private void ClaimRewards(List<RewardEntryVO> rewardsToClaim, List<Vector3> spawnPos)
        {
            // Set before the claim, so any redraw requested before the callback returns
            // immediately.
            animating = true;
            CompetitionDataManager cdm = CompetitionDataManager.Instance;

            // Grant rewards and tell server about it
            var deltaContexts = cdm.ClaimCheckpointRewards(rewardsToClaim);

            // Kick off rewards animation
            competitionVH.ShowDoobers(deltaContexts, spawnPos, rewardsToClaim.Select(x => new LootEntry(x.ItemId, x.Quantity, string.Empty)).ToArray(),
                () =>
                {
                    animating = false;

                    // Stay on current tab state since we're transitioning into different competition states within the
                    // callback
                    if (competitionVH != null)
                    {
                        // competitionVH is null if Dispose ran before the animation ended, and
                        // then no tab is selected.
                        var tab = competitionVH.GetTabForCompetitionEndFlow();
                        competitionVH.TabContainer.SelectTab(tab);
                    }
                });
        }

        #region IEventHandler
        public void HandleEvent(string eventType, object eventData)
        {
            CompetitionDataManager cdm = CompetitionDataManager.Instance;

            switch (eventType)
            {
                case Events.CLAN_COMP_REWARD_CLAIM_PRESSED:
                {
                    // The press is ignored when there is no state, when checkpoint rewards aren't
                    // ready, or when they are already collected, so a press after collection
                    // claims nothing.
                    if (cdm.State == null || !cdm.ReadyToCollectCheckpointRewards || cdm.State.CollectedCheckpointRewards)
                    {
                        return;
                    }

                    List<RewardEntryVO> rewardsToClaim = new List<RewardEntryVO>();
                    List<Vector3> spawnPos = new List<Vector3>();

                    // Walks the groups in order and stops at the first one that is locked or needs
                    // more than the clan's score, so only the leading run of reached groups is
                    // claimed. Example: with unlocked groups requiring 100, 250 and 500 and a
                    // score of 300, groups 0 and 1 are claimed.
                    for (int i = 0; i < rewardGroupVOs.Length; ++i)
                    {
                        RewardGroupVO groupVO = rewardGroupVOs[i];
                        if (!groupVO.unlocked || groupVO.requiredScore > cdm.ClientClanScore)
                        {
                            break;
                        }

                        RewardEntryVO entryVO = groupVO.SelectedEntry;

                        // If any reached group has no selected entry, the whole claim is
                        // abandoned, not just that group.
                        if (entryVO == null)
                        {
                            return;
                        }

                        rewardsToClaim.Add(entryVO);

                        CompetitionRewardEntry entryVH = rewardVH.GetEntryInGroup(i, groupVO.SelectedEntryIndex);
                        if (entryVH == null)
                        {
                            // Without a view for the entry, the animation starts at the origin.
                            // This keeps spawnPos aligned with rewardsToClaim.
                            spawnPos.Add(Vector3.zero);
                        }
                        else
                        {
                            spawnPos.Add(entryVH.transform.position);
                        }
                    }

                    ClaimRewards(rewardsToClaim, spawnPos);
                    break;
                }
                case Events.CLAN_COMP_REWARD_SHOW_TOOLTIP:
                {
                    // Before rewards are ready to collect, a press shows a hint tooltip here.
                    // After that, presses go to the CLAN_COMP_REWARD_ENTRY_PRESSED branch instead.
                    CompetitionRewardEntry entry = eventData as CompetitionRewardEntry;
                    if (entry == null || entry.EntryVO == null)
                    {
                        return;
                    }

                    // We only want to show reward hints when we are prior to collecting rewards
                    if (CompetitionDataManager.Instance.ReadyToCollectCheckpointRewards)
                    {
                        return;
                    }

                    var entryPosition = entry.transform.position;
                    // Entries at positive world x get the tooltip on their left side. Entries at
                    // zero or negative x get it on their right.
                    var position = entryPosition.x > 0f ? TooltipManager.TooltipShowSide.LEFT : TooltipManager.TooltipShowSide.RIGHT;

                    var locked = entry.EntryVO.IsLocked;
                    var properties = new PropertyContainer();

                    properties.Add("header_loc_id", locked ? "clan-comp-hidden-reward-locked" : "clan-comp-hidden-reward-label");

                    // A locked entry names the league that unlocks it. If that league id has no
                    // definition, the locked header is shown without the replacement.
                    if (locked)
                    {
                        LeagueDef leagueDef;
                        if (ClanDataManager.LeagueDefs.TryGetValue(entry.EntryVO.UnlockLeagueId, out leagueDef))
                        {
                            var leagueName = LocalizationUtils.Get(leagueDef.LeagueNameId);
                            properties.Add("header_loc_replacements", new Dictionary<string, string>()
                            {
                                { "{leaguename}", leagueName }
                            });
                        }
                    }

                    TooltipManager.ShowTooltip(TooltipManager.TooltipType.HEADER_BODY, position, entry.TooltipReceiver.transform, properties);
                    break;
                }
                case Events.CLAN_COMP_REWARD_ENTRY_PRESSED:
                {
                    var entry = eventData as CompetitionRewardEntry;
                    if (entry == null)
                    {
                        return;
                    }

                    // We only want to show reward details when the rewards are ready to be collected
                    if (!CompetitionDataManager.Instance.ReadyToCollectCheckpointRewards)
                    {
                        return;
                    }

                    RewardEntryVO tappedEntry = null;

                    // Searches only the same leading run of reached groups as a claim, so taps on
                    // entries in unreached groups open nothing.
                    for (int i = 0; i < rewardGroupVOs.Length; ++i)
                    {
                        RewardGroupVO groupVO = rewardGroupVOs[i];
                        if (!groupVO.unlocked || groupVO.requiredScore > cdm.ClientClanScore)
                        {
                            break;
                        }

                        // Entries are matched by Guid, not by reference, against the cached
                        // groups.
                        tappedEntry = groupVO.entries.FirstOrDefault(x => x.Guid == entry.EntryVOGuid);
                        if (tappedEntry != null)
                        {
                            competitionVH.Tooltip.UpdateForRewards(tappedEntry, cdm.CompetitionEnded, entry.transform.position,
                                () =>
                                {
                                    // Evaluated when the player confirms in the tooltip, before
                                    // the new selection is applied. groupVO is the group found by
                                    // this loop.
                                    shouldScroll = groupVO.SelectedEntry == null;
                                    groupVO.SelectEntry(entry.EntryVOGuid);
                                    competitionVH.Tooltip.Hide();
                                    // Redraws so the collection view shows the new selection,
                                    // passing the shouldScroll value set just above.
                                    UpdateView();
                                });
                            break;
                        }
                    }

                    break;
                }
            }
        }
        #endregion
    }
}
