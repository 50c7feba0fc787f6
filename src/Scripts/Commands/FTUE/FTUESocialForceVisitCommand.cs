/*
 * Forces the player to visit one friend from the friends list during the tutorial. Start checks
 * four things in order: the target user id, that the friends tab controller is the one shown, that
 * the friend has a list entry, and that a good id and quantity were given. Any failure logs and
 * completes. On success it tops up the good in the inventory and seeds that friend's NPC help with
 * the good and quantity. It then points an arrow at the entry and leaves only that entry's
 * colliders enabled, completing on the first "ON_VISIT" event.
 */
using gs;
using System;
using Kitty.Command;
using UnityEngine;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.Social;
using Kitty.Social.Help;
using Kitty.GameStates.World.UI.Social.Friends;
using Core;
using Kitty.GameStates.World.Actions;
using Kitty.GameStates.World;

namespace Kitty.Command
{
    public class FTUESocialForceVisitCommand : FtueArrowAndDialogBaseCommand, IEventHandler
    {
        private const string TARGET_USER_ID = "target-user-id";
        private const string GOOD_ID = "good-id";
        private const string GOOD_QUANTITY = "good-quantity";

        public FTUESocialForceVisitCommand()
        {
        }
        
        public override void Start()
        {
            base.Start();
            
            var targetUserId = gs.data.Data.Opt<string>(Data, TARGET_USER_ID, null);
            if (String.IsNullOrEmpty(targetUserId))
            {
                logger.Error("Invalid user id {0}", targetUserId);
                Complete();
                return;
            }

            var socialInstance = WorldUI.Instance.SocialVH;
            // The cast assumes the friends tab slot holds a FriendsListUC, and the check below
            // needs it to be the active controller.
            var tab_controller = (FriendsListUC)socialInstance.uiControllers[SocialVH.FRIENDS_TAB];

            if (tab_controller != socialInstance.CurrentUIController)
            {
                logger.Error("Friends list is not active");
                Complete();
                return;
            }

            var targetEntryController = tab_controller.GetFriendController(targetUserId);

            if (targetEntryController == null)
            {
                logger.Error("No friend entry found in the FriendsList for {0}}", targetUserId);
                Complete();
                return;
            }

            var goodId = gs.data.Data.Opt<string>(Data, GOOD_ID, null);
            // -1 is the default when the key is absent, and only that exact value is rejected
            // below, so zero or other negative quantities pass.
            var goodQuantity = gs.data.Data.Opt<long>(Data, GOOD_QUANTITY, -1L);

            if (String.IsNullOrEmpty(goodId) || goodQuantity == -1L)
            {
                logger.Error("Invalid good information");
                Complete();
                return;
            }

            IDeltaContext ctx;
            // The full quantity is added, not the shortfall: holding 3 of a required 5 adds 5 and
            // leaves 8. A null delta context is skipped.
            if (!InventoryManager.HasAtleast(goodId, goodQuantity))
            {
                ctx = InventoryManager.AddInventoryItem(goodId, goodQuantity);
                
                if (ctx != null)
                {
                    ctx.Apply();
                }
            }
            
            var helpGenerator = new NPCHelpGenerator(targetUserId);

            // The quantity is narrowed to int here, so values beyond int range do not keep their
            // value.
            helpGenerator.OverrideHelpData(goodId, (int)goodQuantity);

            CreateNarrativeDialog();
            CreateBouncingArrow(targetEntryController.transform, true);

            // First disable all colliders
            Action.DisableAllColliders();
            // The order matters: re-enabling these after the global disable leaves every collider
            // under the friend entry, including its visit button, as the only ones active.
            var visitButtons = targetEntryController.GetComponentsInChildren<Collider>();

            // Then enable the colliders of the friend entry
            foreach (var collider in visitButtons)
            {
                collider.enabled = true;
            }

            GlobalEventDispatcher.Subscribe("ON_VISIT", this);
        }
        
        public override void Complete()
        {
            GlobalEventDispatcher.Unsubscribe("ON_VISIT", this);

            base.Complete();
        }
        
        public void HandleEvent(string eventType, object eventData)
        {
            switch (eventType)
            {
                case "ON_VISIT":
                {
                    Complete();
                    break;
                }
            }
        }
    }
}
