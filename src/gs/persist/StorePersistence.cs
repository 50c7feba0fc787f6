using gs.data;
using gs.store;

namespace gs.persist
{
    /// <summary>DeviceOnlyPersistence in a Store (the FileStore on a device). Saved data reaches the disk on Commit.</summary>
    public class StorePersistence : DeviceOnlyPersistence
    {
        private readonly Store store;

        public StorePersistence(Store store)
        {
            this.store = store;
        }

        public object Load(string key)
        {
            return Data.Clone(store.Get(key));
        }

        public void Save(string key, Persistable source, string reason)
        {
            store.Set(key, source.persist(reason));
        }

        /// <summary>Writes what was saved to the store's disk file.</summary>
        public void Commit()
        {
            store.Commit();
        }
    }
}
