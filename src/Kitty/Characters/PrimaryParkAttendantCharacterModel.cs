namespace Kitty.Characters
{
    /// <summary>The states of the primary park attendant (the character the player's actions send about the park).</summary>
    public static class PrimaryParkAttendantCharacterModel
    {
        public const string PARKATTENDANT_STATE_IDLE = Kitty.GameStates.World.Character.CHARACTER_STATE_IDLE;
    }
}
