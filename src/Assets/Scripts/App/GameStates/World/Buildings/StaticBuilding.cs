using Core.DependencyInjection;
using Core.HotKeys;
using DataModel;
using Kitty.Events;
using Kitty.GameStates.World.Doobers;
using Kitty.Managers;
using Kitty.Util.Extensions;
using UnityEngine;

namespace Kitty.GameStates.World.Buildings
{
	public class StaticBuilding : BaseBuilding
	{
	}
}
