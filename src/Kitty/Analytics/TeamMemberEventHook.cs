namespace Kitty.Analytics
{
	/// <summary>
	/// Analytics Data Structure for something done to a member of a team (clan): applying, joining, leaving,
	/// being approved, denied, kicked, promoted or demoted, reporting. detail says more where there is more to say
	/// (the new rank; "Auto" or "Manual" approval); memberId is the member it was done to, if not the player.
	/// </summary>
	public class TeamMemberEventHook : AnalyticsTracking
	{
		public TeamMemberEventHook(string teamId, string actionId, string detail = null, string memberId = null)
			: base("TEAM_MEMBER_EVENT")
		{
			AddCommonData();

			hookData.Add("team_id", teamId);
			hookData.Add("action_id", actionId);
			SetData("detail", detail);
			SetData("member_id", memberId);
		}
	}
}
