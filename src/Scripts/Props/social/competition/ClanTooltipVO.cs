/*
 * Pairs a clan id with a badge position; both are set only in the constructor.
 */
using UnityEngine;

namespace Kitty.Social.Competitions
{
    public class ClanTooltipVO
    {
        public ClanTooltipVO(string clanId , Vector3 badgePosition )
        {
            ClanId = clanId;
            BadgePosition = badgePosition;
        }

        public string ClanId { get; private set; }
        public Vector3 BadgePosition { get; private set;}
    }
}
