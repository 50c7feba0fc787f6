/*
 * Base for competition server operations. On error it maps the payload's "error" code to a
 * competition exception. On success it caches any clan in the response, lets the base report
 * success, and then calls GS.Api.Update.
 */
using Kitty.AsyncTasks;
using gs;
using System.Collections.Generic;
using Kitty.Social.Competitions.Exceptions;
using gs.clan;
using Kitty.Social.Clans;

namespace Kitty.Social.Competitions.Ops
{
    public abstract class CompetitionOp : NamedAsyncOpTask
    {
        // opPath to updated clan if such exists
        private const string RESPONSE_CLAN_PATH = "clan";

        public Clan UpdatedClan { get; private set; }

        protected CompetitionOp(string opId, IDictionary<string, object> requestData=null) : base(opId, requestData)
        {
        }

        protected override APIError MapErrorCode(object errorData)
        {
            // Reads the integer under "error". When ErrorCodes has no exception for that code, the
            // base class mapping is used instead.
            return ErrorCodes.MapErrorCode(gs.data.Data.Opt<int>(errorData, "error"), errorData) ?? base.MapErrorCode(errorData);
        }

        protected override void OnSuccessfulResponse(IDictionary<string, object> response)
        {
            try
            {
            	// Clan parsing sits inside the try, so a malformed clan turns the whole reply into
            	// a failure and skips the base success path.
            	if(gs.data.Data.Has<IDictionary<string, object>>(response, RESPONSE_CLAN_PATH))
            	{
					UpdatedClan = ClientClanManager.CacheClan(
					                    GS.Api.ClanManager.createLocal(
					                        gs.data.Data.Get<IDictionary<string, object>>(response, RESPONSE_CLAN_PATH))).Clan;
            	}
            }
            catch(System.Exception e)
            {
                OnFailedResponse(new APIError(e.Message));
                return;
            }
            
            // Base success runs before GS.Api.Update, and both run only when clan handling did not
            // throw.
            base.OnSuccessfulResponse(response);
            GS.Api.Update();
        }
    }
}
