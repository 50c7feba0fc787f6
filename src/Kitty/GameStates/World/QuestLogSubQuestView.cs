using System;
using System.Collections;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.UI;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// A sub quest's entry ("chip") in the quest log: its icon and title, a progress bar over its completion requirements
	/// and a badge when it can be completed. Clicking it opens the quest's details (and selects it). Its animations end with
	/// events: the completed chip's "CompleteAChip" raises CompletedAnimatedOutEvent, the chip moved to the front raises
	/// AnimatedInFromBackgroundEvent.
	/// </summary>
	public class QuestLogSubQuestView : MonoBehaviour
	{
		public const string ANIM_COMPLETE_OUT = "UI_Animation_HUDQuestLog_CompleteAChip";
		public const string ANIM_MOVE_TO_FRONT = "UI_Animation_HUDQuestLog_MoveSecondChipToFront";

		[SerializeField] private TMPro.TextMeshPro titleLabel;
		[SerializeField] private UIAsyncTexture iconTexture;
		[SerializeField] private UIProgressBar progressBar;
		[SerializeField] private GameObject readyBadge;
		[SerializeField] private GameObject selectedHighlight;
		[SerializeField] private Collider buttonCollider;
		[SerializeField] private UIPanel uiPanel;
		[SerializeField] private Animation chipAnimation;

		public Action<string> OnSelected;
		public Action<string> OnDeselected;

		public Action<QuestLogSubQuestView> CompletedAnimatedOutEvent;
		public Action<QuestLogSubQuestView> AnimatedInFromBackgroundEvent;

		private QuestLogSubQuestChainView chainView;
		private SubQuestModel model;
		private bool selected;

		public SubQuestModel Model
		{
			get { return model; }
		}

		public QuestLogSubQuestChainView ChainView
		{
			get { return chainView; }
		}

		public Collider ButtonCollider
		{
			get { return buttonCollider != null ? buttonCollider : GetComponentInChildren<Collider>(true); }
		}

		public UIPanel UiPanel
		{
			get { return uiPanel != null ? uiPanel : GetComponent<UIPanel>(); }
		}

		/// <summary>Whether the chip stacks behind the one in front of it.</summary>
		public bool ShouldStack { get; set; }

		public bool Selected
		{
			get { return selected; }
			set
			{
				if (selected == value)
				{
					return;
				}
				// the container sets it as the details open and close; only a click raises OnSelected/OnDeselected
				selected = value;
				if (selectedHighlight != null)
				{
					selectedHighlight.SetActive(selected);
				}
			}
		}

		public void Init(QuestLogSubQuestChainView chainView, SubQuestModel model, int depth, bool stacked)
		{
			this.chainView = chainView;
			this.model = model;
			selected = false;
			ShouldStack = stacked;
			name = model.Def.Id;
			if (UiPanel != null)
			{
				UiPanel.depth = depth;
			}
			if (titleLabel != null)
			{
				titleLabel.text = LocalizationUtils.Get(model.Def.TitleId);
			}
			if (iconTexture != null)
			{
				iconTexture.SetTextureAssetId(model.Def.IconId);
			}
			if (selectedHighlight != null)
			{
				selectedHighlight.SetActive(false);
			}
			if (ButtonCollider != null)
			{
				ButtonCollider.enabled = true;
			}
			UpdateProgressBar(true);
			UpdateReadyBadge();
		}

		public void Dispose()
		{
			StopAllCoroutines();
			OnSelected = null;
			OnDeselected = null;
			CompletedAnimatedOutEvent = null;
			AnimatedInFromBackgroundEvent = null;
			if (iconTexture != null)
			{
				iconTexture.SetTextureAssetId(null);
			}
			selected = false;
			chainView = null;
			model = null;
		}

		public void Deselected()
		{
			Selected = false;
		}

		public void UpdateReadyBadge()
		{
			if (readyBadge != null && model != null)
			{
				readyBadge.SetActive(KittyQuestManager.IsQuestAbleToComplete(model.Def.Id));
			}
		}

		/// <summary>Shows the share of the completion requirements reached so far.</summary>
		public void UpdateProgressBar(bool immediate)
		{
			if (progressBar == null || model == null)
			{
				return;
			}
			long target = 0;
			long reached = 0;
			foreach (BaseQuestDef.CompletionReqDef req in model.Def.CompletionReqList)
			{
				target += req.Target;
				reached += Math.Min(req.Target, KittyQuestManager.GetCompletionReqProgressValue(model.Def.Id, req.Id));
			}
			progressBar.value = KittyQuestManager.IsQuestAbleToComplete(model.Def.Id) ? 1f : (target > 0 ? (float)reached / target : 0f);
		}

		/// <summary>Plays one of the chip's animations; the completion and move-to-front ones raise their event when done.</summary>
		public void PlayAnimation(string animationName)
		{
			float length = 0f;
			if (chipAnimation != null && chipAnimation.GetClip(animationName) != null)
			{
				chipAnimation.Play(animationName);
				length = chipAnimation.GetClip(animationName).length;
			}
			if (animationName != ANIM_COMPLETE_OUT && animationName != ANIM_MOVE_TO_FRONT)
			{
				return;
			}
			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(RaiseWhenDone(animationName, length));
			}
			else
			{
				RaiseAnimationEnd(animationName);
			}
		}

		private IEnumerator RaiseWhenDone(string animationName, float length)
		{
			if (length > 0f)
			{
				yield return new WaitForSeconds(length);
			}
			else
			{
				yield return null;
			}
			RaiseAnimationEnd(animationName);
		}

		private void RaiseAnimationEnd(string animationName)
		{
			Action<QuestLogSubQuestView> callback = animationName == ANIM_COMPLETE_OUT ? CompletedAnimatedOutEvent : AnimatedInFromBackgroundEvent;
			if (animationName == ANIM_COMPLETE_OUT)
			{
				CompletedAnimatedOutEvent = null;
			}
			if (callback != null)
			{
				callback(this);
			}
		}

		/// <summary>A click on a chip opens its details (the chain view passes OnSelected on to the quest log); a click on
		/// the selected chip closes them.</summary>
		private void OnClick()
		{
			if (model == null)
			{
				return;
			}
			Action<string> callback = selected ? OnDeselected : OnSelected;
			if (callback != null)
			{
				callback(model.Def.Id);
			}
			else if (!selected && WorldUI.Instance != null && WorldUI.Instance.QuestLogView != null)
			{
				WorldUI.Instance.QuestLogView.OnShowQuestDetails(model.Def.Id);
			}
		}
	}
}
