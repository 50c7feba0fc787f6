/*
 * Guides the player to one social button on the HUD and finishes once the social hub opens. Start
 * reads the "social-feature" value from the command data, maps it to a UI object id and finds that
 * object. It then shows a dialog and a bouncing arrow on the object, limits input to its colliders
 * and subscribes to two hub events. Pressing the button removes the arrow, opening the hub
 * finishes the command, and Complete drops both subscriptions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core;
using gs;
using Kitty.Social;
using Kitty.GameStates.World;
using Kitty.GameStates.World.Actions;

namespace Kitty.Command
{
    public class FTUESocialForceHUDCommand:FtueArrowAndDialogBaseCommand, IEventHandler
    {
        private const string TARGET_SOCIAL_FEATURE = "social-feature";
        /// <summary>
        /// Only "friends" and "clans" have an entry; any other feature value fails the lookup in
        /// Start.
        /// </summary>
        private static Dictionary<string, string> FEATURE_TO_UI_OBJECT_ID = new Dictionary<string, string>
        {
            {
                "friends", "8d57e4aa-e190-4931-a161-c72385c9e790"
            },
            {
                "clans", "c525e94b-4d4f-4a91-8375-5d7598407db0"
            },
        };
        
        public FTUESocialForceHUDCommand()
        {
        }
        
        public override void Start()
        {
            base.Start();
            
            string socialFeature = gs.data.Data.Opt<string>(Data, TARGET_SOCIAL_FEATURE, null);
            
            // A missing or unknown feature logs and completes before anything is subscribed or
            // created, so no handler is left registered.
            if (socialFeature == null || !FEATURE_TO_UI_OBJECT_ID.ContainsKey(socialFeature))
            {
                logger.Error("Invalid target social feature {0}", socialFeature);
                Complete();
                return;
            }
            
            string socialHUDGameObjectId = FEATURE_TO_UI_OBJECT_ID[socialFeature];
            var socialIconObjectId = ObjectIdManager.FindGameObjectByObjectId(socialHUDGameObjectId);
            
            // This sometimes happens when the player quits the alliance.
            if (null == socialIconObjectId)
            {
                logger.Error("Invalid object id for social feature {0}", socialHUDGameObjectId);
                Complete();
                return;
            }

            CreateNarrativeDialog();
            CreateBouncingArrow(socialIconObjectId.transform, true);
            // Only colliders of the chosen HUD object stay clickable, which keeps the player on
            // that button.
            Action.WhitelistCollidersByObjectId(new List<string>{ socialHUDGameObjectId });

            GlobalEventDispatcher.Subscribe ("SOCIAL_HUB_BTN_PRESSED", this);
            GlobalEventDispatcher.Subscribe ("SOCIAL_HUB_OPENED", this);
        }
        
        public override void Complete()
        {
            GlobalEventDispatcher.Unsubscribe ("SOCIAL_HUB_OPENED", this);
            GlobalEventDispatcher.Unsubscribe ("SOCIAL_HUB_BTN_PRESSED", this);

            base.Complete();
        }
        
        /// <summary>
        /// The button press only removes the arrow and the command stays active. The hub-opened
        /// event switches to the friends tab whichever feature was targeted, then completes.
        /// </summary>
        public void HandleEvent(string eventType, object eventData)
        {
            switch (eventType)
            {
                case "SOCIAL_HUB_OPENED":
                {
                    var socialVh = WorldUI.Instance.SocialVH;
                    if (socialVh.TabContainer.CurrentTab != SocialVH.FRIENDS_TAB)
                    {
                        socialVh.TabContainer.SelectTab(SocialVH.FRIENDS_TAB, true);
                    }

                    Complete();
                    break;
                }
                case "SOCIAL_HUB_BTN_PRESSED":
                {
                    DestroyBouncingArrow();
                    break;
                }
            }
        }
    }
}
