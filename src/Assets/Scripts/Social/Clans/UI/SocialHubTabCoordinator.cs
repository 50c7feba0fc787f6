/*
 * Chooses which row of top tabs the social hub shows for a given hub state. Two lookup tables turn
 * a hub state into a tab layout state name, and that name into an index into topTabContainers.
 * UpdateTabLayout switches the layout controller to that state, selects tab 0 of the matching
 * container and returns it. Init prepares every container with the clan tab click event and tab 0,
 * and Dispose releases them.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Kitty.UI.State;
using Kitty.Utils;

namespace Kitty.Social
{   
    public class SocialHubTabCoordinator : MonoBehaviour
    {
        [SerializeField]
        private List<SocialHubTabContainer> topTabContainers;

        [SerializeField]
        private UIStateController tabLayoutUC; 

        Dictionary<ClanVH.ClanVHStates, string> HubStateToTabState = new Dictionary<ClanVH.ClanVHStates, string>{ 
                { ClanVH.ClanVHStates.Clan, "GuildsTabs" },
                { ClanVH.ClanVHStates.ClanInfo, "GuildInfoTabs" }
        };

        Dictionary<string, int> TabStateToTabContainer = new Dictionary<string, int> 
        {
                { "GuildsTabs", 0 },
                { "GuildInfoTabs", 1 },
        };

        public const string GUILDS_TABS = "GuildsTabs";
        public const string GUILD_INFO_TABS = "GuildInfoTabs";
        public void Init()
        {
            foreach (var tabContainer in topTabContainers)
            {
                tabContainer.Init("CLAN_TAB_CLICKED", 0);
            }
        }

        public void Dispose()
        {
            foreach (var tabContainer in topTabContainers)
            {
                tabContainer.Dispose();
            }
        }

        public SocialHubTabContainer UpdateTabLayout(ClanVH.ClanVHStates hubState)
        {
            // Hub states outside the two mapped ones return null without touching the layout.
            if (!HubStateToTabState.ContainsKey(hubState)) {
                 return null;
            }

            var tabState = HubStateToTabState[hubState];

            if (TabStateToTabContainer.ContainsKey(tabState)) {
                tabLayoutUC.ChangeState(tabState); 

                var tabLayout = TabStateToTabContainer[tabState];
                // An index past the configured containers returns null, even though the layout
                // state has already changed.
                if (tabLayout < topTabContainers.Count) {
                    topTabContainers[tabLayout].SelectDefault(0);
                    return topTabContainers[tabLayout];
                }
            }

            return null;
        }
    }

}
