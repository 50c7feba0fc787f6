/*
 * Lets the player clear muck chunks from a building by dragging a tool across them. EnableMenu
 * collects the building's BuildingMuckChunk children, initialises them, and hides and counts those
 * already cleared. Starting a drag plays the cleaning particles, hides the menu widget and
 * subscribes to the dragged copy's move and release events. Each move raycasts the Placeable layer
 * at the last input position. A chunk that is hit is marked cleared, hidden and counted, and once
 * the count reaches the total the callback passed to EnableMenu runs. Releasing the drag or
 * disabling the menu destroys the dragged copy. Global events report the transition in, tool
 * selection and release.
 */
using System;
using Core;
using UnityEngine;
using Kitty.Utils;
using Kitty.Managers;
using Kitty.NGUI;
using Kitty.GameStates.World.Buildings;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// Swipe menu for cleaning buildings.
	/// </summary>
	public class BuildingSwipeMenu : BaseBuildingMenu
	{
		#region Consts

		public const string ASSET_ID = "BuildingSwipeMenu";

		#endregion

		[SerializeField]
		[Header("UI Variables")]
		[Tooltip("The main container")]
		private GameObject container;

		[Tooltip("Container used for centering items.")]
		[SerializeField] private UIWidget itemContainer;

		[SerializeField][Tooltip("The drag drop item for the swiping item")]
		private SGNUIDragDropItem dragDropItem;

		[Tooltip("The area used for spawning tooltips")]
		[SerializeField] private Kitty.UI.Tooltips.TooltipReceiver tooltipReceiver;

		[Tooltip("The muck cleaning particle system")]
		[SerializeField] private ParticleSystem muckCleaningParticleSystem;

		[SerializeField][Tooltip("Top Level Widget")]
		private UIWidget widget;

		#region Variables

		private SGNUIDragDropItem currentDragItem;

		private BuildingMuckChunk[] buildingMuckObjects;
		private int numMuckChunksCleared;

		private int placeableLayerMask;

		private Action buildingMuckClearedCallback;

		#endregion

		#region Properties

		public SGNUIDragDropItem DragDropItem
		{
			get
			{
				return dragDropItem;
			}
		}

		public GameObject ItemContainer
		{
			get
			{
				return itemContainer.gameObject;
			}
		}

		#endregion

		#region Private functions

		public override void Init()
		{
			base.Init();
			dragDropItem.DragDropStartedEvent += OnDragDropStarted;

			// Turns a layer index into a bit mask. For example, a layer at index 8 gives 1 << 8 =
			// 256, which matches only that layer.
			placeableLayerMask = 1 << LayerMask.NameToLayer("Placeable");

			itemContainer.ResetAndUpdateAnchors(); //center items
			// The menu starts hidden without a transition. DisableMenu also destroys any leftover
			// dragged item.
			DisableMenu(true);
		}

		public override void Dispose()
		{
			base.Dispose();

			if (dragDropItem != null)
			{
				dragDropItem.DragDropStartedEvent -= OnDragDropStarted;
			}
		}

		public void EnableMenu(BaseBuilding building, Transform placeableTransform, Action buildingMuckClearedCallback)
		{
			base.EnableMenu(building, placeableTransform);

			this.buildingMuckClearedCallback = buildingMuckClearedCallback;

			// The count is reset on every enable. The loop below adds back chunks already cleared,
			// so progress carries over.
			numMuckChunksCleared = 0;
			widget.alpha = 1.0f;
			// Passing true also collects inactive chunks.
			buildingMuckObjects = building.GetComponentsInChildren<BuildingMuckChunk>(true);
			for(int i = 0; i < buildingMuckObjects.Length; ++i)
			{
				buildingMuckObjects[i].Init(building);

				if ( buildingMuckObjects[i].Cleared ) {
					// Already-cleared chunks fade out with no sound or particles.
					buildingMuckObjects[i].Hide(false);
					numMuckChunksCleared++;
				}
			}
			dragDropItem.gameObject.SetActive(true);
			container.SetActive (true);
		}

		protected override void OnMenuEnabled()
		{
			base.OnMenuEnabled();
			GlobalEventDispatcher.DispatchEvent("BUILDING_CLEANING_MENU_TRANISITIONED_IN", null);
		}

		public override void DisableMenu(bool immediate = false)
		{
			base.DisableMenu(immediate);
			DestroyCurrentDragDropItem();
		}

		protected override void OnMenuDisabled ()
		{
			base.OnMenuDisabled ();
			container.SetActive(false);
		}

		private void OnDragDropStarted(GameObject target)
		{
			muckCleaningParticleSystem.Play();
			// The dragged object is a separate copy from dragDropItem. Its move and release
			// handlers are attached here, and the copy is destroyed on release.
			currentDragItem = target.GetComponent<SGNUIDragDropItem>();
			// The menu stays invisible while dragging; its alpha goes back to 1 on release.
			widget.alpha = 0;
			currentDragItem.DragDropMovedEvent += OnDragDropMoved;
			currentDragItem.DragDropReleasedEvent += OnDragDropReleased;
			GlobalEventDispatcher.DispatchEvent("BUILDING_CLEANING_TOOL_SELECTED", null);
		}

		private void OnDragDropMoved(Vector2 delta)
		{
			// The particles follow the dragged item, but the raycast below uses the last input
			// position.
			muckCleaningParticleSystem.transform.position = currentDragItem.transform.position;

			RaycastHit hit;
			if (!RaycastUtils.TryRaycastLayer(placeableLayerMask, InputManager.Instance.LastPosition, out hit))
			{
				return;
			}

			BuildingMuckChunk buildingMuckChunk = hit.transform.GetComponent<BuildingMuckChunk>();
			if (buildingMuckChunk == null)
			{
				return;
			}

			// Hide also turns off the chunk's colliders, so later raycasts cannot hit it and count
			// it twice.
			buildingMuckChunk.Cleared = true;
			buildingMuckChunk.Hide(true);
			numMuckChunksCleared++;

			// Example with five chunks, two of them cleared at enable: the count starts at 2, and
			// the callback runs on the third successful hit, when the count reaches 5. A null
			// callback is skipped.
			if ( numMuckChunksCleared >= buildingMuckObjects.Length && buildingMuckClearedCallback != null )
			{
				buildingMuckClearedCallback();
			}
		}

		private void OnDragDropReleased(GameObject surface)
		{
			DestroyCurrentDragDropItem();
			widget.alpha = 1;
			GlobalEventDispatcher.DispatchEvent("BUILDING_CLEANING_TOOL_RELEASED", null);
		}

		private void DestroyCurrentDragDropItem()
		{
			if (currentDragItem != null)
			{
				// Setting the field to null after destroying means a second call, from release and
				// then from DisableMenu, does nothing.
				NGUITools.Destroy(currentDragItem.gameObject);
				currentDragItem = null;
			}
		}

		#endregion
	}
}
