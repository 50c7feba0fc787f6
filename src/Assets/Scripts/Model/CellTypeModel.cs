using ai;
using Core;
using Kitty.DataModel;
using Kitty.DropPhysics;
using Kitty.GameStates;
using Kitty.GameStates.NavigationGrid2D;
using Kitty.GameStates.Terrain;
using Kitty.GameStates.World.Cell;
using Kitty.Managers;
using UnityEngine;

namespace Kitty.DataModel
{
    // Model for CellTypes
    public class CellTypeModel
    {
    }
}
