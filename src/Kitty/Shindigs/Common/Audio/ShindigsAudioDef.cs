using System;
using Kitty.ScrollGame;

namespace Kitty.Shindigs.Common.Audio
{
	/// <summary>A sound of a shindig, played by id (AudioManager.PlayShindigAudio): an id and its clip, as a scroll game's.</summary>
	[Serializable]
	public class ShindigsAudioDef : SGAudioDef
	{
	}
}
