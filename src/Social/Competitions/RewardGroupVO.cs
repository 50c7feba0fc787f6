/*
 * One reward tier: its unlock flag, league id, score threshold and entries, with helpers that find
 * the selected entry.
 */
using System;
using System.Linq;

namespace Kitty.Social.Competitions
{
	public class RewardGroupVO
	{
		public bool unlocked;
		public string unlockedLeagueId;
		public int requiredScore;
		public RewardEntryVO[] entries;

		public bool EntrySelected { get { return entries.Any(x => x.IsSelected); } }
		public int SelectedEntryIndex
		{
			get
			{
				for(int i = 0; i < entries.Length; ++i)
				{
					if(entries[i].IsSelected)
					{
						return i;
					}
				}
				// Returns the first selected entry's index, or -1 when none is selected.
				return -1;
			}
		}

		public RewardEntryVO SelectedEntry
		{
			get
			{
				int index = SelectedEntryIndex;
				if(index > -1)	return entries[index];
				else			return null;
			}
		}

		public void SelectEntry(string entryGuid)
		{
			foreach( RewardEntryVO entryVO in entries)
			{
				// An unknown Guid leaves every entry unselected.
				entryVO.IsSelected = (entryVO.Guid == entryGuid);
			}
		}
	}
}
