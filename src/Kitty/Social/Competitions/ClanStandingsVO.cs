namespace Kitty.Social.Competitions
{
    /// <summary>
    /// One clan's line in the competition standings: its score now and when the player last looked
    /// (previousScore: the bike starts there and rides to currentScore), and, for the player's clan, the scores of
    /// the league's checkpoints.
    /// </summary>
    public class ClanStandingsVO
    {
        public string clanId;
        public int currentScore;
        public int previousScore;
        public bool isClientClan;
        public int[] checkpoints = new int[0];
    }
}
