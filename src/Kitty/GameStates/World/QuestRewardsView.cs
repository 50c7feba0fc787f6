/*
 * Shows a quest's rewards by cloning a hidden template item once per reward under the grid (or
 * under this view when no grid is set), then laying the grid out. Init first clears the previous
 * clones, so the view can be reused for another quest, and Clear disposes and destroys each clone.
 */
using System.Collections.Generic;
using Kitty.DataModel;
using UnityEngine;

namespace Kitty.GameStates.World
{
	/// <summary>The rewards of a quest in its details view, one QuestRewardItem each (made from a template under a grid).</summary>
	public class QuestRewardsView : MonoBehaviour
	{
		[SerializeField] private UIGrid rewardGrid;
		[SerializeField] private QuestRewardItem rewardItemTemplate;

		private readonly List<QuestRewardItem> questRewardItems = new List<QuestRewardItem>();

		public List<QuestRewardItem> QuestRewardItems
		{
			get { return questRewardItems; }
		}

		public void Init(List<BaseQuestDef.RewardDef> rewards)
		{
			// Earlier clones go first; without a template Init stops here, leaving the list empty.
			Clear();
			if (rewardItemTemplate == null)
			{
				return;
			}
			rewardItemTemplate.gameObject.SetActive(false);
			Transform parent = rewardGrid != null ? rewardGrid.transform : transform;
			foreach (BaseQuestDef.RewardDef reward in rewards)
			{
				QuestRewardItem item = Object.Instantiate<GameObject>(rewardItemTemplate.gameObject).GetComponent<QuestRewardItem>();
				item.transform.SetParent(parent, false);
				item.gameObject.SetActive(true);
				item.Init(reward.Type, reward.Value);
				questRewardItems.Add(item);
			}
			if (rewardGrid != null)
			{
				rewardGrid.Reposition();
			}
		}

		public void Clear()
		{
			foreach (QuestRewardItem item in questRewardItems)
			{
				if (item != null)
				{
					item.Dispose();
					Object.Destroy(item.gameObject);
				}
			}
			questRewardItems.Clear();
		}
	}
}
