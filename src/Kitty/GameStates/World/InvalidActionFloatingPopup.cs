/*
 * Shows the reason for a refused action as floating UI text. Init sets the text and places the
 * popup, using UIPosition when given and otherwise overlaying WorldAnchor through the active world
 * and UI cameras. Animate then lifts and fades it each frame until duration has elapsed and raises
 * AnimationComplete; the popup does not hide or destroy itself.
 */
using System;
using System.Collections;
using Kitty.Managers;
using UnityEngine;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// The floating text that says why an action was refused: shown at the given UI position, or over the given world
	/// point, it rises by riseDistance over its duration and fades, then raises AnimationComplete.
	/// </summary>
	public class InvalidActionFloatingPopup : MonoBehaviour
	{
		[SerializeField] private TMPro.TextMeshPro textLabel;
		[SerializeField] private float duration = 1.5f;
		[SerializeField] private float riseDistance = 60f;

		public event EventHandler AnimationComplete;

		public string Text
		{
			get { return textLabel != null ? textLabel.text : null; }
		}

		public void Init(InvalidActionParams invalidActionParams)
		{
			if (textLabel != null)
			{
				textLabel.text = invalidActionParams.FloatingText ?? string.Empty;
			}
			if (invalidActionParams.UIPosition.HasValue)
			{
				Vector2 position = invalidActionParams.UIPosition.Value;
				transform.localPosition = new Vector3(position.x, position.y, 0f);
			}
			else if (invalidActionParams.WorldAnchor.HasValue && CameraManager.ActiveCamera != null && KittyUICamera.ActiveInstance != null)
			{
				transform.OverlayPosition(invalidActionParams.WorldAnchor.Value, CameraManager.ActiveCamera.Camera, KittyUICamera.ActiveInstance);
			}
			gameObject.SetActive(true);
			// A popup under an inactive parent cannot run a coroutine, so it completes at once and
			// listeners still get AnimationComplete.
			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(Animate());
			}
			else
			{
				Complete();
			}
		}

		private IEnumerator Animate()
		{
			Vector3 start = transform.localPosition;
			float elapsed = 0f;
			while (elapsed < duration)
			{
				elapsed += Time.deltaTime;
				// Clamp01 makes the last frame land on the full rise and zero alpha; with duration
				// 1.5 and 0.75 s elapsed, t is 0.5, so the text is 30 units up at half opacity.
				float t = Mathf.Clamp01(elapsed / duration);
				transform.localPosition = start + new Vector3(0f, riseDistance * t, 0f);
				if (textLabel != null)
				{
					textLabel.alpha = 1f - t;
				}
				yield return null;
			}
			Complete();
		}

		private void Complete()
		{
			if (AnimationComplete != null)
			{
				AnimationComplete(this, EventArgs.Empty);
			}
		}
	}
}
