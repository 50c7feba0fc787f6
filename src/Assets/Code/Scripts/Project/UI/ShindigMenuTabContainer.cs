/*
 * Tab container and tab types for the event menu that add nothing to their bases but give them
 * their own types.
 */
using UnityEngine;
using Kitty.UI.Tab;
using Kitty.UI;
using Kitty.DataModel;
using Kitty.GameStates;
using Kitty.GameStates.World.Actions;
using Kitty.GameStates.World;
using Kitty.Shindigs.Common;
using Core;

namespace Kitty.Shindigs.Common.UI
{
	public class ShindigMenuTabContainer : BaseTabContainer {}

	public class ShindigMenuTab : BaseTab {}
}
