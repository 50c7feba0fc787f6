/*
 * A building type with no behaviour beyond what BaseBuilding provides.
 */
using gs;
using gs.data;
using Kitty.DataModel.Buildings;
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
