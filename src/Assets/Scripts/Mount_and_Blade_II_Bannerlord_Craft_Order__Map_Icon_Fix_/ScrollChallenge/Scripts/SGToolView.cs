/*
 * Drives the look of one minigame tool button. State changes go through TrySetState, so each of
 * the independent controllers (enabled, uses, locked, cooldown) switches only if it is assigned
 * and has the named state. For dragging, callers first register for drag start. BeginDrag then
 * hides the original icon and lifts the dragged copy, SetSelection tints that copy by selection
 * result, and EndDrag stops the drag and shows the icon again. Tooltips and the buy-more
 * interactor are wired up behind the same null checks.
 */
using System;
using Kitty.NGUI;
using Kitty.UI;
using Kitty.UI.Tooltips;
using Kitty.UI.State;
using Kitty.Managers;
using TMPro;
using UnityEngine;

namespace Kitty.ScrollGame
{
	public class SGToolView : MonoBehaviour
	{
		/// <summary>
		/// Inspector spacing between field groups.
		/// </summary>
		public const int SPACE_SIZE = 5;

		[SerializeField] private UIAsyncTexture toolIcon;

		[SerializeField, Space(SPACE_SIZE)] private UIStateController enableSC;
		[SerializeField] private string toolEnabled = "Enabled";
		[SerializeField] private string toolDisabled = "Disabled";

		[SerializeField, Space(SPACE_SIZE)] private TextMeshPro usesAvailableLabel;
		[SerializeField] private UIStateController useSC;
		[SerializeField] private string usesAvailable = "Available";
		[SerializeField] private string usesExpired = "Expired";

		[SerializeField, Space(SPACE_SIZE)] private UIStateController lockedSC;
		[SerializeField] private string unlockedState = "Unlocked";
		[SerializeField] private string lockedState = "Locked";

		[SerializeField, Space(SPACE_SIZE)] private UIStateController cooldownSC;
		[SerializeField] private string cooldownCompleteState = "CooldownComplete";
		[SerializeField] private string cooldownInProgressState = "CooldownProgress";
		[SerializeField] private UIProgressBar cooldownMeter;

		[SerializeField, Space(SPACE_SIZE)] private SGNUIDragDropItem dragDropItem;
		[SerializeField] private float dragOffset = 0.1f;

		[SerializeField, Space(SPACE_SIZE)] private TooltipReceiver tooltipReceiver;
		[SerializeField] private TooltipManager.TooltipShowSide tooltipShowSide;

		[SerializeField, Space(SPACE_SIZE)] private SGInteractor buyMoreInteractor;

		[SerializeField, Space(SPACE_SIZE)] private Color defaultColor = Color.white;
		[SerializeField] private Color validSelectionColor = Color.green;
		[SerializeField] private Color invalidSelectionColor = Color.red;

		/// <summary>
		/// A missing controller or a misnamed state leaves the current state unchanged instead of
		/// failing.
		/// </summary>
		private void TrySetState(UIStateController controller, string state)
		{
			if (controller != null && controller.HasState(state))
			{
				controller.ChangeState(state);
			}
		}

		public void SetIcon(string iconId)
		{
			if (toolIcon != null)
			{
				toolIcon.SetTextureAssetId(iconId);
			}
		}

		public void SetToolEnabled()
		{
			TrySetState(enableSC, toolEnabled);
		}

		public void SetToolDisabled()
		{
			TrySetState(enableSC, toolDisabled);
		}

		public void SetUsesAvailable(int amount)
		{
			if (usesAvailableLabel != null)
			{
				// SetUsesExpired leaves this label as last set here.
				usesAvailableLabel.text = amount.ToString();
			}

			TrySetState(useSC, usesAvailable);
		}

		public void SetUsesExpired()
		{
			TrySetState(useSC, usesExpired);
		}

		public void SetUnlocked()
		{
			TrySetState(lockedSC, unlockedState);
		}

		public void SetLocked()
		{
			TrySetState(lockedSC, lockedState);
		}

