/*
 * Shows a sub quest's details: localized title and summary, one cloned label per completion
 * requirement, the rewards and a complete button. Init must run first, because it hides the
 * requirement template, wires the button and hides the view. Each Show destroys the previous
 * requirement labels, rebuilds them from the def and activates the view. Hide and Dispose clear
 * the def and the callback, so IsShowing becomes false and later button clicks do nothing.
 */
using System;
using System.Collections.Generic;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// The details of a sub quest, beside the quest log: its title and summary, each completion requirement with the
	/// player's progress towards it, its rewards, and a complete button while the quest can be completed (it calls back
	/// with the quest's id). The nose points at the quest's entry in the log.
	/// </summary>
	public class QuestDetailsView : MonoBehaviour
	{
		public const string ASSET_ID = "QuestDetailsView";

		[SerializeField] private TMPro.TextMeshPro titleLabel;
		[SerializeField] private TMPro.TextMeshPro summaryLabel;
		[SerializeField] private UIGrid requirementGrid;
		[SerializeField] private TMPro.TextMeshPro requirementTemplate;
		[SerializeField] private QuestRewardsView questRewardsView;
		[SerializeField] private UIButton completeButton;
		[SerializeField] private Transform nose;

		private readonly List<TMPro.TextMeshPro> requirementLabels = new List<TMPro.TextMeshPro>();
		private SubQuestDef questDef;
		private Action<string> onCompleteQuestClicked;

		public UIButton CompleteButton
		{
			get { return completeButton; }
		}

		public QuestRewardsView QuestRewardsView
		{
			get { return questRewardsView; }
		}

		public SubQuestDef QuestDef
		{
			get { return questDef; }
		}

		public bool IsShowing
		{
			// Both conditions are needed because Hide clears the def as well as deactivating the
			// object.
			get { return gameObject.activeSelf && questDef != null; }
		}

		public void Init()
		{
			if (requirementTemplate != null)
			{
				requirementTemplate.gameObject.SetActive(false);
			}
			if (completeButton != null)
			{
				// EventDelegate.Set replaces the button's existing handlers, so running Init again
				// does not make one click fire twice.
				EventDelegate.Set(completeButton.onClick, OnCompleteButtonClicked);
			}
			gameObject.SetActive(false);
		}

		public void Dispose()
		{
			ClearRequirements();
			if (questRewardsView != null)
			{
				questRewardsView.Clear();
			}
			questDef = null;
			onCompleteQuestClicked = null;
		}

		public void Show(SubQuestDef questDef, Action<string> onCompleteQuestClicked)
		{
			this.questDef = questDef;
			this.onCompleteQuestClicked = onCompleteQuestClicked;

			if (titleLabel != null)
			{
				titleLabel.text = LocalizationUtils.Get(questDef.TitleId);
			}
			if (summaryLabel != null)
			{
				summaryLabel.text = LocalizationUtils.Get(questDef.SummaryId);
			}

			ClearRequirements();
			if (requirementTemplate != null)
			{
				// Without a grid, the clones go under the template's own parent and are not
				// repositioned.
				Transform parent = requirementGrid != null ? requirementGrid.transform : requirementTemplate.transform.parent;
				foreach (BaseQuestDef.CompletionReqDef req in questDef.CompletionReqList)
				{
					TMPro.TextMeshPro label = UnityEngine.Object.Instantiate<GameObject>(requirementTemplate.gameObject).GetComponent<TMPro.TextMeshPro>();
					label.transform.SetParent(parent, false);
					label.gameObject.SetActive(true);
					// Progress is capped at the target, so 7 against a target of 5 shows as "5/5"
					// and not "7/5".
					int progress = Math.Min(req.Target, KittyQuestManager.GetCompletionReqProgressValue(questDef.Id, req.Id));
					label.text = string.Format("{0} {1}/{2}", LocalizationUtils.Get(req.Label), progress, req.Target);
					requirementLabels.Add(label);
				}
				if (requirementGrid != null)
				{
					requirementGrid.Reposition();
				}
			}

			if (questRewardsView != null)
			{
				questRewardsView.Init(questDef.RewardDefList);
			}
			if (completeButton != null)
			{
				// The button's visibility is checked only when Show runs, so it stays as it is
				// until the view is shown again.
				completeButton.gameObject.SetActive(KittyQuestManager.IsQuestAbleToComplete(questDef.Id));
			}
			gameObject.SetActive(true);
		}

		public void Hide(bool immediate = false)
		{
			questDef = null;
			onCompleteQuestClicked = null;
			gameObject.SetActive(false);
		}

		public void SetNosePosition(Vector3 position)
		{
			if (nose != null)
			{
				Vector3 nosePosition = nose.position;
				// Only the height changes, which keeps the nose on its edge while it lines up with
				// the quest's entry in the log.
				nosePosition.y = position.y;
				nose.position = nosePosition;
			}
		}

		public void OnCompleteButtonClicked()
		{
			if (questDef != null && onCompleteQuestClicked != null)
			{
				onCompleteQuestClicked(questDef.Id);
			}
		}

		private void ClearRequirements()
		{
			foreach (TMPro.TextMeshPro label in requirementLabels)
			{
				if (label != null)
				{
					UnityEngine.Object.Destroy(label.gameObject);
				}
			}
			// Destroy takes effect at the end of the frame, but the list is emptied at once so the
			// next Show starts from an empty list.
			requirementLabels.Clear();
		}
	}
}
