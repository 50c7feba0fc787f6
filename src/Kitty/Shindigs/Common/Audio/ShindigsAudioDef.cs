using System;
using UnityEngine;

namespace Kitty.Shindigs.Common.Audio
{
	/// <summary>A sound of a shindig, played by id (AudioManager.PlayShindigAudio).</summary>
	[Serializable]
	public class ShindigsAudioDef
	{
		[SerializeField]
		private string id;

		[SerializeField]
		private AudioClip audioClip;

		public string Id
		{
			get { return id; }
		}

		public AudioClip AudioClip
		{
			get { return audioClip; }
		}
	}
}
