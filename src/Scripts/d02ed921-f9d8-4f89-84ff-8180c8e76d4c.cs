using System;

namespace Kitty.DataModel.Models.Loot
{
    /// <summary>
    /// <para>
    /// An object that can produce loot with a given id.
    /// </para>
    /// </summary>
    public interface ILootProvider
    {
        /// <summary>
        /// <para>
        /// The modifier register. It is possible to register and unregister loot weight modifiers.
        /// </para>
        /// </summary>
        Kitty.DataModel.Models.Loot.WeightsModifiers.ILootWeightsModifierRegister LootWeightsModifierRegister { get; }

        /// <summary>
        /// <para>
        /// Gets a loot with a given id.
        /// </para>
        /// </summary>
        Kitty.DataModel.LootContainerModel GetLoot(System.String lootTableId);

        /// <summary>
        /// <para>
        /// Returns loot weight curve set definition of a given id.
        /// </para>
        /// </summary>
        Kitty.DataModel.Definitions.Loot.WeightsModifiers.ILootWeightCurveSetDef GetLootWeightCurveSetDef(System.String id);
    }
}
