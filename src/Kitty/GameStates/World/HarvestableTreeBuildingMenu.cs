/*
 * Lets the player harvest a fruit tree from its building menu. EnableMenu binds the menu to one
 * tree and OnMenuDisabled unbinds it. While bound, dragging the harvest tool spawns a clone, and
 * the clone's move and release events test each active fruit under the touch and ask the tree to
 * collect it. CollectAll does the same for every ripe fruit without a drag, stopping at the first
 * fruit the tree refuses. At most one drag clone is kept, and its handlers are removed before it
 * is destroyed.
 */
using System.Collections.Generic;
using Core;
using Kitty.GameStates.World.Buildings;
using Kitty.NGUI;
using UnityEngine;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// The harvesting menu of a fruit tree: a basket the player drags over the tree's ripe fruit, collecting each fruit it
	/// passes over (the tree checks storage room). Clicking the basket collects every ripe fruit at once.
	/// </summary>
	public class HarvestableTreeBuildingMenu : BaseBuildingMenu
	{
		[SerializeField, Header("UI Variables for Harvesting")]
		private SGNUIDragDropItem harvestTool;

		private HarvestableTreeBuilding treeBuilding;
		private SGNUIDragDropItem currentDragItem;

		public SGNUIDragDropItem HarvestTool
		{
			get { return harvestTool; }
		}

		public override void Init()
		{
			base.Init();
			if (harvestTool != null)
			{
				// Dragging the tool makes a copy, so the basket button itself stays in place; the
				// copy is handed to OnHarvestToolDragStarted and held in currentDragItem.
				harvestTool.cloneOnDrag = true;
				harvestTool.DragDropStartedEvent += OnHarvestToolDragStarted;
			}
			gameObject.SetActive(false);
		}

		public override void Dispose()
		{
			DestroyDragItem();
			if (harvestTool != null)
			{
				harvestTool.DragDropStartedEvent -= OnHarvestToolDragStarted;
			}
			treeBuilding = null;
			base.Dispose();
		}

		public void EnableMenu(HarvestableTreeBuilding building, Transform placeableTransform)
		{
			base.EnableMenu(building, placeableTransform);
			treeBuilding = building;
		}

		/// <summary>Collects every ripe fruit of the tree (as far as storage allows).</summary>
		public void CollectAll()
		{
			if (treeBuilding == null)
			{
				return;
			}
			HarvestableTreeBuilding building = treeBuilding;
			// Walks a copy of the collectibles, so the loop is unaffected if collecting changes
			// the tree's list; fruit that is not yet collectible is skipped.
			foreach (HarvestableTreeCollectible collectible in new List<HarvestableTreeCollectible>(building.Collectibles))
			{
				if (collectible.CollectibleModel.CollectibleState == Kitty.DataModel.Buildings.HarvestableTreeCollectibleModel.CollectibleStates.COLLECTIBLE
					&& !building.TryCollectGood(collectible))
				{
					// No room left in storage.
					break;
				}
			}
		}

		public void OnHarvestToolClicked()
		{
			CollectAll();
		}

		protected override void OnMenuDisabled()
		{
			base.OnMenuDisabled();
			DestroyDragItem();
			treeBuilding = null;
			gameObject.SetActive(false);
		}

		private void OnHarvestToolDragStarted(GameObject dragged)
		{
			// Any clone left from an earlier drag is dropped first, so the move and release
			// handlers stay attached to one clone only.
			DestroyDragItem();
			currentDragItem = dragged.GetComponent<SGNUIDragDropItem>();
			currentDragItem.DragDropMovedEvent += OnHarvestToolMoved;
			currentDragItem.DragDropReleasedEvent += OnHarvestToolReleased;
			GlobalEventDispatcher.DispatchEvent("HARVEST_TOOL_SELECTED", treeBuilding);
		}

		private void OnHarvestToolMoved(Vector2 delta)
		{
			if (treeBuilding == null)
			{
				return;
			}
			foreach (HarvestableTreeCollectible collectible in treeBuilding.Collectibles)
			{
				// Every active fruit under the touch is tried on every move event, whatever the
				// delta, and the result of each try is not checked here.
				if (collectible.gameObject.activeInHierarchy && ProductionBuildingMenu.IsTouchOver(collectible.transform))
				{
					treeBuilding.TryCollectGood(collectible);
				}
			}
		}

		private void OnHarvestToolReleased(GameObject surface)
		{
			// Tests the fruit under the touch once more at the release point, before the clone and
			// its handlers go away.
			OnHarvestToolMoved(Vector2.zero);
			DestroyDragItem();
			GlobalEventDispatcher.DispatchEvent("HARVEST_TOOL_RELEASED", treeBuilding);
		}

		private void DestroyDragItem()
		{
			if (currentDragItem != null)
			{
				currentDragItem.DragDropMovedEvent -= OnHarvestToolMoved;
				currentDragItem.DragDropReleasedEvent -= OnHarvestToolReleased;
				UnityEngine.Object.Destroy(currentDragItem.gameObject);
				currentDragItem = null;
			}
		}
	}
}
