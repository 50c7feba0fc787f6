/*
 * Declares a repeatable building type that adds no fields or behavior beyond what
 * BaseRepeatableBuilding provides.
 */
using System;
using Core.AsyncTasks;
using Kitty.DataModel;
using Kitty.DataModel.Buildings;
using Kitty.Events;
using Kitty.Managers;
using Kitty.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

namespace Kitty.GameStates.World.Buildings
{
	public class FenceBuilding : BaseRepeatableBuilding
	{

	}
}
