/*
 * Handles a tap on a clan building. With the clan feature off, it shows a coming-soon popup. When
 * clans are unlocked it routes by the building's group: the clubhouse opens the clan view, and the
 * racetrack opens the competition when competitions are enabled and a clan proxy exists, showing a
 * join-clan or coming-soon popup otherwise. Every path calls Complete within OnEnter.
 */
using UnityEngine;
using Kitty.Utils;
using gs;
using gs.data;
using Core;
using Kitty;
using Kitty.Social;
using Kitty.Services;
using Kitty.Social.Clans;
using Kitty.DataModel;
using Kitty.GameStates.World;
using Kitty.GameStates.World.Actions;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using Kitty.DataModel.Buildings;


namespace Kitty.GameStates.World.Actions
{
    public class ManageClanBuildingAction : ManageBuildingAction
    {
        public ManageClanBuildingAction()
        {
        }
        
        public override void OnEnter()
        {
            base.OnEnter();

            if (!SocialGate.ClanFeatureEnabled)
            {
                ShowComingSoon();
                Complete();
                return;
            }

            // If clans are enabled but not unlocked, or the group id matches neither case, nothing
            // is shown and the action just completes.
            if (SocialGate.ClanFeatureUnlocked)
            {
                switch (building.Model.GroupId)
                {
                case "clubhouse":
                    WorldUI.Instance.ShowClanVH(Kitty.Social.ClanVH.ClanVHStates.Clan, 0);
                    break;

                case "racetrack":
                    if (SocialGate.ClanCompFeatureEnabled)
                    {
                        // A null clan proxy leads to the join-clan popup instead of the
                        // competition.
                        var cc = ClientClanManager.ClientClanProxy();
                        if (cc != null)
                        {
                            WorldUI.Instance.OnCompetitionButtonClicked();
                        }
                        else
                        {
                            ShowJoinClan();
                        }
                    }
                    else
                    {
                        ShowComingSoon();
                    }
                    break;
                }
            }

            Complete();

            return;
        }

        private void ShowComingSoon()
        {
            ShowInvalidActionPopup("coming-soon");
        }

        private void ShowJoinClan()
        {
            ShowInvalidActionPopup("join-clan-to-compete");
        }

        /// <summary>
        /// Every popup here uses the RegionLocked type anchored at the building, differing only in
        /// localized text.
        /// </summary>
        private void ShowInvalidActionPopup (string locTag)
        {
            var invalidActionParams = new InvalidActionParams
            {
                Type = InvalidActionType.RegionLocked,
                WorldAnchor = building.transform.position,
                FloatingText = Kitty.Utils.LocalizationUtils.Get(locTag)
            };

            WorldUI.Instance.InvalidActionManager.ShowInvalidAction(invalidActionParams);
        }
    }
}
