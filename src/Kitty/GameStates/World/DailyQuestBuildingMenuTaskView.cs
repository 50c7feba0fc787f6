using Kitty.Managers;
using Kitty.UI.State;
using UnityEngine;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// One of the day's tasks (plant, produce, orders) in the daily quest menu: its progress towards its target, in the
	/// "Incomplete" or "Complete" state. AnimateToComplete plays the task's completion; ResetToIncomplete shows it not done.
	/// </summary>
	public class DailyQuestBuildingMenuTaskView : MonoBehaviour
	{
		public const string STATE_INCOMPLETE = "Incomplete";
		public const string STATE_COMPLETE = "Complete";

		private const string ANIM_COMPLETE = "DailyQuests_TaskComplete";

		[SerializeField] private DailyQuestManager.TaskType taskType;
		[SerializeField] private TMPro.TextMeshPro progressLabel;
		[SerializeField] private UIProgressBar progressBar;
		[SerializeField] private UIStateController stateController;
		[SerializeField] private Animation completeAnimation;

		private DailyQuestManager.TaskState taskState;

		public DailyQuestManager.TaskState State
		{
			get { return taskState; }
		}

		public DailyQuestManager.TaskType TaskType()
		{
			return taskType;
		}

		public void InitView(DailyQuestManager.TaskState taskState)
		{
			this.taskState = taskState;
			if (taskState == null)
			{
				return;
			}
			long shown = System.Math.Min(System.Math.Max(0L, taskState.Progress), taskState.Target);
			if (progressLabel != null)
			{
				progressLabel.text = string.Format("{0}/{1}", shown, taskState.Target);
			}
			if (progressBar != null)
			{
				progressBar.value = taskState.Target > 0 ? (float)shown / taskState.Target : 1f;
			}
			// A completed task whose reward is not collected yet shows complete once AnimateToComplete plays.
			SetState(taskState.Completed() && taskState.Collected ? STATE_COMPLETE : STATE_INCOMPLETE);
		}

		public void AnimateToComplete()
		{
			SetState(STATE_COMPLETE);
			if (completeAnimation != null && completeAnimation.GetClip(ANIM_COMPLETE) != null)
			{
				completeAnimation.Play(ANIM_COMPLETE);
			}
		}

		public void ResetToIncomplete()
		{
			SetState(STATE_INCOMPLETE);
			if (progressBar != null)
			{
				progressBar.value = 0f;
			}
		}

		private void SetState(string state)
		{
			if (stateController != null && stateController.HasState(state))
			{
				stateController.ChangeState(state);
			}
		}
	}
}
