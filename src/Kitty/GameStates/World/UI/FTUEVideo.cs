using System;
using System.Collections;
using UnityEngine;

namespace Kitty.GameStates.World.UI
{
	/// <summary>
	/// A tutorial video: Play runs it for its length, then its continue button shows; TryShowContinueButton shows the
	/// button early (a skip) and tells whether it was not showing yet. The continue button calls back.
	/// </summary>
	public class FTUEVideo : MonoBehaviour
	{
		[SerializeField] private float videoLength = 10f;
		[SerializeField] private UIButton continueButton;

		private Action onContinuePressed;
		private Coroutine playing;

		public bool IsPlaying
		{
			get { return playing != null; }
		}

		public bool ContinueButtonShowing
		{
			get { return continueButton != null && continueButton.gameObject.activeSelf; }
		}

		public void Init(Action onContinuePressed)
		{
			this.onContinuePressed = onContinuePressed;
			if (continueButton != null)
			{
				continueButton.gameObject.SetActive(false);
				EventDelegate.Set(continueButton.onClick, OnContinuePressed);
			}
		}

		public void Play()
		{
			Stop();
			if (gameObject.activeInHierarchy)
			{
				playing = StartCoroutine(PlayVideo());
			}
			else
			{
				TryShowContinueButton();
			}
		}

		public bool TryShowContinueButton()
		{
			if (continueButton == null || continueButton.gameObject.activeSelf)
			{
				return false;
			}
			continueButton.gameObject.SetActive(true);
			return true;
		}

		public void OnContinuePressed()
		{
			Stop();
			if (onContinuePressed != null)
			{
				onContinuePressed();
			}
		}

		public void Dispose()
		{
			Stop();
			onContinuePressed = null;
			if (continueButton != null)
			{
				continueButton.onClick.Clear();
			}
		}

		private IEnumerator PlayVideo()
		{
			yield return new WaitForSeconds(videoLength);
			playing = null;
			TryShowContinueButton();
		}

		private void Stop()
		{
			if (playing != null)
			{
				StopCoroutine(playing);
				playing = null;
			}
		}
	}
}
