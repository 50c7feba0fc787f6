using System;
using System.Collections.Generic;
using Kitty.DataModel;
using Kitty.GameStates.World;
using Kitty.Services;

namespace Kitty.Shindigs
{
	/// <summary>
	/// Runs the shindigs (timed events) of the config: loads the controller of each event that is not inactive, moves
	/// events through their phases as time passes, and shows them in the world that is loaded.
	/// </summary>
	public interface IShindigsManager : IInitializable, IDisposable
	{
		/// <summary>The assets the running events need in a world (the player's own when forceDefaultState is true).</summary>
		IEnumerable<string> GetWorldAssets(WorldModel worldModel, bool forceDefaultState);

		/// <summary>Shows the running events in the world (the player's own when isLocal is true, else a visited one).</summary>
		void LoadView(World world, bool isLocal);

		void UnloadView();

		/// <summary>The controller of the event with that id, or null when it is not loaded.</summary>
		IShindigController GetShindigController(string id);
	}
}
