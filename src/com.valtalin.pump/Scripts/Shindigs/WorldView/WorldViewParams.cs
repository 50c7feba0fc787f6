/*
 * Bundles the world, an optional state dictionary and the event phase for world views. IsLocal is
 * true when no state dictionary was supplied.
 */
using System.Collections.Generic;

using Kitty.GameStates.World;
using Kitty.DataModel;

namespace Kitty.Shindigs
{
    public struct WorldViewParams
    {
        public World World { get; private set; }
        public IDictionary<string, object> ReadOnlyState { get; private set; }
        public ShindigDateRange.Phase Phase { get; private set; }

        /// <summary>
        /// Chaining to this() assigns the auto-property backing fields first, which the struct
        /// needs before its property setters can be called.
        /// </summary>
        public WorldViewParams(World world, IDictionary<string, object> readOnlyState, ShindigDateRange.Phase phase)
            : this()
        {
            World = world;
            ReadOnlyState = readOnlyState;
            Phase = phase;
        }

        public bool IsLocal
        {
            get { return ReadOnlyState == null; }
        }
    }
}
