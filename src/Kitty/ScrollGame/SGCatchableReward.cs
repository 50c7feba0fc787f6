namespace Kitty.ScrollGame
{
	/// <summary>What a catchable holds: a quantity of an item (a quantity of 0 is a catch of nothing).</summary>
	public class SGCatchableReward
	{
		public SGCatchableReward(string itemId, int quantity)
		{
			ItemId = itemId;
			Quantity = quantity;
		}

		public string ItemId { get; private set; }

		public int Quantity { get; private set; }
	}
}
