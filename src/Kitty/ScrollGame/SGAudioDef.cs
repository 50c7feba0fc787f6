using System;
using UnityEngine;

namespace Kitty.ScrollGame
{
	/// <summary>A sound of a scroll game, found by id (SGScriptableObject.FindAudioClip).</summary>
	[Serializable]
	public class SGAudioDef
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
