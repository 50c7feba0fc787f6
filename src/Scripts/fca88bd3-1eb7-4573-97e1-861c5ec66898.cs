using System;
using System.Collections.Generic;

using Kitty.DataModel.Definitions.Loot.WeightsModifiers;

namespace Kitty.DataModel.Definitions.Loot.WeightsModifiers
{
    /// <summary>
    /// <para>
    /// Describes a set of loot weights curves that operate on a single axis, e.g.:
    /// - ask count
    /// - inventory count
    /// </para>
    /// </summary>
    public interface ILootWeightCurveSetDef
    {
        /// <summary>
        /// <para>
        /// Returns dictionary of loot ids and respective weights curves operating on an axis.
        /// </para>
        /// </summary>
        System.Collections.Generic.IDictionary<System.String, ILootWeightCurveDef> Items { get; }
    }
}
