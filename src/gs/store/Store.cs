using System;

namespace gs.store
{
    /// <summary>A key/value store of data trees kept on the device. Changes reach the disk on Commit.</summary>
    public interface Store
    {
        /// <summary>The value kept under key, or null.</summary>
        object Get(string key);

        void Set(string key, object value);

        void Remove(string key);

        /// <summary>Writes the changes made since the last commit.</summary>
        void Commit();

        /// <summary>Raised when a commit fails for want of room (or any other write error).</summary>
        event EventHandler OnStorageLow;
    }
}
