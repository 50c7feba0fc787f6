using System;
using Core.AsyncTasks;

namespace Kitty.Shindigs
{
	/// <summary>Loads a shindig's controller; Controller and LoadHandle (which unloads its asset) are set once it completes.</summary>
	public interface ILoadShindigControllerTask : IAsyncTask
	{
		IShindigController Controller { get; }

		IDisposable LoadHandle { get; }
	}
}
