/*
 * A BaseBuilding subclass that adds no behavior of its own.
 */
using Core;
using gs;
using Kitty.DataModel.Buildings;
using UnityEngine;

namespace Kitty.GameStates.World.Buildings
{
	public class CowPastureBuilding : BaseBuilding
	{
		public CowPastureBuilding()
		{
		}
	}
}
