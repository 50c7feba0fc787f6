/*
 * Requests display, clan and player data for a list of user ids in one named op. It rewrites each
 * per-user entry of the reply in place, replacing raw JSON with DisplayInfo, local clan objects
 * and PlayerInfo, and then reports success with that same dictionary.
 */
using System.Collections.Generic;
using gs;
using gs.data;
using Kitty.AsyncTasks;
using Kitty.Social.Contacts;

namespace Kitty.Social.Requests
{
    public class GetCombinedUserInfoRequest : NamedAsyncOpTask
    {
        public const string DISPLAY_INFO_PATH   = "display";
        public const string CLAN_PATH           = "clan";
        public const string PLAYER_INFO_PATH   = "player";

        public GetCombinedUserInfoRequest(IList<object> userIds) : base("GetCombinedUserInfo", (Dictionary<string, object>)Data.Obj("ids", userIds))
        {
        }

        protected override void OnSuccessfulResponse(IDictionary<string, object> response)
        {
            // A null reply returns without calling Succeed, so nothing is reported from here.
            if(response == null)
            {
                return;
            }
            foreach(var result in response)
            {
                // Display data is read with Get, so every entry must carry a "display" section.
                Data.Set(result.Value, DISPLAY_INFO_PATH, DisplayInfo.FromJson(Data.Get<object>(result.Value, DISPLAY_INFO_PATH)));

                var clanInfo = Data.Opt<IDictionary<string, object>>(result.Value, CLAN_PATH);
                // The clan section is optional; an entry without one keeps no "clan" value.
                if(clanInfo != null)
                {
                    Data.Set(result.Value, CLAN_PATH, GS.Api.ClanManager.createLocal(clanInfo));
                }

                Data.Set(result.Value, PLAYER_INFO_PATH, PlayerInfo.FromJson(Data.Get<object>(result.Value, PLAYER_INFO_PATH)));
            }

            // Succeed receives the dictionary after it has been rewritten, so listeners get parsed
            // objects rather than raw JSON.
            Succeed(response);
        }
    }
}
