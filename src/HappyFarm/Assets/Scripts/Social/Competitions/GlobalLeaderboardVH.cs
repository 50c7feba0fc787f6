/*
 * Shows a ten-row clan leaderboard popup inside a scroll view. Show registers the panels,
 * activates the object, clones row views from a hidden template as needed, fills each row from the
 * leaderboard, then lays out the rows and resets the scroll. The cloned rows are kept in a list
 * and reused on later calls. Hide and OnDismiss unregister the panels and deactivate the object,
 * and OnDestroy also drops the cached rows.
 */
using System.Collections.Generic;
using Kitty.Social.Competitions;
using UnityEngine;

namespace Kitty.Social {

	public class GlobalLeaderboardVH : BaseSocialVH {

        public const string ASSET_ID = "SocialCompetition_GlobalLeaderboardPopup";

        public const int NUM_ENTRIES = 10;
        
        [SerializeField]
		private UIScrollView scrollView;

		[SerializeField]
		private UILayout layout;

		[SerializeField]
		private GlobalLeaderboardEntry entryTemplate;

		/// <summary>
		/// Filled up to NUM_ENTRIES on the first Show and reused afterwards, so later calls only
		/// refresh existing rows.
		/// </summary>
		private List<GlobalLeaderboardEntry> entries = new List<GlobalLeaderboardEntry>();
		
		void OnDestroy()
		{
			UnregisterPanels();
            entries.Clear();
        }

		public void Show(Leaderboard leaderboard, string clientClanId)
		{
			RegisterPanels();
			if (gameObject.activeSelf == false)
				gameObject.SetActive(true);

			// Clones made below copy this inactive state from the template.
			entryTemplate.gameObject.SetActive(false);
            
			for (int i = 0; i < NUM_ENTRIES; i++)
			{
				if (i >= entries.Count)
				{
					var newEntry = (GameObject.Instantiate(entryTemplate) as GlobalLeaderboardEntry).GetComponent<GlobalLeaderboardEntry>();
					// Passing false keeps the template's local position and scale under the same
					// parent.
					newEntry.transform.SetParent(entryTemplate.transform.parent, false);
					
					entries.Add(newEntry);
				}
				
                Leaderboard.Entry leaderboardEntry = null;
                bool isClientClan = false;

				// Rows past the leaderboard's length get a null entry; with 4 entries, rows 4 to 9
				// receive null.
				if (i < leaderboard.Entries.Length)
				{
                    leaderboardEntry = leaderboard.Entries[i];
                    isClientClan = (leaderboardEntry.ClanId == clientClanId);
                }

                entries[i].UpdateView(i, leaderboardEntry, isClientClan);
			}

			// Runs after every row is updated so the layout sees final contents, then the scroll
			// returns to its start.
			layout.Reposition();
			scrollView.ResetPosition();
		}

		public void Hide()
		{
			UnregisterPanels();
			if (gameObject.activeSelf)
				gameObject.SetActive(false);
		}

		public void OnDismiss()
		{
			Hide();
		}
	}
}
