/*
 * Serialized settings asset for the region unlock flow: owl flight parameters, the height added to
 * sign and character positions (default 1.5), and the debris instantiation delay (default 0.25).
 * All are read-only properties.
 */
using UnityEngine;

namespace Kitty.GameStates.World.Regions {
    public class RegionUnlockFlowParameters : ScriptableObject {
        [SerializeField] private OwlFlightParameters flightParameters;
        [SerializeField] private float heightOffset = 1.5f;
        [SerializeField] private float debrisInstantiationDelay = 0.25f;

        public float HeightOffset {
            get { return heightOffset; }
        }

        public float DebrisInstantiationDelay {
            get { return debrisInstantiationDelay; }
        }

        public OwlFlightParameters FlightParameters {
            get { return flightParameters; }
        }
    }
}
