/*
 * Renders one reward tier. Its header shows either the score the tier needs, when the tier is
 * unlocked, or the name and icon of the league that unlocks it. It also has a checkmark circle and
 * a row of reward entries cloned from a hidden template. The two public update methods set their
 * own states and then share UpdateView_Internal, passing a callback that decides how each entry is
 * drawn. Entry objects are pooled in entries; the pool only grows, and surplus entries are hidden
 * rather than destroyed.
 */
using Core;
using Kitty.Characters;
using Kitty.Managers;
using Kitty.Social.Competitions;
using Kitty.UI;
using Kitty.UI.State;
using Kitty.Utils;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Kitty.Social
{
	public class CompetitionRewardGroup : MonoBehaviour
	{
		private const string LEAGUE_NAME = "LeagueName";
		private const string POINTS_VIEW = "PointsView";
		private const string POINTS_NO_NOSE = "PointsNoNose";
		private const string LEAGUE_NO_NOSE = "LeagueNoNose";
		private const string LEAGUE_NAME_ONLY = "LeagueNameOnly";
		private const string HIGHLIGHT_ON = "HighlightOn";
		private const string HIGHLIGHT_OFF = "HighlightOff";
		private const string COMPLETE = "Complete";
		private const string INCOMPLETE = "Incomplete";
		private const string LOCKED = "Locked";
		private const string CHECKMARK_OFF = "CheckmarkOff";

		[SerializeField] private UIStateController headerSC;
		[SerializeField] private UIStateController bodySC;
			
		[SerializeField] private TextMeshPro requiredPointsLabel;
		[SerializeField] private TextMeshPro leagueNameLabel;
		[SerializeField] private UIAsyncTexture leagueIcon;

		[SerializeField] private UILayout rewardLayout;
		[SerializeField] private CompetitionRewardEntry entryTemplate;
		[SerializeField] private UIStateController checkmarkCircle;

		/// <summary>
		/// Pool of cloned entries indexed by position; GetEntry and the update loop share these
		/// indexes.
		/// </summary>
		private List<CompetitionRewardEntry> entries = new List<CompetitionRewardEntry>();

		private void OnDestroy()
		{
			entries.Clear();
		}

		public void Hide()
		{
			if(gameObject.activeSelf)
			{
				gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Reuses pooled entries and clones more only when the group has more entries than the
		/// pool. For example, 3 entries with a pool of 5 updates slots 0 to 2 and hides 3 and 4,
		/// while a pool of 1 clones two more. showNose only picks which header state variant is
		/// used.
		/// </summary>
		private void UpdateView_Internal(RewardGroupVO groupVO, Action<CompetitionRewardEntry, RewardEntryVO> UpdateEntry, bool showNose)
		{
			// activate
			if(!gameObject.activeSelf)
			{
				gameObject.SetActive(true);
			}

			// template
			if(entryTemplate.gameObject.activeSelf)
			{
				// The template stays hidden so it never shows in the layout as an extra entry.
				entryTemplate.gameObject.SetActive(false);
			}

			if(groupVO.unlocked)
			{
				headerSC.ChangeState(showNose ? POINTS_VIEW : POINTS_NO_NOSE);
				requiredPointsLabel.text = groupVO.requiredScore.ToString();
			}
			else
			{
				headerSC.ChangeState(showNose ? LEAGUE_NAME : LEAGUE_NO_NOSE);
				LeagueDef leagueDef = ClanDataManager.LeagueDefs[groupVO.unlockedLeagueId];
				leagueNameLabel.text = LocalizationUtils.Get(leagueDef.LeagueNameId);
				leagueIcon.TextureAssetId = leagueDef.LeagueIconId;
			}

			for(int i = 0; i < groupVO.entries.Length; ++i)
			{
				if(i >= entries.Count)
				{
					GameObject entryGo = Instantiate(entryTemplate.gameObject);
					// Passing false keeps the clone's local position, rotation and scale instead
					// of its world placement.
					entryGo.transform.SetParent(rewardLayout.transform, false);
					entries.Add(entryGo.GetComponent<CompetitionRewardEntry>());
				}

				UpdateEntry(entries[i], groupVO.entries[i]);
			}
			
			for(int i = groupVO.entries.Length; i < entries.Count; ++i)
			{
				entries[i].Hide();
			}
		}

		public void UpdateForPreview(int currentScore, RewardGroupVO groupVO)
		{
			bodySC.ChangeState(HIGHLIGHT_OFF);

			UpdateView_Internal(
				groupVO,
				(entryUI, entryVO) =>
				{
					entryUI.UpdateForPreview(entryVO);
				},
				true
			);

			if(groupVO.unlocked)
			{
				// The tier counts as complete when the score reaches the threshold exactly. For
				// example, requiredScore 500 with currentScore 500 gives Complete, and 499 gives
				// Incomplete.
				checkmarkCircle.ChangeState(groupVO.requiredScore <= currentScore ? COMPLETE : INCOMPLETE);
			}
			else
			{
				checkmarkCircle.ChangeState(LOCKED);
			}
		}

		/// <summary>
		/// The unlocked, collectable and animate flags go unchanged to every entry and are separate
		/// from groupVO.unlocked, which only drives the checkmark here.
		/// </summary>
		public void UpdateForCollection(RewardGroupVO groupVO, bool unlocked, bool collectable, bool highlight, bool animate)
		{
			checkmarkCircle.ChangeState(groupVO.unlocked ? CHECKMARK_OFF : LOCKED);
			bodySC.ChangeState(highlight ? HIGHLIGHT_ON : HIGHLIGHT_OFF);

			UpdateView_Internal(
				groupVO,
				(entryUI, entryVO) =>
				{
					entryUI.UpdateForCollection(entryVO, unlocked, collectable, animate);
				},
				false
			);
		}

		public CompetitionRewardEntry GetEntry(int index)
		{
			// The index is into the pool, so an index beyond this group's entries but inside the
			// pool returns a hidden entry, not null.
			if(index > -1 && index < entries.Count)	return entries[index];
			else									return null;
		}
	}
}
