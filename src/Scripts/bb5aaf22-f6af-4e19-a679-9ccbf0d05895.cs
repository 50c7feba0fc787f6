namespace Kitty.DataModel.Models.Loot.WeightsModifiers
{
    /// <summary>
    /// <para>
    /// Describes a realtime modifier of loot weights.
    /// </para>
    /// </summary>
    public interface ILootWeightsModifier
    {
        /// <summary>
        /// <para>
        /// Returns dictionary of loot ids and respective weights modified realtime.
        /// </para>
        /// </summary>
        System.Collections.Generic.IDictionary<System.String, System.Single> ModifiedWeights { get; }
    }
}
