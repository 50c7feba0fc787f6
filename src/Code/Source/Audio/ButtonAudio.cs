/*
 * Plays a click sound through AudioManager, using a single audio id when set and otherwise a
 * random entry from an audio group.
 */
using Kitty.Managers;
using UnityEngine;

namespace Kitty.Audio
{
	public class ButtonAudio : MonoBehaviour
	{
		public const string DEFAULT_CLICK_AUDIO_ID = "sfx_default_click";

		[SerializeField] private string audioId;
		[SerializeField] private string audioGroupId;

		public void Awake()
		{
			// With both ids empty, the default click is used.
			if (string.IsNullOrEmpty(audioId) && string.IsNullOrEmpty(audioGroupId))
			{
				audioId = DEFAULT_CLICK_AUDIO_ID;
			}
		}

		public void OnClick()
		{
			if (!string.IsNullOrEmpty(audioId))
			{
				AudioManager.PlayAudio(audioId);
			}
			else if (!string.IsNullOrEmpty(audioGroupId))
			{
				AudioManager.PlayRandomAudio(audioGroupId);
			}
		}
	}
}
