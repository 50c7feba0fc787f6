/*
 * Menu that lets a visitor fill the host's help bucket in a competition task. Show stores the
 * task, the host id and an alert callback, draws the crates and subscribes to bucket-press events.
 * Pressing the help bucket's crate opens a tooltip whose button calls OnLoadedPressed. That method
 * removes the items locally and sends a FillBucketOp. On success it plays the fill animation,
 * records analytics, fetches the host's task again and redraws. On failure it gives the items back
 * and shows an error popup. Hide clears the state, closes the tooltip and unsubscribes.
 */
using Core;
using Core.AssetManager;
using Kitty.Analytics;
using Kitty.Managers;
using Kitty.Social.Competitions;
using Kitty.Social.Competitions.Ops;
using Kitty.UI;
using Kitty.UI.Popup;
using Kitty.UI.State;
using Kitty.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace Kitty.Social
{
	public class CompHelpUI : BaseMenu, IEventHandler
	{
		/// <summary>
		/// The same key VisitManagerClanBuildingAction loads and instantiates.
		/// </summary>
		public const string ASSET_ID = "SocialCompetitionHelpUI";

		private const string BONUS_TURN_IN_TASK = "BonusTurnInTask";

		private const string TURN_IN_TASK = "TurnInTask";

		[SerializeField]
		private UIStateController isBonusSC;

		[SerializeField]
		private TaskRenderer taskRenderer;

		[SerializeField]
		private TaskCrateVH[] taskCrates;

		/// <summary>
		/// The host's task; when it is null, UpdateView hides the menu.
		/// </summary>
		private Task task;

		private string hostClientId;

		private Action destroySocialAlert;

		private CompetitionTooltip competitionTooltip;

		public CompHelpUI() : base()
		{
		}

		public void Show(Task task, string hostClientId, Action destroySocialAlert)
		{
			Show();
			this.task = task;
			this.hostClientId = hostClientId;
			this.destroySocialAlert = destroySocialAlert;
			UpdateView();
			GlobalEventDispatcher.Subscribe("CLAN_COMP_BUCKET_PRESSED", this, true);
		}

		private void UpdateTask()
        {
            // Fetched again after a fill attempt so the crates show the server's state.
            task = CompetitionDataManager.Instance.GetTaskForPlayer(hostClientId);
        }

		private void UpdateView()
		{
			if (task == null)
			{
				Hide();
				return;
			}
			TaskDef def = task.Def;
			// Bonus difficulty selects "BonusTurnInTask"; any other difficulty selects
			// "TurnInTask".
			isBonusSC.ChangeState((def.Difficulty != TaskDifficulty.Bonus) ? "TurnInTask" : "BonusTurnInTask");
			taskRenderer.UpdateFromTask(task, true, 0, TimeSpan.MaxValue);
			// Crates past the bucket count are hidden, for example with 4 crates and 3 buckets the
			// crate at index 3 is turned off.
			for (int i = 0; i < taskCrates.Length; i++)
			{
				if (i < task.BucketStates.Length)
				{
					// Only the help bucket's crate is marked, and it is fillable only when the
					// inventory holds at least that bucket's size.
					bool flag = task.HelpBucket == i;
					bool hasEnough = InventoryManager.HasAtleast(def.Bucket.Argument, task.BucketStates[i].Size);
					taskCrates[i].gameObject.SetActive(true);
					taskCrates[i].UpdateView(i, task.BucketStates[i], def.Bucket.Argument, flag && hasEnough, flag, hostClientId, true);
				}
				else
				{
					taskCrates[i].gameObject.SetActive(false);
				}
			}
		}

		public override void Hide(bool immediate = false)
		{
			task = null;
			destroySocialAlert = null;
			if (competitionTooltip != null)
			{
				competitionTooltip.Hide();
			}
			competitionTooltip = null;
			GlobalEventDispatcher.Unsubscribe("CLAN_COMP_BUCKET_PRESSED", this);
			base.Hide(immediate);
		}

		public void OnLoadedPressed()
		{
			// Reached only from the tooltip's button, which HandleEvent creates before showing.
			competitionTooltip.Hide();
			// Values are copied into locals because UpdateTask may replace the task and Hide
			// clears it before the callbacks run.
			string argument = task.Def.Bucket.Argument;
			long size = task.BucketStates[task.HelpBucket].Size;
			int helpBucket = task.HelpBucket;
			var taskId = task.Id;
			// The items are taken before the server replies; the failure handler adds them back.
			InventoryManager.RemoveInventoryItem(argument, size, null);
			FillBucketOp fillBucketOp = new FillBucketOp(this.task.Id, this.task.HelpBucket, this.hostClientId);
			fillBucketOp.OperationSucceeded += delegate(IDictionary<string, object> x)
			{
				if (this.destroySocialAlert != null)
                {
                    this.destroySocialAlert();
				}
				// Uses the bucket index copied before the request, not the task's current index.
				TaskCrateVH taskCrateVH = this.taskCrates[helpBucket];
				taskCrateVH.PlayFillAnimation(taskCrateVH.FillCrateAnim, delegate
				{
                    AnalyticsManager.TrackEvent(new InventoryItemUseTracking(argument, (int)size, null, "Guild event", "Help", null));
                    AnalyticsManager.TrackEvent(new SocialSendGiftTracking("Guild event", argument, (int)size, taskId, this.hostClientId, "AM"));
					UpdateTask();
					UpdateView();
				});
			};
			fillBucketOp.OperationFailed += delegate(gs.APIError x)
			{
				if (destroySocialAlert != null)
				{
					destroySocialAlert();
				}
				// Gives back the items removed before the request.
				InventoryManager.AddInventoryItem(argument, size, null);
                UnityEngine.Debug.LogException(x);
                PopupManager.Queue.Push("generic", delegate(BasePopup y)
				{
					UpdateTask();
					UpdateView();
                }, null, new PropertyContainer(new object[]
                {
					"numButtons",
					1,
					"titleText",
					LocalizationUtils.Get("clan-error-dialog-title", null),
					"bodyText",
					LocalizationUtils.Get("comp-help-bucket-fill-error", null),
					"button1Text",
					LocalizationUtils.Get("ok", null)
				}), string.Empty);
			};
			fillBucketOp.StartTask();
		}

		public void HandleEvent(string eventType, object eventData)
		{
			if (eventType == "CLAN_COMP_BUCKET_PRESSED")
			{
				TaskCrateVH taskCrateVH = eventData as TaskCrateVH;
				// Only a press on the help bucket's crate opens the tooltip.
				if (taskCrateVH != null && taskCrateVH.Index == task.HelpBucket)
				{
					if (competitionTooltip == null)
					{
						// The tooltip is loaded synchronously on the first press and then reused.
						AssetManager.Instance.LoadAssetSync("SocialCompetitionToolTip");
						competitionTooltip = AssetManager.Instance.Instantiate<GameObject>("SocialCompetitionToolTip").GetComponent<CompetitionTooltip>();
						competitionTooltip.transform.SetParent(base.transform, false);
					}
					TaskDef def = task.Def;
					competitionTooltip.Show(taskCrateVH.transform.position);
					// Shows the owned count against the bucket size; the tooltip's button leads to
					// OnLoadedPressed.
					competitionTooltip.UpdateForBucketFill(ItemManager.GetIconAssetKey(def.Bucket.Argument), (int)InventoryManager.InventoryItemCount(def.Bucket.Argument), task.BucketStates[taskCrateVH.Index].Size, taskCrateVH.transform.position, false, new Action(OnLoadedPressed), null);
				}
			}
		}
	}
}
