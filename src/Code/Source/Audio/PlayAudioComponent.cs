/*
 * Forwards an inspector-set playback type and audio id to AudioManager.PlayType when Play is
 * called.
 */
using Kitty.Managers;
using UnityEngine;

namespace Kitty.Audio
{
	public class PlayAudioComponent : MonoBehaviour
	{
		[SerializeField] private AudioManager.PlaybackType playbackType;
		[SerializeField] private string audioId;

		public void Play()
		{
			AudioManager.PlayType(playbackType, audioId);
		}
	}
}
