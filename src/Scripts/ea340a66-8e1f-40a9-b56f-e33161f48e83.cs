/*
 * One spinner slice, naming a loot table with a weight and a special flag.
 */
namespace Kitty.DataModel.Definitions.Spinners
{
    public interface ISliceConfig
    {
        System.String LootTableId { get; }
        System.Single Weight { get; }
        System.Boolean IsSpecial { get; }
    }
}
