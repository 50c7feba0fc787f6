namespace Kitty.DataModel.Definitions.Loot.WeightsModifiers
{
    /// <summary>
    /// <para>
    /// Describes a single loot weights curve interface.
    /// </para>
    /// </summary>
    public interface ILootWeightCurveDef
    {
        /// <summary>
        /// <para>
        /// Retrieves a multiplier of loot weight using given conditions.
        /// </para>
        /// </summary>
        System.Single Evaluate(System.Int64 inventoryCount, System.Int64 askCount);
    }
}
