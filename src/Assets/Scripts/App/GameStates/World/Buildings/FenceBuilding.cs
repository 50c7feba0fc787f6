using System;
using Core.AsyncTasks;
using Core.DependencyInjection;
using Core.HotKeys;
using Core.StateControl;
using Core.Util;
using DataModel;
using Kitty.Battles;
using Kitty.DataModel;
using Kitty.DataModel.Buildings;
using Kitty.Events;
using Kitty.GameStates.Battle;
using Kitty.GameStates.Battle.BattleAlgorithms;
using Kitty.Managers;
using Kitty.UI;
using Kitty.UI.Renderer;
using Kitty.Util.Extensions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

namespace Kitty.GameStates.World.Buildings
{
	public class FenceBuilding : BaseRepeatableBuilding
	{

	}
}
