/*
 * Describes one chunk of the scroll game through a loosely typed config object: its width, level
 * range, catchables and obstacles. Every property reads from or writes to Config directly, so the
 * object holds no other state. The two maps are converted by Deserialize and Serialize with
 * per-entry factories. Catchables are built by type through CatchableDefFactory, and obstacles
 * wrap their entry as an ObstacleDef. AllAssets walks both maps to list the asset ids the chunk
 * needs.
 */
namespace Kitty.ScrollGame
{
    using gs.data;
    using Kitty.DataModel;
    using System.Collections.Generic;
    using System.Linq;
    using Core.Types;

    public class ChunkDef
    {
        /// <summary>
        /// The level range used when the config has none; it is also passed to Serialize when a
        /// range is written.
        /// </summary>
        public static readonly Range<int> DEFAULT_LEVEL_RANGE = new Range<int>(0, 999, true, true);

        private const string WIDTH_PATH = "width";
        private const string LEVEL_RANGE_PATH = "levelrange";
        private const string CATCHABLES_PATH = "catchables";
        private const string OBSTACLES_PATH = "obstacles";
        private const string CATCHABLE_TYPE_PATH = "type";
        private const string CATCHABLE_CONFIG_PATH = "config";

        public ChunkDef(object config = null)
        {
            // A null config is replaced by a new empty object, so the setters always have an
            // object to write into.
            this.Config = (config == null ? Data.Obj() : config);
        }

        public object Config { get; private set; }

        public IEnumerable<string> AllAssets
        {
            get
            {
                // Catchables come first, then obstacles. The same asset is listed once per object
                // that uses it, and objects with no asset id yield null.
                IEnumerable<ChunkObjectDef> all = Catchables.Values.Cast<ChunkObjectDef>().Concat(Obstacles.Values.Cast<ChunkObjectDef>());
                foreach (string assetId in all.Select(x => x.AssetId))
                {
                    yield return assetId;
                }
            }
        }

        public float Width
        {
            // Reads 0 when the config has no width.
            get { return Data.Opt(Config, WIDTH_PATH, 0.0f); }
            set { Data.Set(Config, WIDTH_PATH, value); }
        }

        public Range<int> LevelRange
        {
            get { return Config.Deserialize(LEVEL_RANGE_PATH, DEFAULT_LEVEL_RANGE); }
            set { value.Serialize(Config, LEVEL_RANGE_PATH, DEFAULT_LEVEL_RANGE); }
        }

        public IDictionary<string, CatchableDef> Catchables
        {
            get { return Config.Deserialize(CATCHABLES_PATH, CreateCatchableDef); }
            set { value.Serialize(Config, CATCHABLES_PATH, SerializeCatchableDef); }
        }

        public IDictionary<string, ObstacleDef> Obstacles
        {
            get { return Config.Deserialize(OBSTACLES_PATH, x => new ObstacleDef(x)); }
            set { value.Serialize(Config, OBSTACLES_PATH, x => x.Config); }
        }

        /// <summary>
        /// Reads the "type" string (null if absent) and the "config" sub-object, and lets the
        /// factory choose the CatchableDef subclass.
        /// </summary>
        private static CatchableDef CreateCatchableDef(object data)
        {
            return (CatchableDefFactory.Get(Data.Opt(data, CATCHABLE_TYPE_PATH, (string)null), Data.Opt(data, CATCHABLE_CONFIG_PATH)));
        }

        /// <summary>
        /// The type is always written, but the config only when it is non-null and has at least one
        /// entry, so a catchable with an empty config is stored as just its type.
        /// </summary>
        private static object SerializeCatchableDef(CatchableDef def)
        {
            var data = Data.Obj(CATCHABLE_TYPE_PATH, def.Type);
            if (def.Config != null && Data.As(def.Config).Any())
            {
                data[CATCHABLE_CONFIG_PATH] = def.Config;
            }
            return (data);
        }
    }
}
