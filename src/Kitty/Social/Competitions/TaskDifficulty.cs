namespace Kitty.Social.Competitions
{
    /// <summary>
    /// How hard a competition task is (config "tasks.&lt;id&gt;.difficulty", lower case); the points it gives are rolled
    /// in the range the config's "taskpoints.&lt;difficulty&gt;" sets. A player is offered one Easy, one Medium and one
    /// Hard task at a time; the Bonus task comes after the player's last task, once the bonus is unlocked.
    /// </summary>
    public enum TaskDifficulty
    {
        Easy,
        Medium,
        Hard,
        Bonus,
    }
}
