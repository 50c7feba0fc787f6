/*
 * Read-only spinner settings that combine the slice list, a spin cost curve, reset timing and
 * costs, and fallback loot.
 */
namespace Kitty.DataModel.Definitions.Spinners
{
    public interface ISpinnerConfig
    {
        System.Boolean Enabled { get; }
        System.Collections.Generic.IList<ISliceConfig> Slices { get; }
        ISpinCostCurveConfig SpinCostCurve { get; }
        System.TimeSpan ResetInterval { get; }
        System.Int32 ResetPremiumCost { get; }
        System.String FallbackLootTableId { get; }
        System.String FallbackItem { get; }
    }
}