		public void SetCooldownComplete()
		{
			TrySetState(cooldownSC, cooldownCompleteState);
		}

		public void SetCooldownInProgress()
		{
			TrySetState(cooldownSC, cooldownInProgressState);
		}

		/// <summary>
		/// The value is expected in the 0 to 1 range that NGUI progress bars use.
		/// </summary>
		public void SetCooldownMeter(float fillAmount)
		{
			if (cooldownMeter != null)
			{
				cooldownMeter.value = fillAmount;
			}
		}

		/// <summary>
		/// Set by BeginDrag and cleared by EndDrag; SetSelection does nothing while it is null.
		/// </summary>
		public SGNUIDragDropItem CurrentDragItem { get; private set; }

		/// <summary>
		/// Pass the same delegate to DeregisterDragDrop, or the handler stays subscribed.
		/// </summary>
		public void RegisterDragDrop(Action<GameObject> onDragDropStarted)
		{
			if (dragDropItem != null)
			{
				dragDropItem.DragDropStartedEvent += onDragDropStarted;
			}
		}

		/// <summary>
		/// Requires an assigned dragDropItem and a dragObject that carries an SGNUIDragDropItem.
		/// With dragOffset 0.1, the copy moves up 0.1 world units.
		/// </summary>
		public void BeginDrag(GameObject dragObject)
		{
			// Disables the original icon until we release
			dragDropItem.gameObject.SetActive(false);

			CurrentDragItem = dragObject.GetComponent<SGNUIDragDropItem>();

			Vector3 position = CurrentDragItem.transform.position;
			position.y += dragOffset;
			CurrentDragItem.transform.position = position;
		}

		/// <summary>
		/// Without a prior BeginDrag, only the original icon is shown again.
		/// </summary>
		public void EndDrag()
		{
			if (CurrentDragItem != null)
			{
				CurrentDragItem.StopDragging(CurrentDragItem.gameObject);
				CurrentDragItem = null;
			}

			dragDropItem.gameObject.SetActive(true);
		}

		public void DeregisterDragDrop(Action<GameObject> onDragDropStarted)
		{
			if (dragDropItem != null)
			{
				dragDropItem.DragDropStartedEvent -= onDragDropStarted;
			}
		}

		public TooltipManager.TooltipShowSide TooltipShowSide
		{
			get { return tooltipShowSide; }
		}

		/// <summary>
		/// The same delegate must be passed to DeregisterTooltip to unsubscribe it.
		/// </summary>
		public void RegisterTooltip(Action<GameObject> onShowTooltip)
		{
			if (tooltipReceiver != null)
			{
				tooltipReceiver.ShowTooltipEvent += onShowTooltip;
			}
		}

		public void DeregisterTooltip(Action<GameObject> onShowTooltip)
		{
			if (tooltipReceiver != null)
			{
				tooltipReceiver.ShowTooltipEvent -= onShowTooltip;
			}
		}

		public void SetSelection(ChunkObjectSelection objectSelection)
		{
			if (CurrentDragItem == null)
			{
				return;
			}

			// GetComponentInChildren also checks the dragged object itself and takes the first
			// UITexture found; if there is none, no tint is applied.
			UITexture texture = CurrentDragItem.GetComponentInChildren<UITexture>();

			if (texture == null)
			{
				return;
			}

			// A selection value outside these three cases leaves the tint as it was.
			switch (objectSelection)
			{
				case ChunkObjectSelection.None:
					texture.color = defaultColor;
					break;
				case ChunkObjectSelection.Valid:
					texture.color = validSelectionColor;
					break;
				case ChunkObjectSelection.Invalid:
					texture.color = invalidSelectionColor;
					break;
			}
		}

		public void UpdateBuyMoreInteractor(string itemId)
		{
			if (buyMoreInteractor != null)
			{
				// Set the string arg so the behaviour can pass it on if tapped
				buyMoreInteractor.StringArg = itemId;
			}
		}
	}
}
