/*
 * Collects active help requests for friends, clan members and NPC contacts in a fixed order.
 * StartTask fetches the friend list, the completion handler splits NPCs from players, and
 * GetRequests adds clan members. It then sends one "GetActiveHelpRequests" server op for the
 * player ids. When the server answers, requests for NPCs are generated locally and merged into the
 * response before Succeed. The userIds and npcUserIds lists are shared across these steps, so each
 * instance is meant for a single run. Dispose unhooks the handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.AsyncTasks;
using Kitty.AsyncTasks;
using Kitty.Managers;
using Kitty.Social.Contacts;
using gs;
using gs.data;

namespace Kitty.Social.Help.Ops
{
    /// <summary>
    /// Gets a list of help requests created by friends, NPCs and members of the current clan
    /// </summary>
    public class GetAllActiveHelpRequestsOp : AsyncOpTask, IDisposable
    {
        /// <summary>
        /// Player ids sent to the server, made unique before sending.
        /// </summary>
        private List<string>                userIds    = new List<string>();
        /// <summary>
        /// Ids of NPC contacts, whose requests are generated locally rather than fetched.
        /// </summary>
        private List<string>                npcUserIds = new List<string>();
        private IFriendListRequest          friendListRequest;
        private NamedAsyncOpTask            getActiveHelpRequestsGSOp;


        public APIError ErrorResult {get; private set;}
        
        
        public GetAllActiveHelpRequestsOp()
        {
        }


        /// <summary>
        /// Unsubscribes from both inner tasks and drops them, so late callbacks no longer reach
        /// this op.
        /// </summary>
        public void Dispose()
        {
            if(friendListRequest != null)
            {
                friendListRequest.TaskCompleted -= OnFriendsListRequestComplete;
                friendListRequest.TaskError     -= OnFriendsListRequestError;
                friendListRequest               = null;
            }
            
            if(getActiveHelpRequestsGSOp != null)
            {
                getActiveHelpRequestsGSOp.OperationSucceeded -= OnGSHelpRequestSuccessfulResponse;
                getActiveHelpRequestsGSOp.OperationFailed    -= OnGSHelpRequestFailedResponse;
                getActiveHelpRequestsGSOp                    = null;
            }
        }


        public override void StartTask()
        {
            friendListRequest = ContactsManager.CreateGetFriendsListRequest(false);
            friendListRequest.TaskCompleted += OnFriendsListRequestComplete;
            friendListRequest.TaskError     += OnFriendsListRequestError;
            friendListRequest.StartTask();
        }


        /// <summary>
        /// Contacts backed by the Config network are treated as NPCs; all other contacts are
        /// players.
        /// </summary>
        private void OnFriendsListRequestComplete(IAsyncTask task)
        {
            List<string> playerUserIds = new List<string>();
            
            foreach(Contact contact in friendListRequest.Friends)
            {
                if(contact.BackingNetwork == BackingNetwork.Config)
                {
                    npcUserIds.Add(contact.UserId);
                }
                else
                {
                    playerUserIds.Add(contact.UserId);
                }
            }

            // A value of -1 keeps every friend. A value of n >= 0 shuffles the friends by random
            // keys and takes n; for example, 10 friends with a limit of 3 gives 3 random friends,
            // and 0 gives none.
            int numFriendRequests = GlobalsManager.Opt<int>("social-help-num-friend-requests", -1);
            
            if(numFriendRequests >= 0)
            {
                Random rng = new Random();
                userIds.AddRange(playerUserIds.OrderBy(x => rng.Next()).Take(numFriendRequests));
            }
            else
            {
                userIds.AddRange(playerUserIds);
            }

            GetRequests();
        }


        /// <summary>
        /// A failed friend-list fetch does not fail the op. It carries on with clan members only
        /// and no NPCs.
        /// </summary>
        private void OnFriendsListRequestError(IAsyncTask task)
        {
            GetRequests();
        }


        private void GetRequests()
        {
            // Adds clan members other than the local player, capped the same way by a separate
            // setting. Without a clan, only friends are sent.
            if(GS.Api.ClanManager.currentClan != null)
            {
                string myId = ServerIdentityManager.ClientIdentity;
                var playerIds = GS.Api.ClanManager.currentClan.players.Select(kvp => kvp.Key).Where(id => id != myId);

                int numClanRequests = GlobalsManager.Opt<int>("social-help-num-clan-requests", -1);

                if(numClanRequests >= 0)
                {
                    Random rng = new Random();
                    userIds.AddRange(playerIds.OrderBy(x => rng.Next()).Take(numClanRequests));
                }
                else
                {
                    userIds.AddRange(playerIds);
                }
            }

            // Removes repeats, so a friend who is also a clan member is sent once. The final count
            // can therefore be below the two limits added together.
            userIds = userIds.Distinct().ToList();
            
            IDictionary<string, object> requestData = new Dictionary<string, object>
            {
                {"numRandom", GlobalsManager.Get<int>("social-help-num-random-requests")},
                {"userIds", userIds}
            };
            
            getActiveHelpRequestsGSOp = new NamedAsyncOpTask("GetActiveHelpRequests", requestData);
            getActiveHelpRequestsGSOp.OperationSucceeded += OnGSHelpRequestSuccessfulResponse;
            getActiveHelpRequestsGSOp.OperationFailed    += OnGSHelpRequestFailedResponse;
            getActiveHelpRequestsGSOp.StartTask();
        }


        private void OnGSHelpRequestSuccessfulResponse(IDictionary<string, object> response)
        {
            // Makes sure the response has a requests dictionary, so NPC requests can be added even
            // when the server returned none.
            if(!Data.Has(response, "requests"))
            {
                response["requests"] = new Dictionary<string, object>();
            }

            // The cast expects the server's requests to be a Dictionary<string, object>.
            var requests = (Dictionary<string, object>)response["requests"];

            foreach(string userId in npcUserIds)
            {
                NPCHelpGenerator generator = new NPCHelpGenerator(userId);

                if(!generator.IsCompleted)
                {
                    // Only NPCs whose generated request is not completed are included.
                    // Dictionary.Add throws if the response already has an entry keyed by that NPC
                    // id.
                    requests.Add(userId, generator.RequestData);
                }
            }

            Succeed(response);
        }

        
        private void OnGSHelpRequestFailedResponse(APIError error)
        {
            Fail(error);
        }
    }
}
