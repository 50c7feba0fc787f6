using UnityEngine;
using Kitty.UI.Tab;
using Kitty.UI;
using Kitty.UI.ButtonExtensions;
using Kitty.Store;
using Kitty.DataModel;
using Kitty.Shindigs.Custom.Christmas2017.MiniGame;
using Kitty.GameStates;
using Kitty.GameStates.World.Actions;
using Kitty.GameStates.World;
using Kitty.Shindigs.Common;
using Core;
using Kitty.OAM;
using Kitty.Analytics.Segmentation.SegmentType;
using Spine.Unity;

namespace Kitty.Shindigs.Common.UI
{
	public class ShindigMenuTabContainer : BaseTabContainer {}

	public class ShindigMenuTab : BaseTab {}
}
