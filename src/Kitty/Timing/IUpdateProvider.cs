using System;

namespace Kitty.Timing
{
	/// <summary>A clock that ticks every frame: Update gives the time now and the seconds since the last frame.</summary>
	public interface IUpdateProvider
	{
		DateTime Now { get; }

		event EventHandler<UpdateEventArgs> Update;
	}
}
