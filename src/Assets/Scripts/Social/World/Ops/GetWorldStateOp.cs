/*
 * Fetches a contact's world state. Contacts backed by config are answered locally: the "npcTown"
 * asset is loaded, its NPCVisit gets order data from an NPCHelpGenerator seeded with the contact's
 * id, the result is its world state under "state", and the asset is unloaded. Other contacts go to
 * the "GetWorld" request with the contact's id. Server error codes 1 and 2 become typed
 * exceptions.
 */
using System.Collections.Generic;
using Core.AssetManager;
using gs;
using gs.data;
using Kitty.AsyncTasks;
using Kitty.Managers;
using Kitty.Services;
using Kitty.Social.Contacts;
using Kitty.Social.Help;
using Kitty.Social.World.Exceptions;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.Social.World.Ops {
    /// <summary>
    /// This gets the player's friend's world state.
    /// </summary>
    public class GetWorldStateOp : NamedAsyncOpTask {
        #region data

        private Contact contact;

        #endregion

        public GetWorldStateOp(Contact contact) : base("GetWorld", (Dictionary<string, object>)Data.Obj("id", contact.UserId)) {
            this.contact = contact;
        }

        protected override APIError MapErrorCode(object errorData) {
            // A response without an "error" value reads as 0 and falls through to the base
            // mapping.
            switch (Data.Opt(errorData, "error", 0)) {
                case 1:
                    return new InvalidUserException(errorData);
                case 2:
                    return new InvalidStateException(errorData);
                default:
                    return base.MapErrorCode(errorData);
            }
        }

        public override void StartTask() {
            if (contact.BackingNetwork == BackingNetwork.Config) {

                AssetManager.Instance.LoadAssetAsync("npcTown", delegate (AssetLoadProxy proxy) {
                    NPCVisit npc = AssetManager.Instance.Instantiate<NPCVisit>("npcTown");
                    var generator = new NPCHelpGenerator(contact.UserId);
                    
                    npc.InjectOrderData(generator.OrderData);

                    Succeed(new Dictionary<string, object> { { "state", npc.WorldStateData } });
                    // The asset is unloaded only after the world state has been passed to Succeed.
                    AssetManager.Instance.UnloadAssets(proxy.LoadId);
                });
				
            }
            else {
                base.StartTask();
            }
        }
    }
}
