/*
 * Serializable settings for scattering doodads on terrain tiles: the maximum count per tile, the
 * spacing of tiles in noise space, and the noise level below which no doodads appear. The values
 * are edited in the inspector, exposed read-only, and converted to and from a JSON dictionary
 * under lowercase keys.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Kitty.GameStates.World.Terrain {
    [System.Serializable]
    public class DoodadConfig {
        private const string MAX_DOODADS_PER_TILE_KEY = "maxdoodadspertile";
        private const string NOISE_OFFSET_MULTIPLIER_KEY = "noiseoffsetmultiplier";
        private const string DENSITY_CUTOFF_KEY = "densitycutoff";

        [SerializeField]
        [Tooltip("How many doodads per tile are allowed")]
        private int maxDoodadsPerTile = 1;

        [SerializeField]
        [Tooltip("How far apart the tiles are in the generated noise space; smaller values increase \"clumpiness\"")]
        private float noiseOffsetMultiplier = 0.5f;

        [SerializeField]
        [Tooltip("Noise values less than this cutoff mean \"no doodads here\"")]
        private float densityCutoff = 0.6f;

        public int MaxDoodadsPerTile {
            get { return maxDoodadsPerTile; }
        }

        public float NoiseOffsetMultiplier {
            get { return noiseOffsetMultiplier; }
        }

        public float DensityCutoff {
            get { return densityCutoff; }
        }

        public static DoodadConfig FromJson(IDictionary<string, object> json) {
            // A null dictionary gives the field defaults: 1 per tile, multiplier 0.5 and cutoff
            // 0.6.
            if (json == null) {
                return new DoodadConfig();
            }

            var config = new DoodadConfig();
            // The count is read as a long and narrowed to int.
            config.maxDoodadsPerTile = (int)gs.data.Data.Get<long>(json, MAX_DOODADS_PER_TILE_KEY);
            config.noiseOffsetMultiplier = gs.data.Data.Get<float>(json, NOISE_OFFSET_MULTIPLIER_KEY);
            config.densityCutoff = gs.data.Data.Get<float>(json, DENSITY_CUTOFF_KEY);
            return config;
        }

        /// <summary>
        /// Writes the same three keys that FromJson reads.
        /// </summary>
        public object ToJson() {
            var json = new Dictionary<string, object>();
            json.Add(MAX_DOODADS_PER_TILE_KEY, maxDoodadsPerTile);
            json.Add(NOISE_OFFSET_MULTIPLIER_KEY, noiseOffsetMultiplier);
            json.Add(DENSITY_CUTOFF_KEY, densityCutoff);
            return json;
        }
    }
}
