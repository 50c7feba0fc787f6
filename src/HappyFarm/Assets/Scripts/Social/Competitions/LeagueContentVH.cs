/*
 * Fills the fixed set of league info slots from a dictionary of league definitions, and turns the
 * leaderboard button press into a global event.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using Kitty.UI;
using Kitty.Social;
using Kitty.Social.Competitions;
namespace Kitty.Social 
{

	public class LeagueContentVH : BaseSocialVH 
	{
		public const string ASSET_ID = "SocialCompetition_BadgesPanel";

		[SerializeField]
		public MenuTransition menuTransition;

		[SerializeField]
		private LeagueInfoVH[] leagueInfo;

		[SerializeField]
		private VelvoVikUIButton leaderboardButton;

		public void UpdateView(Dictionary<string, LeagueDef> leagues, string clientLeagueId, List<string> activeLeagues)
		{
			int index = 0;
			// Orders by the id's last character only, so "x2" comes before "x7", and a suffix "10"
			// sorts as '0'; ties keep dictionary order.
			var sortedLeagueIds = leagues.Keys.OrderBy(x => x[x.Length - 1]);
			foreach (var leagueId in sortedLeagueIds)
			{
				// Leagues beyond the slot count are skipped, and slots beyond the league count are
				// left as they were.
				if (index >= leagueInfo.Length)
					break;

				leagueInfo[index].UpdateView(leagues[leagueId], leagueId == clientLeagueId, activeLeagues.Contains(leagueId));
				++index;
			}
		}
		
		public void OnGlobalLeaderboardPressed()
		{
			Core.GlobalEventDispatcher.DispatchEvent("CLAN_COMP_OPEN_LEADERBOARD_PRESSED", null);
		}
	}
}
