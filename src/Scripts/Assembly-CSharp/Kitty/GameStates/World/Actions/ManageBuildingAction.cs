/*
 * Manages one selected building. On enter it reads the building from the state data, optionally
 * focuses the camera on it, plays its interaction with the tapping raycast and marks it selected;
 * on exit it marks it deselected. While active, a click, hold or handled back press completes the
 * action, and a drag hands over to camera dragging.
 */
using Kitty.GameStates.World.Buildings;
using Core;
using UnityEngine;

namespace Kitty.GameStates.World.Actions
{
	public class ManageBuildingAction : BaseAction
	{
		public const string ON_MANAGE_BUILDING_BEGIN = "OnManageBuidlingBegin";
		protected BaseBuilding building;
		protected Transform placeableTransform;
		protected bool focusCameraOnBuilding = true;
		protected virtual bool ShouldJiggle
		{
			get
			{
				return true;
			}
		}

		public RaycastHit SelectionRaycast { get; set; }
		/// <summary>
		/// Placeable and building selection are left to other handlers, while world drags and quest
		/// production swaps are taken here.
		/// </summary>
		public ManageBuildingAction()
		{
			this.handlesPlaceableSelection = false;
			this.handlesBuildingSelection = false;
			this.handlesWorldDrag = true;
			this.handlesQuestProductionSwap = true;
		}

		public override void OnEnter()
		{
			base.OnEnter();
			// State data must hold a BaseBuilding under "building". Camera focus is on unless
			// "focusCameraOnBuilding" overrides it, and "raycast" is optional, with
			// default(RaycastHit) passed as its fallback.
			this.building = this.stateData.Get<BaseBuilding>("building");
			this.placeableTransform = this.building.transform;
			if (this.stateData.ContainsKey("focusCameraOnBuilding"))
			{
				this.focusCameraOnBuilding = this.stateData.Get<bool>("focusCameraOnBuilding");
			}
			this.TryFocusOnBuilding();
			this.TryJiggleBuilding(GSUtils.Opt<RaycastHit>(this.stateData, "raycast", null, default(RaycastHit)));
			this.building.Selected();
		}

		public override bool HandleBackButton()
		{
			if (this.handlesInput)
			{
				this.Complete();
				return true;
			}
			return false;
		}

		protected virtual void TryFocusOnBuilding()
		{
			if (this.focusCameraOnBuilding)
			{
				WorldCamera.ActiveInstance.FocusOnTarget(this.building.transform.position, -1f, -1f);
			}
		}

		protected virtual void TryJiggleBuilding(RaycastHit raycast)
		{
			if (this.ShouldJiggle)
			{
				this.building.Interact(raycast);
			}
		}

		public override void OnInputEvent(InputEvents inputEvent, InputManager.InputEventInfo inputEventInfo)
		{
			if (!this.handlesInput)
			{
				return;
			}
			InputEvents eventType = inputEventInfo.EventType;
			if (eventType == InputEvents.Clicked || eventType == InputEvents.Hold)
			{
				this.Complete();
			}
			else
			{
				base.OnInputEvent(inputEvent, inputEventInfo);
			}
		}

		public override bool TryHandleDragBegin(InputManager.InputEventInfo inputEventInfo)
		{
			if (this.handlesWorldDrag)
			{
				PropertyContainer propertyContainer = new PropertyContainer();
				propertyContainer.Add("inputAnchor", inputEventInfo.Position);
				propertyContainer.Add("cameraAnchor", Vector3.zero);
				// Replaces this action with camera dragging without clearing the stack, anchoring
				// the drag at the pointer position with a zero camera anchor.
				this.stateMachine.ChangeState(new DragCameraAction(inputEventInfo), propertyContainer, false);
				return true;
			}
			return base.TryHandleDragBegin(inputEventInfo);
		}

		public override void Resume()
		{
			base.Resume();
		}

		public override void OnExit()
		{
			base.OnExit();
			// Pairs with the Selected call made in OnEnter.
			this.building.Deselected();
		}
	}
}
