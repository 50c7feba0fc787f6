/*
 * Adds this object's AudioSource to AudioManager's pool of effect sources during Awake.
 */
using Kitty.Managers;
using UnityEngine;

namespace Kitty.Audio
{
	[RequireComponent(typeof(AudioSource))]
	public class RegisterAudioSource : MonoBehaviour
	{
		public void Awake()
		{
			AudioSource audioSource = GetComponent<AudioSource>();
			AudioManager.RegisterAudioSource(audioSource);
		}
	}
}
