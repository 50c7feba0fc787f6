namespace gs.persist
{
    /// <summary>Keeps data on the device only, under a key (a component's full type name).</summary>
    public interface DeviceOnlyPersistence
    {
        /// <summary>A copy of the data saved under key, or null.</summary>
        object Load(string key);

        /// <summary>Saves source.persist(reason) under key.</summary>
        void Save(string key, Persistable source, string reason);
    }
}
