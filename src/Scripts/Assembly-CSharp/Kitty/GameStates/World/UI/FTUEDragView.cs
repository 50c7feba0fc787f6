/*
 * Shows a looping drag-hint animation with an icon on its own UI panel, plus an optional narrative
 * speech bubble, and pauses or restarts the animation in response to global events. Init sets
 * these up and subscribes to both event lists. HandleEvent hides the animation on a suspend event
 * and restarts it on a resume event, after animationResumeTime seconds when that is positive.
 * Dispose removes the panel, unsubscribes from the same lists and destroys the bubble.
 */
using System;
using gs;
using Kitty.Managers;
using Kitty.UI;
using Core;
using UnityEngine;

namespace Kitty.GameStates.World.UI
{
	public class FTUEDragView : MonoBehaviour, IEventHandler
	{
		[SerializeField]
		private UIPanel panel;
		[SerializeField]
		private GameObject dragAnimGO;
		[SerializeField]
		private Animation dragAnimation;
		[SerializeField]
		private UIAsyncTexture iconTexture;
		[Tooltip("Amount of time after a failed user action to resume animation")]
		[SerializeField]
		private float animationResumeTime;
		/// <summary>
		/// The event names are kept so Dispose can unsubscribe exactly what Init subscribed, and so
		/// HandleEvent can sort incoming events into suspend or resume.
		/// </summary>
		private string[] eventsThatSuspend;
		private string[] eventsThatResume;
		/// <summary>
		/// Set by Dispose so that a delayed resume firing afterwards does nothing.
		/// </summary>
		private bool disposed;
		protected string dialogId;
		protected string dialogAnchoring;
		protected NarrativeSpeechBubble speechBubble;
		private static gs.log.Logger logger = LoggerFactory.GetLogger<FTUEDragView>();

		public void Init(string iconId, string dialogId, string dialogAnchoring, string[] eventsThatSuspend, string[] eventsThatResume)
		{
			this.iconTexture.SetTextureAssetId(iconId);
			this.dragAnimation.Play();
			// dialogId and dialogAnchoring are stored before CreateNarrativeDialog because it
			// reads them.
			this.dialogId = dialogId;
			this.dialogAnchoring = dialogAnchoring;
			CreateNarrativeDialog();
			PanelManager.AddPanel(this.panel, false, false, string.Empty, false);
			this.eventsThatSuspend = eventsThatSuspend;
			string[] array = eventsThatSuspend;
			for (int i = 0; i < array.Length; i++)
			{
				string eventType = array[i];
				GlobalEventDispatcher.Subscribe(eventType, this, true);
			}
			this.eventsThatResume = eventsThatResume;
			string[] array2 = eventsThatResume;
			for (int j = 0; j < array2.Length; j++)
			{
				string eventType2 = array2[j];
				GlobalEventDispatcher.Subscribe(eventType2, this, true);
			}
		}

		public void Dispose()
		{
			PanelManager.RemovePanel(this.panel);
			string[] array = this.eventsThatSuspend;
			for (int i = 0; i < array.Length; i++)
			{
				string eventType = array[i];
				GlobalEventDispatcher.Unsubscribe(eventType, this);
			}
			this.eventsThatSuspend = null;
			string[] array2 = this.eventsThatResume;
			for (int j = 0; j < array2.Length; j++)
			{
				string eventType2 = array2[j];
				GlobalEventDispatcher.Unsubscribe(eventType2, this);
			}
			this.eventsThatResume = null;
			this.disposed = true;
			DestroyNarrativeDialog();
		}

		public void Pause()
		{
			this.dragAnimation.Stop();
			this.dragAnimGO.SetActive(false);
		}

		public void Resume()
		{
			// A positive delay defers the restart through LeanTween; zero or negative restarts at
			// once.
			if (this.animationResumeTime > 0f)
			{
				LeanTween.delayedCall(this.animationResumeTime, new Action(this.Resume_Internal));
			}
			else
			{
				this.Resume_Internal();
			}
		}

		private void Resume_Internal()
		{
			if (this.disposed)
			{
				return;
			}
			// Reactivates the object that Pause hid and plays the animation again from its start.
			this.dragAnimGO.SetActive(true);
			this.dragAnimation.Rewind();
			this.dragAnimation.Play();
		}

		public void HandleEvent(string eventType, object eventData)
		{
			// Suspend events are checked first, so a name that appears in both lists pauses.
			if (ObjectUtils.IndexOf<string>(this.eventsThatSuspend, eventType) != -1)
			{
				this.Pause();
			}
			else if (ObjectUtils.IndexOf<string>(this.eventsThatResume, eventType) != -1)
			{
				this.Resume();
			}
		}

		protected void CreateNarrativeDialog()
		{
			// With no dialog id there is no bubble. An empty anchoring defaults to "NE", and an
			// anchoring not found in NarrativeSpeechBubble.ANCHOR_TYPES is logged and no bubble is
			// created.
			if (string.IsNullOrEmpty(this.dialogId))
			{
				return;
			}
			if (!string.IsNullOrEmpty(this.dialogAnchoring))
			{
				if (Array.IndexOf<string>(NarrativeSpeechBubble.ANCHOR_TYPES, this.dialogAnchoring) == -1)
				{
					logger.Error("Invalid dialog anchoring.");
					return;
				}
			}
			else
			{
				this.dialogAnchoring = "NE";
			}
			this.speechBubble = NarrativeSpeechBubbleManager.Create(this.dialogId, string.Empty, this.dialogAnchoring, false, null);
		}

		protected void DestroyNarrativeDialog()
		{
			if (this.speechBubble != null)
			{
				NarrativeSpeechBubbleManager.DestroySpeechBubble(this.speechBubble, true);
			}
		}
	}
}
