namespace gs.persist
{
    /// <summary>Something whose data can be saved: persist returns that data (a JSON-like tree).</summary>
    public interface Persistable
    {
        /// <summary>The data to save; reason says why it is asked for ("update", "flush", "dump" ...).</summary>
        object persist(string reason);
    }
}
