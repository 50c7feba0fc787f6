namespace Kitty.DataModel
{
    /// <summary>
    /// <para>
    /// Denotes models that expose a interfaces to register to be notified of changes
    /// in those models.
    /// </para>
    /// </summary>
    public interface IModelChangeable
    {
        /// <summary>
        /// <para>
        /// Event raised any one of the callbacks for the model return true or UpdateModelNotifier is called.
        /// </para>
        /// </summary>
        event System.EventHandler ModelChanged;
    }
}
