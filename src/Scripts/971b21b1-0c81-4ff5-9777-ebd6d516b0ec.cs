using System;

namespace Kitty.DataModel
{
    /// <summary>
    /// <para>
    /// A currency transaction context that reveals relative change in the currency held.
    /// </para>
    /// </summary>
    public interface IDeltaContext : IContext
    {
        /// <summary>
        /// <para>
        /// The change in value that will be reflected by this context.
        /// </para>
        /// </summary>
        System.Int64 DeltaValue { get; }
    }
}
