namespace Kitty.DataModel
{
    /// <summary>A number of one item, rolled from a loot table or granted as a reward.</summary>
    public class LootModel
    {
        public LootModel(string itemId, int count)
        {
            ItemId = itemId;
            Count = count;
        }

        public string ItemId { get; private set; }

        public int Count { get; set; }

        public override string ToString()
        {
            return Count + "x " + ItemId;
        }
    }
}
