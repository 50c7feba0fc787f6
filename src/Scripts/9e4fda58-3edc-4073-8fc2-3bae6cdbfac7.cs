using System;

namespace Kitty.DataModel
{
    /// <summary>
    /// <para>
    /// An interface to a class that can transform gs data (e.g. localization) into a new format.
    /// </para>
    /// </summary>
    public interface IJsonTransformer
    {
        /// <summary>
        /// <para>
        /// Called to extract some data from the specified gs data object.
        /// </para>
        /// </summary>
        System.Object TransformJson(System.Object source, System.Object config = null);
    }
}
