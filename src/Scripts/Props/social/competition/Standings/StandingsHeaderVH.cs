/*
 * Shows a standings header whose title is localized from the id at its index.
 */
using Kitty.Utils;
using TMPro;
using UnityEngine;

namespace Kitty.Social
{
    public class StandingsHeaderVH : BaseSocialVH
    {
        [SerializeField]
        private TextMeshPro headerTitle;

        private int index;

        [SerializeField]
        private string[] standingsLocIds;

        public int Index
        {
            get
            {
                return index;
            }
            set
            {
                index = value;
                // An index outside the array leaves the current title text unchanged.
                if (index > -1 && index < standingsLocIds.Length)
                    headerTitle.text = LocalizationUtils.Get(standingsLocIds[index]);
            }
        }

    }
}
