using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core;
using gs.data;
using Kitty.DataModel;
using Kitty.DataModel.Buildings;
using Kitty.GameStates.World.Buildings;
using Kitty.GameStates.World.WorldInteractable;
using Kitty.Managers;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// The view of a placeable: an object standing on a rectangle of cells of a grid (a building, a decoration,
	/// a road tile). It holds its model, the building that lives on it, its own footprint grid and its markers.
	///
	/// Placement: AnchorCellIndex is the top left cell it covers on ParentGrid; CellWidth and CellHeight are its
	/// footprint as it is turned (Orientation). While Editing, the anchor, grid and orientation can change freely
	/// (MoveTo, Rotate, or set directly); ConfirmEdit checks the new spot with the grid's rules and commits it
	/// (cells, grid model, placeable model), CancelEdit puts it back where it was committed (or destroys a
	/// placeable that was never placed). The Prev* values are the last committed placement.
	/// </summary>
	public class Placeable : MonoBehaviour, IPlaceable, IMarkerLookup
	{
		public const string PLACEABLE_LAYER = "Placeable";
		public const string MOVING_PLACEABLE_LAYER = "MovingPlaceable";
		public const string VALIDITY_FLAGS_KEY = "validityFlags";
		public const string PLACEABLE_POSITION_CHANGED_EVENT = "PLACEABLE_POSITION_CHANGED";
		public const string MESHES_PATH = "Meshes";
		public const string MARKERS_PATH = "Markers";
		public const string ORIGIN_MARKER_ID = "origin";
		public const string CHARACTER_LOADED_PARAMETER = "CharacterLoaded";
		public const string ANIMATOR_STATE_PARAMETER_PREFIX = "State_";
		public const string ANIMATOR_ACTION_PARAMETER_PREFIX = "Action_";
		public const string SELECTED_TRIGGER = "Selected";
		public const string REVEAL_TRIGGER = "Reveal";

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<Placeable>();

		private PlaceableModel placeableModel;
		private BaseBuilding building;
		private Grid grid;
		private Grid parentGrid;
		private Transform cachedTransform;
		private Transform meshesTransform;

		private int anchorCellIndex = -1;
		private PlaceableUtils.Orientation orientation;

		// The last committed placement.
		private Grid prevParentGrid;
		private int prevAnchorCellIndex = -1;
		private PlaceableUtils.Orientation prevOrientation;
		private Rect prevCellBounds;
		private Bounds prevMeshBounds;

		private bool editing;
		private bool isValid;
		private bool newlyCreated = true;
		private bool markersEnabled = true;
		private bool disposed;

		#region Init and dispose

		/// <summary>
		/// Sets the placeable up from its model. With a parent grid, the placeable stands where its model says on that
		/// grid and gets its building at once (a placeable loaded with the world, or one made for a grid); without
		/// one it waits to be placed, and gets its building when the placement is confirmed (or from CreateBuilding).
		/// </summary>
		public void Init(PlaceableModel model, Grid parentGrid = null)
		{
			placeableModel = model;
			cachedTransform = transform;
			meshesTransform = cachedTransform.Find(MESHES_PATH);
			disposed = false;

			anchorCellIndex = model.AnchorCellIndex;
			orientation = model.Orientation;
			newlyCreated = parentGrid == null || anchorCellIndex < 0;

			InitGrid();

			this.parentGrid = parentGrid;
			if (parentGrid != null && anchorCellIndex >= 0)
			{
				parentGrid.SnapPlaceableToAnchorCellPosition(this);
			}

			UpdateOrientation();
			SetColliderLayer(PLACEABLE_LAYER);

			if (parentGrid != null && anchorCellIndex >= 0)
			{
				Commit();
			}

			PlaceableManager.AddPlaceable(this);

			if (parentGrid != null)
			{
				CreateBuilding(newlyCreated);
			}
		}

		/// <summary>
		/// Frees the building and the footprint grid. The caller destroys the game object.
		/// </summary>
		public void Dispose()
		{
			if (disposed)
			{
				return;
			}

			disposed = true;
			StopAllCoroutines();

			if (building != null)
			{
				building.Dispose();
			}

			if (grid != null)
			{
				grid.Dispose();
			}

			parentGrid = null;
			prevParentGrid = null;
		}

		/// <summary>
		/// Adds the building this placeable's model names (its building def decides the building type, and so the
		/// building component and model). Does nothing when the placeable already has its building.
		/// </summary>
		public BaseBuilding CreateBuilding(bool isNewBuilding)
		{
			if (building != null)
			{
				return building;
			}

			string buildingDefId = ResolveBuildingDefId();
			BuildingDef buildingDef = string.IsNullOrEmpty(buildingDefId) ? null : BuildingManager.GetBuildingDef(buildingDefId);
			PlaceableDef placeableDef = PlaceableManager.GetPlaceableDef(placeableModel.PlaceableId);

			string typeId = buildingDef != null ? buildingDef.BuildingType : (placeableDef != null ? placeableDef.BuildingType : null);
			Type viewType = null;
			if (string.IsNullOrEmpty(typeId) || !BuildingManager.PlaceableBuildingsMap.TryGetValue(typeId, out viewType) || viewType == null)
			{
				logger.Error("Placeable '{0}' has no known building type ('{1}'); it stays without a building.", Id, typeId);
				return null;
			}

			placeableModel.BuildingId = buildingDefId;
			IDictionary<string, object> state = placeableModel.State;
			if (!Data.Has(state, BaseBuildingModel.BUILDING_DEF_ID_KEY))
			{
				Data.Set(state, BaseBuildingModel.BUILDING_DEF_ID_KEY, buildingDefId);
			}

			BaseBuildingModel buildingModel = BuildingManager.CreateBuildingModelFromTypeId(typeId, Id, state);
			if (buildingModel == null)
			{
				logger.Error("No building model for building type '{0}' of placeable '{1}'.", typeId, Id);
				return null;
			}

			BaseBuilding view = GetComponent(viewType) as BaseBuilding;
			if (view == null)
			{
				view = gameObject.AddComponent(viewType) as BaseBuilding;
			}

			building = view;
			building.Init(buildingModel, typeId, isNewBuilding);
			return building;
		}

		/// <summary>
		/// Makes a placeable of another def (a repaired building's new look) on this one's spot, with the given building.
		/// This placeable leaves its grid; the caller destroys it.
		/// </summary>
		public Placeable CreateReplacementPlaceable(PlaceableDef def, string buildingId)
		{
			Placeable replacement;
			PlaceableModel model;
			PlaceableManager.CreatePlaceable(def, out replacement, out model);
			if (replacement == null)
			{
				return null;
			}

			model.BuildingId = buildingId;
			replacement.Init(model, null);

			bool committed = prevParentGrid != null;
			Grid targetGrid = committed ? prevParentGrid : parentGrid;
			int targetAnchor = committed ? prevAnchorCellIndex : anchorCellIndex;
			PlaceableUtils.Orientation targetOrientation = committed ? prevOrientation : orientation;

			if (committed)
			{
				prevParentGrid.RemovePlaceable(this);
			}
			parentGrid = null;
			prevParentGrid = null;

			replacement.Editing = true;
			replacement.ParentGrid = targetGrid;
			replacement.Orientation = targetOrientation;
			replacement.UpdateOrientation();
			replacement.AnchorCellIndex = targetAnchor;
			if (targetGrid != null)
			{
				replacement.CachedTransform.position = targetGrid.GetSnappedPlaceablePosition(replacement);
			}

			if (!replacement.ConfirmEdit(new PropertyContainer(VALIDITY_FLAGS_KEY, PlaceableValidityFlags.IgnoreRegion)))
			{
				logger.Error("The replacement placeable for '{0}' could not be placed.", Id);
			}

			return replacement;
		}

		private string ResolveBuildingDefId()
		{
			if (!string.IsNullOrEmpty(placeableModel.BuildingId))
			{
				return placeableModel.BuildingId;
			}

			PlaceableDef placeableDef = PlaceableManager.GetPlaceableDef(placeableModel.PlaceableId);
			if (placeableDef != null && placeableDef.BuildingIds != null && placeableDef.BuildingIds.Count > 0)
			{
				return placeableDef.BuildingIds.Contains(placeableModel.Id) ? placeableModel.Id : placeableDef.BuildingIds[0];
			}

			return placeableModel.Id;
		}

		private void InitGrid()
		{
			grid = GetComponentsInChildren<Grid>(true).FirstOrDefault(g => g.transform.parent == cachedTransform || g.transform == cachedTransform);
			if (grid == null)
			{
				GameObject gridObject = new GameObject("Grid");
				gridObject.transform.SetParent(cachedTransform, false);
				grid = gridObject.AddComponent<Grid>();
			}

			EnsureChild(grid.transform, "Placeables");
			EnsureChild(grid.transform, MARKERS_PATH);

			grid.Init(placeableModel.HasGridModel ? placeableModel.GridModel : null, false, this);
		}

		private static void EnsureChild(Transform parent, string name)
		{
			if (parent.Find(name) == null)
			{
				GameObject child = new GameObject(name);
				child.transform.SetParent(parent, false);
			}
		}

		#endregion

		#region Editing

		/// <summary>
		/// Starts moving the placeable: it goes to the moving placeable layer until the edit ends.
		/// </summary>
		public void BeginEditing()
		{
			Editing = true;
			isValid = parentGrid != null && anchorCellIndex >= 0 && parentGrid.CanPlaceableBePlaced(this);
		}

		/// <summary>
		/// Puts the placeable on the cell under the given world position (its center) of the grid found there,
		/// keeping its whole footprint on that grid, and works out whether it could be placed there.
		/// </summary>
		public void MoveTo(Vector3 position, bool dragEnd = false, bool ignoreValidation = false)
		{
			Vector3 topLeftCellCenter = position + new Vector3(-CellWidth / 2f + 0.5f, 0f, CellHeight / 2f - 0.5f);

			Grid targetGrid = null;
			if (WorldManager.CurrentWorld != null)
			{
				targetGrid = WorldManager.CurrentWorld.GetGridContainingPosition(topLeftCellCenter)
					?? WorldManager.CurrentWorld.GetGridContainingPosition(position);
			}

			if (targetGrid == null)
			{
				targetGrid = parentGrid;
			}

			if (targetGrid == null)
			{
				CachedTransform.position = position;
				isValid = false;
				return;
			}

			Vector2 coords = targetGrid.GetCellCoordsAtWorldPosition(topLeftCellCenter);
			int x = Mathf.Clamp((int)coords.x, 0, Mathf.Max(0, targetGrid.Width - CellWidth));
			int y = Mathf.Clamp((int)coords.y, 0, Mathf.Max(0, targetGrid.Height - CellHeight));

			parentGrid = targetGrid;
			anchorCellIndex = x + y * targetGrid.Width;
			targetGrid.SnapPlaceableToAnchorCellPosition(this);

			isValid = targetGrid.CanPlaceableBePlaced(this);

			if (dragEnd && !ignoreValidation && !isValid)
			{
				GlobalEventDispatcher.DispatchEvent("PLACEABLE_POSITION_INVALID", Id);
			}
		}

		/// <summary>
		/// Turns the placeable a quarter turn clockwise, on the same anchor cell.
		/// </summary>
		public void Rotate()
		{
			orientation = PlaceableUtils.NextClockwise(orientation);
			UpdateOrientation();

			if (parentGrid != null && anchorCellIndex >= 0)
			{
				MoveTo(parentGrid.GetSnappedPlaceablePosition(this));
			}
		}

		/// <summary>
		/// Turns the meshes and the footprint grid to the placeable's orientation.
		/// </summary>
		public void UpdateOrientation()
		{
			if (meshesTransform != null)
			{
				int yMeshRotation = placeableModel != null ? placeableModel.YMeshRotation : 0;
				meshesTransform.localRotation = Quaternion.Euler(0f, 90f * (int)orientation + yMeshRotation, 0f);
			}

			if (grid != null && grid.GridModel != null)
			{
				grid.Rotate(orientation != PlaceableUtils.Orientation.WEST);
			}
		}

		/// <summary>
		/// Commits the edited placement: checks it with the parent grid's rules (stateData may hold
		/// "validityFlags" to leave some out), moves the placeable's cells and model from its old spot to the new one,
		/// registers it, and gives a new placeable its building. Returns false, changing nothing, when the spot is not valid.
		/// </summary>
		public bool ConfirmEdit(PropertyContainer stateData = null)
		{
			if (!editing)
			{
				return parentGrid != null;
			}

			if (parentGrid == null || anchorCellIndex < 0)
			{
				return false;
			}

			PlaceableValidityFlags flags = PlaceableValidityFlags.Default;
			PropertyContainer.Property flagsProperty;
			if (stateData != null && stateData.TryGetProperty(VALIDITY_FLAGS_KEY, out flagsProperty) && flagsProperty.Value is PlaceableValidityFlags)
			{
				flags = (PlaceableValidityFlags)flagsProperty.Value;
			}

			parentGrid.SnapPlaceableToAnchorCellPosition(this);
			if (!parentGrid.CanPlaceableBePlaced(this, flags))
			{
				isValid = false;
				return false;
			}

			Grid previousGrid = prevParentGrid;
			bool changedGrids = previousGrid != null && previousGrid != parentGrid;

			if (previousGrid != null)
			{
				previousGrid.RemovePlaceable(this);
			}

			placeableModel.AnchorCellIndex = anchorCellIndex;
			placeableModel.Orientation = orientation;
			placeableModel.ParentGridModel = parentGrid.GridModel;

			parentGrid.AddPlaceable(this);
			PlaceableManager.AddPlaceable(this);

			if (changedGrids)
			{
				previousGrid.UpdateGridGraph(this, true);
			}
			parentGrid.UpdateGridGraph(this, changedGrids || previousGrid == null);

			Commit();
			editing = false;
			isValid = true;
			SetColliderLayer(PLACEABLE_LAYER);

			if (building == null)
			{
				CreateBuilding(true);
			}

			GlobalEventDispatcher.DispatchEvent(PLACEABLE_POSITION_CHANGED_EVENT, this);
			return true;
		}

		/// <summary>
		/// Ends an edit without committing it: the placeable goes back to its committed spot and turn.
		/// A placeable that was never placed is destroyed.
		/// </summary>
		public void CancelEdit()
		{
			editing = false;

			if (newlyCreated)
			{
				parentGrid = null;
				PlaceableManager.DestroyPlaceable(Id);
				if (!disposed)
				{
					Dispose();
					Destroy(gameObject);
				}
				return;
			}

			parentGrid = prevParentGrid;
			anchorCellIndex = prevAnchorCellIndex;
			orientation = prevOrientation;
			UpdateOrientation();

			if (parentGrid != null && anchorCellIndex >= 0)
			{
				parentGrid.SnapPlaceableToAnchorCellPosition(this);
			}

			isValid = true;
			SetColliderLayer(PLACEABLE_LAYER);
		}

		/// <summary>
		/// Drops the edit flags without moving the placeable (before it is destroyed, for instance).
		/// </summary>
		public void ResetEditState()
		{
			editing = false;
			isValid = true;
			SetColliderLayer(PLACEABLE_LAYER);
		}

		/// <summary>
		/// Whether the placeable has never been placed on a grid.
		/// </summary>
		public bool IsNewlyCreated()
		{
			return newlyCreated;
		}

		private void Commit()
		{
			prevParentGrid = parentGrid;
			prevAnchorCellIndex = anchorCellIndex;
			prevOrientation = orientation;
			prevCellBounds = CellBounds;
			prevMeshBounds = MeshBounds;
			newlyCreated = false;
		}

		private void SetColliderLayer(string layerName)
		{
			int layer = LayerMask.NameToLayer(layerName);
			if (layer < 0)
			{
				return;
			}

			foreach (Collider collider in GetComponentsInChildren<Collider>(true))
			{
				if (collider.GetComponentInParent<BaseCharacter>() == null && collider.GetComponentInParent<Grid>() != grid)
				{
					collider.gameObject.layer = layer;
				}
			}
		}

		#endregion

		#region Grid state and regions

		/// <summary>
		/// Whether the parent grid's model holds this placeable (placeables seen in locked regions come from the
		/// config and are only registered once their region unlocks).
		/// </summary>
		public bool ParentGridContainsState()
		{
			return parentGrid != null && parentGrid.GridModel != null &&
				parentGrid.GridModel.GetPlaceableModels(false).Any(model => model.Id == Id);
		}

		/// <summary>
		/// Registers this placeable's model with the parent grid's model.
		/// </summary>
		public void RegisterWithParentGrid()
		{
			if (parentGrid != null && parentGrid.GridModel != null)
			{
				parentGrid.GridModel.RegisterPlaceable(placeableModel);
			}
		}

		/// <summary>
		/// Whether any cell under the placeable is in a region that is still locked (lockedRegion is that region).
		/// </summary>
		public bool IsInLockedRegion(out RegionDef lockedRegion)
		{
			lockedRegion = null;
			foreach (Cell cell in CellsUnder())
			{
				string regionId = RegionManager.GetRegionFromCell(cell);
				if (!string.IsNullOrEmpty(regionId) && !RegionManager.IsRegionUnlocked(regionId))
				{
					lockedRegion = RegionManager.GetRegionDef(regionId);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Whether the placeable can still be tapped while in a locked region: it reaches into an unlocked one.
		/// </summary>
		public bool IsInteractableInLockedRegion()
		{
			return CellsUnder().Any(cell => RegionManager.IsCellInUnlockedRegion(cell));
		}

		private IEnumerable<Cell> CellsUnder()
		{
			if (parentGrid == null || anchorCellIndex < 0)
			{
				return Enumerable.Empty<Cell>();
			}

			return parentGrid.GetCellsUnderGridSpaceBounds(CellBounds);
		}

		#endregion

		#region Markers

		/// <summary>
		/// A marker of this placeable: one in its footprint grid's or its own Markers container, or "origin" (the placeable itself).
		/// </summary>
		public IMarker GetMarker(string id)
		{
			IMarker marker = grid != null && grid.Markers != null ? grid.GetMarker(id) : null;
			if (marker != null)
			{
				return marker;
			}

			Transform markers = CachedTransform.Find(MARKERS_PATH);
			Transform markerTransform = markers != null ? markers.Find(id) : null;
			if (markerTransform != null)
			{
				return new RuntimeMarker { Id = id, Transform = markerTransform };
			}

			if (id == ORIGIN_MARKER_ID)
			{
				return new RuntimeMarker { Id = id, Transform = CachedTransform };
			}

			return null;
		}

		/// <summary>
		/// Shows or hides the placeable's markers (and what stands on them), telling them with OnMarkerEnabled.
		/// </summary>
		public bool MarkersEnabled
		{
			get { return markersEnabled; }
			set
			{
				markersEnabled = value;

				List<Transform> markerTransforms = new List<Transform>();
				if (grid != null && grid.Markers != null)
				{
					markerTransforms.AddRange(grid.Markers.Values.Where(m => m.Transform != null).Select(m => m.Transform));
				}

				Transform markers = CachedTransform.Find(MARKERS_PATH);
				if (markers != null)
				{
					for (int i = 0; i < markers.childCount; i++)
					{
						markerTransforms.Add(markers.GetChild(i));
					}
				}

				foreach (Transform markerTransform in markerTransforms.Distinct())
				{
					markerTransform.gameObject.SetActive(value);
					markerTransform.BroadcastMessage("OnMarkerEnabled", null, SendMessageOptions.DontRequireReceiver);
				}
			}
		}

		#endregion

		#region Animation

		/// <summary>
		/// Sets the animators' action parameter ("Action_PickUp", "Action_Up", "Action_Collectible", ...: a trigger or
		/// a bool), clearing the other action parameters; null clears them all.
		/// </summary>
		public void SetAnimatorPlaceableAction(string action)
		{
			SetAnimatorParameters(ANIMATOR_ACTION_PARAMETER_PREFIX, action);
		}

		/// <summary>
		/// Sets the animators' state parameter named after the building state ("State_Idling", "State_Working", ...),
		/// clearing the other state parameters.
		/// </summary>
		public void SetAnimatorPlaceableState(string state)
		{
			SetAnimatorParameters(ANIMATOR_STATE_PARAMETER_PREFIX, state);
		}

		private void SetAnimatorParameters(string prefix, string name)
		{
			string matchingParameterName = name == null ? null : prefix + name;
			foreach (Animator animator in AllAnimators)
			{
				if (animator.GetComponentInParent<BaseCharacter>() != null)
				{
					continue;
				}

				animator.SetTriggerParameters(p => p.name.StartsWith(prefix), p => p.name == matchingParameterName);
				animator.SetBoolParameters(p => p.name.StartsWith(prefix), p => p.name == matchingParameterName);
			}
		}

		/// <summary>
		/// Sets a view state bool parameter ("ViewState_Clearable", ...) on the animators that have it.
		/// </summary>
		public void SetAnimatorViewState(string parameterName, bool value)
		{
			foreach (Animator animator in AllAnimators)
			{
				animator.TrySetBool(parameterName, value);
			}
		}

		/// <summary>
		/// Tells the animators that the building's characters have loaded (their animations can be synced).
		/// </summary>
		public void TriggerCharacterLoadedParameter(bool value)
		{
			SetAnimatorViewState(CHARACTER_LOADED_PARAMETER, value);
		}

		/// <summary>
		/// Plays the animation state on the animators that have it; the callback gets the animation's name when
		/// the placeable's animator has left it (or at once when no animator has it).
		/// </summary>
		public void PlayAnimation(string animationName, bool playImmediate = true, bool forceStopLoopingAnimation = false, Action<string> animationEndCallback = null)
		{
			int hash = Animator.StringToHash(animationName);
			Animator played = null;

			foreach (Animator animator in AllAnimators)
			{
				if (!animator.HasState(0, hash))
				{
					continue;
				}

				AnimatorStateInfo current = animator.GetCurrentAnimatorStateInfo(0);
				bool restart = playImmediate || forceStopLoopingAnimation || current.shortNameHash != hash;
				if (restart)
				{
					animator.Play(hash, 0, playImmediate ? 0f : float.NegativeInfinity);
				}

				if (played == null || animator == Animator)
				{
					played = animator;
				}
			}

			if (animationEndCallback == null)
			{
				return;
			}

			if (played == null || !gameObject.activeInHierarchy)
			{
				animationEndCallback(animationName);
				return;
			}

			StartCoroutine(WaitForAnimationEnd(played, hash, animationName, animationEndCallback));
		}

		private IEnumerator WaitForAnimationEnd(Animator animator, int hash, string animationName, Action<string> callback)
		{
			yield return null;

			while (animator != null)
			{
				AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
				if (info.shortNameHash != hash || (!info.loop && info.normalizedTime >= 1f))
				{
					break;
				}

				yield return null;
			}

			callback(animationName);
		}

		/// <summary>
		/// Shows the placeable's selection reaction.
		/// </summary>
		public void Selected()
		{
			if (Animator != null)
			{
				Animator.TrySetTrigger(SELECTED_TRIGGER);
			}
		}

		/// <summary>
		/// Shows the building coming out of its construction wrapping.
		/// </summary>
		public void Reveal()
		{
			foreach (Animator animator in AllAnimators)
			{
				if (!animator.TrySetTrigger(REVEAL_TRIGGER) && animator.HasState(0, Animator.StringToHash(BaseBuilding.ANIM_DEPLOY)))
				{
					animator.Play(BaseBuilding.ANIM_DEPLOY, 0, 0f);
				}
			}
		}

		/// <summary>
		/// A tap on the placeable: its world interactable components react (a jiggle, for instance).
		/// </summary>
		public void Interact(RaycastHit? hit)
		{
			foreach (WorldInteractableMonoBehaviour interactable in GetComponentsInChildren<WorldInteractableMonoBehaviour>())
			{
				if (interactable.enabled)
				{
					interactable.Interact(hit);
				}
			}
		}

		/// <summary>
		/// The placeable's own animator (the first one that is not a character's).
		/// </summary>
		public Animator Animator
		{
			get { return GetComponentsInChildren<Animator>(true).FirstOrDefault(a => a.GetComponentInParent<BaseCharacter>() == null); }
		}

		/// <summary>
		/// Every animator of the placeable, its characters' included.
		/// </summary>
		public IEnumerable<Animator> AllAnimators
		{
			get { return GetComponentsInChildren<Animator>(true); }
		}

		/// <summary>
		/// The animators of the characters standing in the placeable.
		/// </summary>
		public IEnumerable<Animator> CharacterAnimators
		{
			get { return GetComponentsInChildren<Animator>(true).Where(a => a.GetComponentInParent<BaseCharacter>() != null); }
		}

		#endregion

		#region Properties

		public string Id
		{
			get { return placeableModel != null ? placeableModel.Id : null; }
		}

		public PlaceableModel PlaceableModel
		{
			get { return placeableModel; }
		}

		public BaseBuilding Building
		{
			get { return building; }
		}

		/// <summary>
		/// The placeable's own footprint grid.
		/// </summary>
		public Grid Grid
		{
			get { return grid; }
		}

		public Grid ParentGrid
		{
			get { return parentGrid; }
			set { parentGrid = value; }
		}

		public Grid PrevParentGrid
		{
			get { return prevParentGrid; }
		}

		public Transform CachedTransform
		{
			get
			{
				if (cachedTransform == null)
				{
					cachedTransform = transform;
				}
				return cachedTransform;
			}
		}

		public bool Editing
		{
			get { return editing; }
			set
			{
				editing = value;
				SetColliderLayer(value ? MOVING_PLACEABLE_LAYER : PLACEABLE_LAYER);
			}
		}

		/// <summary>
		/// Whether the placeable could be placed where it is being moved to.
		/// </summary>
		public bool IsValid
		{
			get { return isValid; }
		}

		public PlaceableUtils.Orientation Orientation
		{
			get { return orientation; }
			set { orientation = value; }
		}

		public int AnchorCellIndex
		{
			get { return anchorCellIndex; }
			set { anchorCellIndex = value; }
		}

		public int PrevAnchorCellIndex
		{
			get { return prevAnchorCellIndex; }
		}

		public int CellWidth
		{
			get { return CellWidthFor(orientation); }
		}

		public int CellHeight
		{
			get { return CellHeightFor(orientation); }
		}

		public int PrevCellWidth
		{
			get { return CellWidthFor(prevOrientation); }
		}

		public int PrevCellHeight
		{
			get { return CellHeightFor(prevOrientation); }
		}

		/// <summary>
		/// The cells covered on the parent grid: x, y of the anchor cell and the turned footprint. A placeable that
		/// has no anchor gets a rect just outside the grid (it overlaps no cell).
		/// </summary>
		public Rect CellBounds
		{
			get
			{
				if (parentGrid == null || anchorCellIndex < 0 || parentGrid.Width <= 0)
				{
					return new Rect(-CellWidth, -CellHeight, CellWidth, CellHeight);
				}

				return new Rect(anchorCellIndex % parentGrid.Width, anchorCellIndex / parentGrid.Width, CellWidth, CellHeight);
			}
		}

		public Rect PrevCellBounds
		{
			get { return prevCellBounds; }
		}

		/// <summary>
		/// The footprint on the ground plane around the placeable's position, in the grids' convention (x from the
		/// left edge, y from the top edge with a negative height).
		/// </summary>
		public Rect WorldBounds
		{
			get
			{
				Vector3 position = CachedTransform.position;
				return new Rect(position.x - CellWidth / 2f, position.z + CellHeight / 2f, CellWidth, -CellHeight);
			}
		}

		public Rect ExpandedWorldBounds
		{
			get { return WorldBounds; }
		}

		/// <summary>
		/// The bounds of the placeable's meshes (its footprint one unit high when it has none).
		/// </summary>
		public Bounds MeshBounds
		{
			get
			{
				Renderer[] renderers = GetComponentsInChildren<Renderer>();
				Bounds bounds = new Bounds(CachedTransform.position, new Vector3(CellWidth, 1f, CellHeight));
				bool first = true;
				foreach (Renderer renderer in renderers)
				{
					if (renderer.GetComponentInParent<BaseCharacter>() != null)
					{
						continue;
					}

					if (first)
					{
						bounds = renderer.bounds;
						first = false;
					}
					else
					{
						bounds.Encapsulate(renderer.bounds);
					}
				}

				return bounds;
			}
		}

		public Bounds PrevMeshBounds
		{
			get { return prevMeshBounds; }
		}

		public string PlaceableTypeId
		{
			get { return placeableModel != null ? placeableModel.PlaceableTypeId : null; }
		}

		private int CellWidthFor(PlaceableUtils.Orientation turn)
		{
			if (placeableModel == null)
			{
				return 0;
			}

			return PlaceableUtils.IsSideways(turn) ? placeableModel.Height : placeableModel.Width;
		}

		private int CellHeightFor(PlaceableUtils.Orientation turn)
		{
			if (placeableModel == null)
			{
				return 0;
			}

			return PlaceableUtils.IsSideways(turn) ? placeableModel.Width : placeableModel.Height;
		}

		#endregion
	}
}
