using System;

namespace Kitty.GameStates.World
{
	/// <summary>A texture has finished loading into a UIAsyncTexture; WasAlreadyLoaded tells whether it was already in memory.</summary>
	public class TextureLoadCompleteEventArgs : EventArgs
	{
		public TextureLoadCompleteEventArgs(bool wasAlreadyLoaded)
		{
			WasAlreadyLoaded = wasAlreadyLoaded;
		}

		public bool WasAlreadyLoaded { get; private set; }
	}
}
