using Core;
using Kitty.DataModel;
using Kitty.GameStates;
using static Kitty.GameStates.World.Cell;
using Kitty.Managers;
using UnityEngine;

namespace Kitty.DataModel
{
    // Model for CellTypes
    public class CellTypeModel
    {
    }
}
