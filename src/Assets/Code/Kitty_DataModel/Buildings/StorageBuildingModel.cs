/*
 * Reads the storage item type string from the building state whenever state is cached and exposes
 * it as read-only. The three STORAGE_TYPE constants are string values defined alongside it.
 */
namespace Kitty.DataModel.Buildings {
    using System.Collections.Generic;

    public class StorageBuildingModel : BaseBuildingModel
    {
        public const string STORAGE_ITEM_TYPE_KEY = "storageitemtype";

        public const string STORAGE_TYPE_COINS = "coin";
        public const string STORAGE_TYPE_GOODS = "goods";
        public const string STORAGE_TYPE_BUILDING_MATERIALS = "build-mat";

        string cachedStorageItemType;

        public StorageBuildingModel (string id, IDictionary<string, object> state) : base(id, state)
        {
        }

        protected override void CacheGSData()
        {
            base.CacheGSData();

            // This is the only place the field is assigned and there is no setter, so the value
            // changes only when state is cached again.
            TryGetStateProperty(STORAGE_ITEM_TYPE_KEY, out cachedStorageItemType);
        }

        public string StorageItemType
        {
            get
            {
                return cachedStorageItemType;
            }
        }
    }
}
