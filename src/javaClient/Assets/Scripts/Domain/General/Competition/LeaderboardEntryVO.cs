/*
 * Holds one player's clan competition leaderboard row; ClanMemberList indexes these by
 * playerContact.UserId and ClanMemberItem picks the shown score text from participation.
 */
using Kitty.Social.Contacts;

namespace Kitty.Social.Competitions
{
    public class LeaderboardEntryVO
    {
        public enum ParticipationType
        {
            Active,
            OptOut,
            NewMember,
            Abandoned
        }

        public Contact playerContact;
        public int playerScore;
        public int taskStarted;
        public bool bonusCompleted;
        public ParticipationType participation;
        public bool helpRequested;
    }
}
