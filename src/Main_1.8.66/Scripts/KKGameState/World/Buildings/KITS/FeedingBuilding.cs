using gs;
using gs.data;
using Kitty.DataModel.Buildings;
using Kitty.DataModel.Placeable;
using Kitty.GameStates.World.Buildings.Decorations;
using UnityEngine;

namespace Kitty.GameStates.World.Buildings
{
	public class FeedingBuilding : BaseBuilding
	{
		public FeedingBuilding ()
		{
		}
	}
}
