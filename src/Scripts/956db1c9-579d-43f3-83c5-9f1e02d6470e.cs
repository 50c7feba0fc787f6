using System;

namespace Kitty.DataModel
{
    /// <summary>
    /// <para>
    /// An object to which a context can be applied to change model state. A context is normally applied once.
    /// However, the Reset() method allows Apply() to be usefully called again.
    /// </para>
    /// </summary>
    public interface IContext
    {
        /// <summary>
        /// <para>
        /// Applies the context, causing effects to occur (e.g. deducting the resource and setting the post-build
        /// level.) Normally, a context is Apply'd once. However, if a code path may reasonable Apply a context
        /// multiple times (e.g. when that Apply is affected by IModelChangeable), one must call Reset().
        /// </para>
        /// </summary>
        void Apply();

        /// <summary>
        /// <para>
        /// Raised when the context has been applied.
        /// </para>
        /// </summary>
        event System.EventHandler Applied;
    }
}
