/*
 * Holds the two asset ids of one lockbox quality, read from "lockboxqualities.<id>" once at
 * construction and then returned from cache.
 */
#pragma warning disable 1591
namespace Kitty.DataModel
{
    /// <summary>
    /// Defines a lockbox quality
    /// </summary>
    public class LockboxQualityDef : BaseDefinition
    {
        public const string CONFIG_PATH = "lockboxqualities";
        public const string SPRITE_ASSET_ID_KEY = "spriteassetid";
        public const string PREFAB_ASSET_ID_KEY = "prefabassetid";

        private string cachedSpriteAssetId;
        private string cachedPrefabAssetId;

        public LockboxQualityDef(string id)
            : base(id)
        {
            fullConfigPath = CONFIG_PATH + '.' + id;
            CacheGSData();
        }

        ///<inheritdoc/>
        protected override void CacheGSData()
        {
            // Unlike LockboxDef, this override does not call base.CacheGSData, so only these two
            // keys are read.
            TryGetConfigProperty(SPRITE_ASSET_ID_KEY, out cachedSpriteAssetId, true);
            TryGetConfigProperty(PREFAB_ASSET_ID_KEY, out cachedPrefabAssetId, true);
        }

        /// <summary>
        /// sprite asset id.
        /// </summary>
        public string SpriteAssetId { get { return cachedSpriteAssetId; } }

        /// <summary>
        /// Prefab asset id.
        /// </summary>
        public string PrefabAssetId { get { return cachedPrefabAssetId; } }
    }
}
