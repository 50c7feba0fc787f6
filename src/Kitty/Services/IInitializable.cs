using Core.AsyncTasks;

namespace Kitty.Services
{
	/// <summary>
	/// A service that needs to get ready before the game uses it: KittyServices runs the Init task of every service
	/// that is one (all of them at once) while the game loads.
	/// </summary>
	public interface IInitializable
	{
		IAsyncTask Init();
	}
}
