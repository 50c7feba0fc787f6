/*
 * Maps a spin index to its cost as a 32-bit integer.
 */
namespace Kitty.DataModel.Definitions.Spinners
{
    public interface ISpinCostCurveConfig
    {
        System.Int32 GetCost(System.Int32 spinIdx);
    }
}
