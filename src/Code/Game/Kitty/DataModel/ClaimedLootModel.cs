namespace Kitty.DataModel {
    /// <summary>
    /// Data object used when passing off not-yet-claimed Loot for players to claim (manually or automatically).
    /// </summary>
    public class ClaimedLootModel {
        /// <summary>
        /// Both values are stored as given and cannot be replaced after construction.
        /// </summary>
        public ClaimedLootModel(LootModel loot, IDeltaContext context) {
            Loot = loot;
            Context = context;
        }

        public LootModel Loot { get; private set; }

        public IDeltaContext Context { get; private set; }
    }
}
