/*
 * Fish item definition read from fish.<id>, extending ItemDef with a mesh id, a feeding value and
 * a wildcard flag. CacheGSData first lets ItemDef cache its values, then reads these three.
 */
using gs;
using gs.log;
using gs.util;
using gs.data;


using Kitty.Managers;

namespace Kitty.DataModel.Fishing
{
    public class FishItemDef : ItemDef
    {
        public const string CONFIG_PATH = "fish";

        public const string MESH_ID_KEY = "meshid";
        public const string FEEDING_VALUE_KEY = "feedingvalue";
        public const string SPAWN_CURVE_ID_KEY = "spawncurveid";
        public const string WILDCARD_KEY = "wildcard";

        public const int FEEDING_VALUE_DEFAULT = 1;

        private static Logger logger = LoggerFactory.GetLogger<FishItemDef>();

        private string cachedMeshId;
        private int cachedFeedingValue;
        private bool cachedWildcard;

        public FishItemDef(string id) : base(id)
        {
            fullConfigPath = CONFIG_PATH + "." + id;
            CacheGSData();
        }

        #region Properties
        public string MeshId
        {
            get { return cachedMeshId; }
        }

        public int FeedingValue
        {
            get { return cachedFeedingValue; }
        }

        public bool Wildcard
        {
            get { return cachedWildcard; }
        }
        #endregion

        protected override void CacheGSData()
        {
            base.CacheGSData();

            // The mesh id is required: a missing key is logged with the fish id and key name, and
            // loading continues.
            if (!this.TryGetConfigProperty(MESH_ID_KEY, out cachedMeshId, true))
            {
                logger.Error(string.Format("Fish Item: {0} has an invalid {1}", id, MESH_ID_KEY));
            }

            // Opt substitutes defaults for missing keys, feeding value 1 and wildcard false,
            // without logging.
            cachedFeedingValue = Config.Opt<int>(FEEDING_VALUE_KEY, FEEDING_VALUE_DEFAULT);
            cachedWildcard = Config.Opt<bool>(WILDCARD_KEY, false);
        }
    }
}
