namespace Kitty.DataModel.Terrain
{
    // The different states that a terrain unit can be in.
    public enum TerrainState
    {
        /// <summary>
        /// Values come from position: None 0 (the default), Unlocked 1, Unlockable 2, FullyLocked
        /// 3.
        /// </summary>
        None,
        // A terrain unit that is unlocked and interactive.
        Unlocked,
        /// <summary>
        /// A terrain unit that is locked, with at least one adjoining unlocked unit.
        /// Unlockable means ready to unlock.
        /// </summary>
        Unlockable,
        /// <summary>
        /// A terrain unit that is locked, with no adjoining unlocked unit.
        /// </summary>
        FullyLocked
    }
}
