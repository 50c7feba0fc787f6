/*
 * Floats a set of edit buttons and a pip progress bar over a placeable in the UI. Init stores the
 * four button callbacks, collects the pips and starts hidden and empty. The owner then shows
 * buttons with EnableEditing or SetEditingState, and the storage and rotate buttons follow flags
 * set by EnablePlaceableStorage and EnablePlaceableRotation. While a transform is held, LateUpdate
 * projects its world position plus positionOffset onto the UI camera each frame. That transform is
 * shared: EnableEditing and a nonzero progress value set it, while DisableEditing and a zero value
 * clear it.
 */
using System;
using Kitty.GameStates;
using Kitty.GameStates.World;
using Kitty.Managers;
using Kitty.UI;
using Kitty.Utils;
using UnityEngine;
using Core;

namespace Kitty.GameStates.World {

public class EditPlaceableMenu : MonoBehaviour {

	public const string ASSET_ID = "editplaceablemenu";

	private const string PIP_PREFIX = "Dot{0}";

	/// <summary>
	/// Filled by Init from children looked up as Dot1, Dot2 and so on, where index i holds
	/// Dot{i+1}.
	/// </summary>
	private UI2DSprite[] selectProgressPips;

	[Tooltip( "Grid containing the buttons" )]
	[SerializeField]
	[Header( "UI Variables" )]
	UIGrid grid = default;

	[SerializeField]
	private UIButton confirmButton = default;

	[SerializeField]
	private UIButton cancelButton = default;

	[SerializeField]
	private UIButton storageButton = default;

	[SerializeField]
	private UIButton rotateButton = default;

	[SerializeField]
	private Transform pipContainer = default;

	// internal
	private Transform placeableTransform = default;
	private gs.log.Logger logger = gs.LoggerFactory.GetLogger<EditPlaceableMenu>();

	/// <summary>
	/// Button callbacks stored by Init; each handler checks for null before calling.
	/// </summary>
	private Action onRotatePlaceable = default;
	private Action onStorePlaceable = default;
	private Action onCancelPlaceableEdit = default;
	private Action onConfirmPlaceableEdit = default;

	private bool canStorePlaceable = true;
	private bool canRotatePlaceable = true;

	[SerializeField]
	private Vector3 positionOffset = Vector3.zero;

	public void Init(Action onRotatePlaceable, Action onStorePlaceable, Action onCancelPlaceableEdit, Action onConfirmPlaceableEdit) {
		this.onRotatePlaceable = onRotatePlaceable;
		this.onStorePlaceable = onStorePlaceable;
		this.onCancelPlaceableEdit = onCancelPlaceableEdit;
		this.onConfirmPlaceableEdit = onConfirmPlaceableEdit;

		selectProgressPips = new UI2DSprite[pipContainer.childCount];

		// With no children the error is logged, and UpdateSelectProgressBar then returns early on
		// every call.
		if (selectProgressPips.Length == 0) {
			logger.Error("No pips found.");
		}

		for (int i = 0; i < pipContainer.childCount; i++) {
			selectProgressPips[i] = pipContainer.FindChildComponent<UI2DSprite>(string.Format(PIP_PREFIX, (i + 1).ToString()));
		}

		// Starts with every button hidden and the bar empty; the zero value also clears the
		// followed transform.
		DisableEditing();
		UpdateSelectProgressBar(null, 0);
	}

	public void Dispose() {
	}

	/// <summary>
	/// LateUpdate runs after the frame's Update calls, so the menu uses the placeable's position
	/// for this frame.
	/// </summary>
	private void LateUpdate() {
		if (placeableTransform != null) {
			transform.OverlayPosition(placeableTransform.position + positionOffset, WorldCamera.ActiveInstance.Camera, KittyUICamera.ActiveInstance);
		}
	}

	public void EnableEditing(Transform placeableTransform) {
		this.placeableTransform = placeableTransform;
		confirmButton.gameObject.SetActive(true);
		cancelButton.gameObject.SetActive(true);
		storageButton.gameObject.SetActive(canStorePlaceable);
		rotateButton.gameObject.SetActive(canRotatePlaceable);
	}

	public void DisableEditing() {
		placeableTransform = null;
		confirmButton.gameObject.SetActive(false);
		cancelButton.gameObject.SetActive(false);
		storageButton.gameObject.SetActive(false);
		rotateButton.gameObject.SetActive(false);
	}

	public void DisableCancelButton() {
		cancelButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Only one of confirm and cancel shows: confirm for a valid position, cancel for an invalid
	/// one.
	/// </summary>
	public void SetEditingState(bool validPosition) {
		confirmButton.gameObject.SetActive(validPosition);
		cancelButton.gameObject.SetActive(!validPosition);
		storageButton.gameObject.SetActive(canStorePlaceable);
		rotateButton.gameObject.SetActive(canRotatePlaceable);

		grid.Reposition();
	}

	/// <summary>
	/// Only stores the flag; the button's visibility changes on the next EnableEditing or
	/// SetEditingState call.
	/// </summary>
	public void EnablePlaceableStorage(bool enable) {
		canStorePlaceable = enable;
		grid.Reposition();
	}

	public void EnablePlaceableRotation(bool enable) {
		canRotatePlaceable = enable;
		grid.Reposition();
	}

	public void UpdateSelectProgressBar(Transform placeableTransform, float value) {
		int barLength = selectProgressPips.Length;
		if (barLength == 0) {
			return;
		}

		value = Mathf.Clamp01(value);

		// A zero value stops the menu from following the placeable.
		if (Mathf.Approximately(value, 0)) {
			this.placeableTransform = null;
		}
		else {
			this.placeableTransform = placeableTransform;
		}

		// For example, four pips and value 0.5 give 2, so pips 0 and 1 are enabled and pips 2 and
		// 3 are disabled.
		int pipsToUse = Mathf.RoundToInt(value * barLength);
		for (int i = 0; i < barLength; i++) {
			selectProgressPips[i].enabled = (i < pipsToUse);
		}
	}

	public bool CanStorePlaceable {
		get { return canStorePlaceable; }
		set { canStorePlaceable = value; }
	}

	public bool CanRotatePlaceable {
		get { return canRotatePlaceable; }
		set { canRotatePlaceable = value; }
	}

	public void OnRotatePlaceableClicked() {
		if (onRotatePlaceable != null) {
			onRotatePlaceable();
		}

		// The sound plays even when no rotate callback was set.
		AudioManager.PlayAudio( "sfx_building_rotate" );
	}

	public void OnStorePlaceableClicked() {
		if (onStorePlaceable != null) {
			onStorePlaceable();
		}
	}

	public void OnCancelPlaceableEditClicked() {
		if (onCancelPlaceableEdit != null) {
			onCancelPlaceableEdit();
		}
	}

	public void OnConfirmPlaceableEditClicked() {
		if (onConfirmPlaceableEdit != null) {
			onConfirmPlaceableEdit();
		}
	}

}

}
