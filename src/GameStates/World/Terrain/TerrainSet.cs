/*
 * ScriptableObject that holds terrain tile entries chosen by neighbor bitmasks, plus a pool of
 * sub-object prefabs. GetEntryByNeighbors returns the first entry that fits, so the order of
 * entries sets their priority. InstantiateSubObject picks one prefab at random.
 */
using System.Linq;
using Kitty.DataModel.Terrain;
using UnityEngine;

namespace Kitty.GameStates.World.Terrain {
    [CreateAssetMenu(fileName = "TerrainSet", menuName = "Terrain/Terrain Set")]
    public class TerrainSet : ScriptableObject {
        [SerializeField] private Entry[] entries;
        [SerializeField] private TerrainTileSubObject[] subObjects;

        public TerrainTileSubObject InstantiateSubObject(System.Random rng = null) {
            if (subObjects != null && subObjects.Length > 0) {
                // An unseeded Random is created when none is passed, so such calls are not
                // reproducible.
                rng = rng ?? new System.Random();
                return Core.GameObjectUtils.InstantiateByComponent<TerrainTileSubObject>(subObjects[rng.Next(subObjects.Length)]);
            }
            return null;
        }

        public Entry GetEntryByNeighbors(NeighborFlags neighborFlags) {
            // An entry fits when all its matching bits are set and all its different bits are
            // clear. With flags 0101, an entry with matching 0001 and different 0010 fits: 0101 &
            // 0001 = 0001, and ~0101 & 0010 = 0010. An entry with both masks zero fits any flags.
            // The result is null when nothing fits.
            return entries.FirstOrDefault(entry =>
                (neighborFlags & entry.MatchingNeighbors) == entry.MatchingNeighbors &&
                (~neighborFlags & entry.DifferentNeighbors) == entry.DifferentNeighbors);
        }

        [System.Serializable]
        public class Entry {
            /// <summary>
            /// Both masks are stored as plain ints for serialization and cast to NeighborFlags by
            /// the properties below.
            /// </summary>
            [SerializeField] private int matchingNeighbors;
            [SerializeField] private int differentNeighbors;
            [SerializeField] private int rotation;
            [SerializeField] private Sprite[] baseSprites;
            [SerializeField] private Sprite[] doodadSprites;

            public NeighborFlags MatchingNeighbors {
                get { return (NeighborFlags)matchingNeighbors; }
            }

            public NeighborFlags DifferentNeighbors {
                get { return (NeighborFlags)differentNeighbors; }
            }

            public int Rotation {
                get { return rotation; }
            }

            public Sprite[] BaseSprites {
                get { return baseSprites; }
            }

            public Sprite[] DoodadSprites {
                get { return doodadSprites; }
            }
        }
    }
}
