using System;
using System.Collections;
using UnityEngine;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// The call to action shown with a refused action (e.g. "join a club" with a button that opens the clubs): its text
	/// and button. It stays up for holdTime seconds (RenewHoldTime starts the wait again) or until its button is
	/// pressed, then hides and raises Hidden.
	/// </summary>
	public class InvalidActionCta : MonoBehaviour, IDisposable
	{
		[SerializeField] private TMPro.TextMeshPro textLabel;
		[SerializeField] private TMPro.TextMeshPro buttonLabel;
		[SerializeField] private UIButton button;
		[SerializeField] private float holdTime = 3f;

		private InvalidActionCtaParams ctaParams;
		private Coroutine holdRoutine;
		private bool hidden;

		public event EventHandler Hidden;

		public void Init(InvalidActionCtaParams ctaParams)
		{
			this.ctaParams = ctaParams;
			hidden = false;
			if (textLabel != null)
			{
				textLabel.text = ctaParams.Text ?? string.Empty;
			}
			if (buttonLabel != null)
			{
				buttonLabel.text = ctaParams.ButtonText ?? string.Empty;
			}
			if (button != null)
			{
				EventDelegate.Set(button.onClick, OnButtonClicked);
			}
			gameObject.SetActive(true);
			RenewHoldTime();
		}

		public void RenewHoldTime()
		{
			if (holdRoutine != null)
			{
				StopCoroutine(holdRoutine);
				holdRoutine = null;
			}
			if (gameObject.activeInHierarchy)
			{
				holdRoutine = StartCoroutine(HideAfter(ctaParams.HoldTime > 0f ? ctaParams.HoldTime : holdTime));
			}
		}

		public void OnButtonClicked()
		{
			Action callback = ctaParams.Callback;
			Hide();
			if (callback != null)
			{
				callback();
			}
		}

		public void Hide()
		{
			if (hidden)
			{
				return;
			}
			hidden = true;
			if (holdRoutine != null)
			{
				StopCoroutine(holdRoutine);
				holdRoutine = null;
			}
			gameObject.SetActive(false);
			if (Hidden != null)
			{
				Hidden(this, EventArgs.Empty);
			}
		}

		public void Dispose()
		{
			Hidden = null;
			if (button != null)
			{
				button.onClick.Clear();
			}
		}

		private IEnumerator HideAfter(float seconds)
		{
			yield return new WaitForSeconds(seconds);
			holdRoutine = null;
			Hide();
		}
	}
}
