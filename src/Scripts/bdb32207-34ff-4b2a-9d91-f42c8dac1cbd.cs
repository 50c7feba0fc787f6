using System;

namespace Kitty.DataModel.Models
{
    /// <summary>
    /// <para>
    /// An object that produces goods (e.g. a building).
    /// </para>
    /// </summary>
    public interface IGoodsProducer
    {
        /// <summary>
        /// <para>
        /// The id of the production group of this producer.
        /// </para>
        /// </summary>
        System.String ProductionGroup { get; }

        /// <summary>
        /// <para>
        /// How many productions may run in parallel.
        /// </para>
        /// </summary>
        System.Int32 ParallelCapacity { get; }

        /// <summary>
        /// <para>
        /// How many productions may be queued for this producer.
        /// </para>
        /// </summary>
        System.Int32 SerialCapacity { get; }

        /// <summary>
        /// <para>
        /// Whether the producer starts with any available goods.
        /// </para>
        /// </summary>
        System.Boolean GoodsAvailableAtStart { get; }
    }
}
