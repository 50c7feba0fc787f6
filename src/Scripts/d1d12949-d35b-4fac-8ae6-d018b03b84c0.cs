namespace Kitty.DataModel.Models.Loot.WeightsModifiers
{
    /// <summary>
    /// <para>
    /// Describes generic loot weights modifier register interface.
    /// </para>
    /// </summary>
    public interface ILootWeightsModifierRegister : Kitty.DataModel.Models.Loot.WeightsModifiers.ILootWeightsModifier
    {
        /// <summary>
        /// <para>
        /// Registers a loot weights modifier
        /// </para>
        /// </summary>
        void RegisterModifier(Kitty.DataModel.Models.Loot.WeightsModifiers.ILootWeightsModifier mod);

        /// <summary>
        /// <para>
        /// Removes a loot weights modifier
        /// </para>
        /// </summary>
        void UnregisterModifier(Kitty.DataModel.Models.Loot.WeightsModifiers.ILootWeightsModifier mod);
    }
}
