/*
 * Sets up the landing screen: on Awake it fills the "WorldSelect" popup with every name from
 * WorldManager.WorldNames, sets its value to "default" and shows the bundle version. Clicking play
 * sends the chosen world name under the "worldName" key with ENTER_WORLD_EVENT, which LandingState
 * answers by changing to the "World" state with those same parameters.
 */
using System.Collections.Generic;
using Core;
using Kitty.Managers;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.GameStates.Landing
{
    public class LandingContainer : BaseGameStateContainer
    {
        private Transform cachedTransform;

        private UIPopupList worldSelectPopupList;

        public LandingContainer()
            : base()
        {

        }

        private void Awake()
        {
            cachedTransform = transform;

            worldSelectPopupList = GameObjectUtils.FindChildComponent<UIPopupList>(cachedTransform, "WorldSelect");
            List<string> worldNames = WorldManager.WorldNames;
            foreach (string worldName in worldNames)
            {
                worldSelectPopupList.AddItem(worldName);
            }

            worldSelectPopupList.Set("default", true);
			// Display message if environment instance could not be found
			if (Environment.Instance == null)
			{
                GameObjectUtils.FindChildComponent<UILabel>(transform, "BundleLabel").text = string.Format("Bundle Version: Missing");
			} 
			else
			{
                GameObjectUtils.FindChildComponent<UILabel>(transform, "BundleLabel").text = string.Format("Bundle Version: {0}", Environment.Instance.BundleVersion);
			}

        }

        public void OnPlayClicked()
        {
            // Reads the popup's current value, which the user may have changed from the "default"
            // set in Awake.
            string selectedWorldName = worldSelectPopupList.value;

            PropertyContainer stateParams = new PropertyContainer(new[] { "worldName", selectedWorldName });

            DispatchEvent(LandingState.ENTER_WORLD_EVENT, stateParams);
        }
    }
}
