/*
 * Read-only holder for an item id, an item amount and a building id, all set once in the
 * constructor.
 */
namespace Kitty.DataModel
{
    public class BuildingBonusReqVO
    {
        public BuildingBonusReqVO(string itemId, int amount, string buildingId)
        {
            ItemId = itemId;
            ItemAmount = amount;
            BuildingId = buildingId;
        }

        public string ItemId { get; private set; }
        public int ItemAmount { get; private set; }
        public string BuildingId { get; private set; }
    }
}
