/*
 * Shows one good in a production building's menu and keeps its state. Init fills the icon, name
 * and build time from the good's def, then applies the given state through SetState.
 * ProductionBuildingMenu calls SetState again on every refresh, reads Locked to ignore clicks on
 * locked goods, and hooks DragDropItem and ClickedEvent to queue the good. Dispose drops those
 * hooks and the icon before the menu destroys the object.
 */
using Kitty.DataModel;
using Kitty.NGUI;
using Kitty.UI;
using Kitty.UI.State;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// A good a production building can make, in its production menu: the good's icon, name and build time, in the
	/// "Available", "MissingIngredients" or "Locked" state. The player drags it (or clicks it) to queue the good.
	/// </summary>
	public class ProductionBuildingMenuGoodItem : MonoBehaviour
	{
		public const string STATE_AVAILABLE = "Available";
		public const string STATE_MISSING_INGREDIENTS = "MissingIngredients";
		public const string STATE_LOCKED = "Locked";

		[SerializeField] private UIAsyncTexture iconTexture;
		[SerializeField] private TMPro.TextMeshPro nameLabel;
		[SerializeField] private TMPro.TextMeshPro timeLabel;
		[SerializeField] private UIStateController stateController;
		[SerializeField] private SGNUIDragDropItem dragDropItem;

		/// <summary>Raised when the item is clicked (pressed and released without a drag).</summary>
		public System.Action<ProductionBuildingMenuGoodItem> ClickedEvent;

		private GoodsDef goodsDef;
		private string state;

		public string GoodId
		{
			get { return goodsDef != null ? goodsDef.Id : null; }
		}

		public GoodsDef GoodsDef
		{
			get { return goodsDef; }
		}

		public string State
		{
			get { return state; }
		}

		public bool Locked
		{
			get { return state == STATE_LOCKED; }
		}

		public SGNUIDragDropItem DragDropItem
		{
			get
			{
				if (dragDropItem == null)
				{
					// When no drag item is assigned in the inspector, it is looked up once on the
					// same object and then cached in the field.
					dragDropItem = gameObject.GetComponent<SGNUIDragDropItem>();
				}
				return dragDropItem;
			}
		}

		public void Init(GoodsDef goodsDef, int buildTimeSeconds, string state)
		{
			this.goodsDef = goodsDef;
			// The object's name is set to the good's id because the menu's drag release reads the
			// dragged object's name as the id of the good to queue.
			name = goodsDef.Id;
			if (iconTexture != null)
			{
				iconTexture.SetTextureAssetId(Kitty.Managers.ItemManager.GetIconAssetKey(goodsDef.Id));
			}
			if (nameLabel != null)
			{
				nameLabel.text = LocalizationUtils.Get(goodsDef.DisplayNameId);
			}
			if (timeLabel != null)
			{
				timeLabel.text = LocalizationUtils.Get("(countdown_timer_dynamic_2fig)", System.TimeSpan.FromSeconds(buildTimeSeconds));
			}
			SetState(state);
		}

		public void SetState(string state)
		{
			this.state = state;
			// The state field is updated even when the controller lacks that state, so Locked and
			// State stay correct while the visuals keep their previous look.
			if (stateController != null && stateController.HasState(state))
			{
				stateController.ChangeState(state);
			}
			if (DragDropItem != null)
			{
				// Only Locked turns dragging off, so a good with missing ingredients can still be
				// dropped and the menu then offers to buy them.
				DragDropItem.interactable = state != STATE_LOCKED;
				DragDropItem.scaleUpOnTouch = state != STATE_LOCKED;
			}
		}

		public void Dispose()
		{
			if (iconTexture != null)
			{
				iconTexture.SetTextureAssetId(null);
			}
			if (DragDropItem != null)
			{
				// Clearing the started event drops the menu's drag handler, so a destroyed item
				// cannot call back into the menu.
				DragDropItem.DragDropStartedEvent = null;
			}
			ClickedEvent = null;
			goodsDef = null;
		}

		private void OnClick()
		{
			if (ClickedEvent != null)
			{
				ClickedEvent(this);
			}
		}
	}
}
