/*
 * Declares a building type that adds nothing to BaseBuilding.
 */
using Kitty.Events;
using Kitty.GameStates.World.Doobers;
using Kitty.Managers;
using UnityEngine;

namespace Kitty.GameStates.World.Buildings
{
	public class StaticBuilding : BaseBuilding
	{
	}
}
