namespace Kitty.Social.Competitions
{
    /// <summary>
    /// What a competition task asks for (config "tasks.&lt;id&gt;.type", any case): TurnIn fill crates (buckets) with an
    /// item; Have own a number of an item; Harvest and Collect harvest or collect a number of an item; Trains, MPS
    /// and Fishing fill train orders, fill timed (MPS) orders, catch fish.
    /// </summary>
    public enum TaskType
    {
        TurnIn,
        Have,
        Harvest,
        Collect,
        Trains,
        MPS,
        Fishing,
    }
}
