/*
 * Drives the competition rewards panel, a scrollable list of reward groups cloned from a template.
 * It has a preview mode showing progress, and a collection mode where one reward is picked per
 * reached tier. Groups are pooled in rewardGroups by CreateRequiredRewardGroups, which has to run
 * before the groups are indexed. In collection mode the panel counts reached tiers and selections,
 * switches the claim button state, highlights the next tier to pick and can centre the scroll view
 * on it. The button callbacks only broadcast global events.
 */
using Core;
using Kitty;
using Kitty.Social.Competitions;
using Kitty.UI;
using Kitty.UI.State;
using Kitty.Utils;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Kitty.Social
{
	public class CompetitionRewardsVH : BaseSocialVH
	{
		public const string ASSET_ID = "SocialCompetition_RewardsPanel";

		private const string CLAIM_REWARDS_LOC_PREFIX = "clan-comp-rewards-claim";
		private const string CLAIM_REWARDS_LOC_SINGULAR_POSTFIX = "singular";
		private const string CLAIM_REWARDS_LOC_PLURAL_POSTFIX = "n";
		private const string REWARDS_SELECTED_LOC_ID = "clan-comp-rewards-selected-n-of-m";

		private const string BUTTON_ACTIVE = "ButtonActive";
		private const string SELECT_REWARDS = "SelectRewards";
		private const string PROGRESS_BAR = "ProgressBar";

		[SerializeField] public MenuTransition		menuTransition;
		[SerializeField] private UIStateController  rewardSC;
		[SerializeField] private UIScrollView       scrollView;
		[SerializeField] private UILayout			uiLayout;
		[SerializeField] private CompetitionRewardGroup rewardGroupTemplate;
		
		[Header("Header")]
		[SerializeField] private UIWidget			backgroundWidget;

		[Header("Reward Selection")]
		[SerializeField] private TextMeshPro	    selectionHeaderLabel;
		[SerializeField] private TextMeshPro	    numSelectedLabel;

		private List<CompetitionRewardGroup> rewardGroups = new List<CompetitionRewardGroup>();

		private void OnDestroy()
		{
			rewardGroups.Clear();
		}

		public void UpdateForPreview(int currentScore, RewardGroupVO[] rewardGroupVOs)
		{
			rewardSC.ChangeState(PROGRESS_BAR);

			// create groups
			CreateRequiredRewardGroups(rewardGroupVOs.Length);

			for(int i = 0; i < rewardGroupVOs.Length; ++i)
			{
				// Index i lines up with the group pool because CreateRequiredRewardGroups made at
				// least rewardGroupVOs.Length groups.
				rewardGroups[i].UpdateForPreview(currentScore, rewardGroupVOs[i]);
			}
			
			// update stuff
			uiLayout.Reposition();
			scrollView.ResetPosition();
			// The layout width is read after Reposition, so the background matches the freshly
			// laid out groups.
			backgroundWidget.width = uiLayout.GetComponent<UIWidget>().width;
		}

		public void UpdateForCollection(int currentScore, RewardGroupVO[] rewardGroupVOs, bool shouldScroll)
		{
			// determine how many squares to show
			int numSquares = 0;
			int numSelected = 0;

			// numSquares counts tiers that are unlocked and reached by currentScore. numSelected
			// counts those tiers that already have a chosen entry. The claim button becomes active
			// only when the two counts are equal, including when both are zero.
			foreach(RewardGroupVO rewardGroupVO in rewardGroupVOs)
			{
				if(rewardGroupVO.unlocked && rewardGroupVO.requiredScore <= currentScore)
				{
					numSquares++;

					if(rewardGroupVO.EntrySelected)
					{
						numSelected++;
					}
				}
			}

			// determine if we should hide the collect button
			rewardSC.ChangeState((numSquares == numSelected) ? BUTTON_ACTIVE : SELECT_REWARDS);
			
			// create groups
			CreateRequiredRewardGroups(rewardGroupVOs.Length);

			// determine highlight
			int highlightIndex = 0;

			// highlightIndex ends up one past the last group that has a selection, so it points at
			// the next tier to choose from. It is 0 when nothing is selected.
			for(int i = 0; i < rewardGroupVOs.Length; ++i)
			{
				if(rewardGroupVOs[i].EntrySelected)
				{
					highlightIndex = i + 1;
				}
			}
				
			// update stuff
			for(int i = 0; i < rewardGroupVOs.Length; ++i)
			{
				// For example, with numSquares 3 and only group 0 selected, highlightIndex is 1.
				// Group 0 is then collectable and highlighted but not animated. Group 1 is
				// collectable, highlighted and animated. Group 2 is unlocked but not collectable,
				// and group 3 onward is passed unlocked false.
				rewardGroups[i].UpdateForCollection(rewardGroupVOs[i], i < numSquares, i <= highlightIndex, (i <= highlightIndex && i < numSquares), (i == highlightIndex && i < numSquares));
			}

			uiLayout.Reposition();

			// highlightIndex can equal the array length when the last group is selected, and the
			// bound against numSquares (never above that length) keeps the index in range.
			if(shouldScroll && highlightIndex < numSquares)
			{
				NGUIUtilities.CenterOnChild(scrollView, rewardGroups[highlightIndex].transform, true, false, 8f, null, true);
			}

			// labels
			selectionHeaderLabel.text = LocalizationUtils.Get(numSquares, CLAIM_REWARDS_LOC_PREFIX, CLAIM_REWARDS_LOC_SINGULAR_POSTFIX, CLAIM_REWARDS_LOC_PLURAL_POSTFIX, CLAIM_REWARDS_LOC_PLURAL_POSTFIX, new Dictionary<string, string>(){ { "{N}", numSquares.ToString() } } );
			// The header text is looked up with numSquares and singular or plural suffixes, with
			// {N} filled in. This label shows selected tiers out of reached tiers.
			numSelectedLabel.text = LocalizationUtils.Get(REWARDS_SELECTED_LOC_ID, numSelected.ToString(), numSquares.ToString());
		}

		/// <summary>
		/// Grows the pool up to amount and hides any groups beyond it, leaving them in the list for
		/// reuse.
		/// </summary>
		private void CreateRequiredRewardGroups(int amount)
		{
			// disable template
			if(rewardGroupTemplate.gameObject.activeSelf)
			{
				rewardGroupTemplate.gameObject.SetActive(false);
			}

			// ensure we have enough groups
			for(int i = rewardGroups.Count; i < amount; ++i)
			{
				if(i >= rewardGroups.Count)
				{
					GameObject groupGo = Instantiate(rewardGroupTemplate.gameObject);
					groupGo.transform.SetParent(uiLayout.transform, false);
					rewardGroups.Add(groupGo.GetComponent<CompetitionRewardGroup>());
				}
			}
			
			// hide the extras
			if(rewardGroups.Count > amount)
			{
				// Hidden groups keep their indexes, so GetEntryInGroup can still reach them.
				for(int i = amount; i < rewardGroups.Count; ++i)
				{
					rewardGroups[i].Hide();
				}
			}
		}

		public CompetitionRewardEntry GetEntryInGroup(int groupIndex, int entryIndex)
		{
			// Returns null for a group index outside the pool; the entry index is bounds-checked
			// by the group.
			if(groupIndex > -1 && groupIndex < rewardGroups.Count)	return rewardGroups[groupIndex].GetEntry(entryIndex);
			else													return null;
		}

		// callbacks
		public void OnGlobalLeaderboardPressed()
		{
			// Neither handler touches panel state; listeners of these global events do the work.
			GlobalEventDispatcher.DispatchEvent("CLAN_COMP_OPEN_LEADERBOARD_PRESSED", null);
		}

		public void OnClaimPressed()
		{
			GlobalEventDispatcher.DispatchEvent("CLAN_COMP_REWARD_CLAIM_PRESSED", null);
		}
	}
}
