/*
 * Builds a friend list from the "npcs" array in KittyDataManager.Config, keeping only entries
 * whose NPCFriendDef marks them as friends. The work is synchronous, and the task completes inside
 * StartTask.
 */
using Core.AsyncTasks;
using System.Collections.Generic;
using gs;
using Kitty.Social.Contacts;
using Kitty.DataModel.Social;
using Kitty.Managers;

namespace Kitty.Social.Requests
{
    public class NPCFriendsRequest : AsyncTask, IFriendListRequest
    {
        public NPCFriendsRequest() : base(null)
        {
        }

        #region IFriendListRequest
        public ICollection<Contact> Friends { get; private set; }
        #endregion

        #region IErrorRequest
        public APIError ErrorResult { get; private set; }
        #endregion

        #region AsyncTask
        public override void StartTask()
        {
            var npcsRaw = Core.GSUtils.OptArray(KittyDataManager.Config, "npcs", x => x);
            // With no "npcs" array the task still completes, with an empty friend list rather than
            // an error.
            if (npcsRaw == null)
            {
                Friends = new List<Contact>();
                Complete();
                return;
            }

            Friends = new List<Contact>();
            foreach (var raw in npcsRaw)
            {
                var npc = new NPCFriendDef(raw);
                if(npc.IsFriend)
                {
                    // NPC contacts use BackingNetwork.Unknown.
                    Friends.Add(new Contact(npc.UserId, BackingNetwork.Unknown));
                }
            }
            Complete();
        }
        #endregion
    }
}
