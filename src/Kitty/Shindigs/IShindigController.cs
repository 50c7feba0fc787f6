using System;
using System.Collections.Generic;
using Kitty.DataModel;
using Kitty.Shindigs.Common.Audio;
using UnityEngine;

namespace Kitty.Shindigs
{
	/// <summary>
	/// One shindig (timed event), loaded from its asset while the event is not inactive. Init gives it its dates, its
	/// config and its saved state; Model is the state it keeps (saved under the event's id). It shows itself in a world
	/// (LoadView/UnloadView) and is ticked with the current phase.
	/// </summary>
	public interface IShindigController : IDisposable
	{
		BaseModel Model { get; }

		bool UserIsEligible { get; }

		bool UserHasCompletedAllGoals { get; }

		/// <summary>Where the event sits in the world, for the camera; null when it is not shown.</summary>
		Transform WorldMarkerTransform { get; }

		ShindigsAudioDef[] AudioDefs { get; }

		void Init(ShindigDateRange dateRange, IDictionary<string, object> config, IDictionary<string, object> state);

		IEnumerable<string> GetWorldAssets(WorldViewParams view);

		void LoadView(WorldViewParams view);

		void UnloadView();

		void Tick(DateTime now, float deltaTime, ShindigDateRange.Phase phase);
	}
}
