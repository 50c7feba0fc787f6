/*
 * Wraps one AudioSource as a music channel that registers with AudioManager under its key and
 * plays clips looped or once. AudioManager alternates two such channels, fading one out while the
 * other plays. Each Play or fade cancels earlier tweens on this GameObject, so only the latest
 * volume change runs.
 */
using Kitty.Managers;
using UnityEngine;

namespace Kitty.Audio
{
	[RequireComponent(typeof(AudioSource))]
	public class MusicSource : MonoBehaviour
	{
		public AudioSource AudioSource
		{
			get { return audioSource; }
		}

		public string MusicSourceKey
		{
			get { return musicSourceKey; }
		}

		[SerializeField] private string musicSourceKey;

		private AudioSource audioSource;

		public void Awake()
		{
			// Runs in Awake so the source exists before AudioManager can call Play; AudioManager
			// keeps only the keys "A" and "B".
			audioSource = GetComponent<AudioSource>();

			AudioManager.RegisterMusicSource(musicSourceKey, this);
		}

		public void Play(AudioClip audioClip, AudioManager.MusicTransition transitionType)
		{
			LeanTween.cancel(gameObject);
			switch (transitionType)
			{
				case AudioManager.MusicTransition.IMMEDIATE:
				{
					audioSource.clip = audioClip;
					audioSource.volume = 1.0f;     
					audioSource.loop = true;
					audioSource.Play();
					break;
				}
				case AudioManager.MusicTransition.IMMEDIATE_NO_LOOP:
				{
					audioSource.clip = audioClip;
					audioSource.volume = 1.0f;
					audioSource.loop = false;
					audioSource.Play();
					break;
				}
				// The crossfade modes start silent and rise to full volume; the immediate modes
				// start at full volume at once.
				case AudioManager.MusicTransition.CROSSFADE:
				{
					audioSource.clip = audioClip;
					audioSource.volume = 0.0f;     
					audioSource.loop = true;
					audioSource.Play();
					FadeMusicIn(AudioManager.MusicTransition.CROSSFADE);
					break;
				}
				case AudioManager.MusicTransition.FAST_CROSSFADE:
				{
					audioSource.clip = audioClip;
					audioSource.volume = 0.0f;     
					audioSource.loop = true;
					audioSource.Play();
					FadeMusicIn(AudioManager.MusicTransition.FAST_CROSSFADE);
					break;
				}
			}
		}

		public void FadeMusicIn(AudioManager.MusicTransition fadeType)
		{
			// Fade length is 1 s for CROSSFADE, 0.5 s for FAST_CROSSFADE and 5 s for anything
			// else; for example, FAST_CROSSFADE tweens the volume from 0 to 1 in half a second.
			float fadeTime = 5.0f;
			switch (fadeType)
			{
				case AudioManager.MusicTransition.CROSSFADE:
				{
					fadeTime = 1.0f;
					break;
				}
				case AudioManager.MusicTransition.FAST_CROSSFADE:
				{
					fadeTime = 0.5f;
					break;
				}
			}

			LeanTween.cancel(gameObject);
			LeanTween.value(gameObject, audioSource.volume, 1.0f, fadeTime).setOnUpdate(UpdateVolume);
		}

		private void UpdateVolume(float volume)
		{
			audioSource.volume = volume;
		}

		public void FadeMusicOut(AudioManager.MusicTransition fadeType)
		{
			float fadeTime = 5.0f;
			switch (fadeType)
			{
				case AudioManager.MusicTransition.CROSSFADE:
				{
					fadeTime = 1.0f;
					break;
				}
				case AudioManager.MusicTransition.FAST_CROSSFADE:
				{
					fadeTime = 0.5f;
					break;
				}
			}

			LeanTween.cancel(gameObject);
			// Only the volume drops to 0; the clip keeps playing silently until Stop or the next
			// Play.
			LeanTween.value(gameObject, audioSource.volume, 0.0f, fadeTime).setOnUpdate(UpdateVolume);
		}

		public void SetEnabled()
		{
			audioSource.mute = !AudioManager.MusicOn;
		}

		public void Stop()
		{
			if (audioSource.isPlaying)
				audioSource.Stop();
		}
	}
}
