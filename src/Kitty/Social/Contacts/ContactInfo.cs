using System.Collections.Generic;
using Kitty.DataModel.Social;

namespace Kitty.Social.Contacts
{
    /// <summary>
    /// What is known about a contact: how to show them (DisplayInfo: name and image), their game (PlayerInfo: city
    /// name and level) and their clan's id (null when they have none). Players' info comes from the server
    /// (GetCombinedUserInfo); an NPC friend's from its definition in the config ("npcs").
    /// </summary>
    public class ContactInfo
    {
        private const string DISPLAY_INFO_PATH = "display";
        private const string PLAYER_INFO_PATH = "player";
        private const string CLAN_ID_PATH = "clanid";

        public DisplayInfo DisplayInfo { get; set; }

        public PlayerInfo PlayerInfo { get; set; }

        public string ClanId { get; set; }

        /// <summary>The info of the NPC friend userId from its config definition, or null when there is none.</summary>
        public static ContactInfo FromNPCDef(string userId)
        {
            NPCFriendDef def = NPCFriendDef.GetDef(userId);
            if (def == null)
            {
                return null;
            }
            return new ContactInfo
            {
                DisplayInfo = new DisplayInfo
                {
                    Name = def.FriendName,
                    ImageUri = def.IconId,
                    ImageAssetId = def.IconId
                },
                PlayerInfo = new PlayerInfo
                {
                    CityName = def.WorldName,
                    PlayerLevel = def.Level
                }
            };
        }

        public object ToJson()
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            result.Add(DISPLAY_INFO_PATH, DisplayInfo != null ? DisplayInfo.ToJson() : null);
            result.Add(PLAYER_INFO_PATH, PlayerInfo != null ? PlayerInfo.ToJson() : null);
            result.Add(CLAN_ID_PATH, ClanId);
            return result;
        }
    }
}
