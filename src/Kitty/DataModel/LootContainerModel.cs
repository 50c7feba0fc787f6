using System.Collections;
using System.Collections.Generic;

namespace Kitty.DataModel
{
    /// <summary>
    /// The loot of a roll: one LootModel per item, in the order the items were first added; adding more of an
    /// item that is already there adds to its count.
    /// </summary>
    public class LootContainerModel : IEnumerable<LootModel>
    {
        private readonly List<LootModel> loot = new List<LootModel>();

        public int Count
        {
            get { return loot.Count; }
        }

        public void AddLoot(LootModel model)
        {
            if (model == null || model.Count <= 0)
            {
                return;
            }
            foreach (LootModel existing in loot)
            {
                if (existing.ItemId == model.ItemId)
                {
                    existing.Count += model.Count;
                    return;
                }
            }
            loot.Add(new LootModel(model.ItemId, model.Count));
        }

        /// <summary>Adds all of other's loot to this container.</summary>
        public void Combine(LootContainerModel other)
        {
            if (other == null)
            {
                return;
            }
            foreach (LootModel model in other)
            {
                AddLoot(model);
            }
        }

        public IEnumerator<LootModel> GetEnumerator()
        {
            return loot.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
