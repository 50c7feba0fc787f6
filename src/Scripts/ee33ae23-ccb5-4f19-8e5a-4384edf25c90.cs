/*
 * Bit flags for eight neighbor directions, one bit each, running counterclockwise from East at bit
 * 0, so they combine with OR.
 */
using System;

using Kitty.DataModel.Buildings;

namespace Kitty.DataModel.Terrain
{
    // Possible values for organizing neighbors.
    [Flags]
    public enum NeighborFlags
    {
        None      = 0,
        East      = (1 << 0),
        Northeast = (1 << 1),
        North     = (1 << 2),
        Northwest = (1 << 3),
        West      = (1 << 4),
        Southwest = (1 << 5),
        South     = (1 << 6),
        Southeast = (1 << 7),
        /// <summary>
        /// All is 0xFF, or 255, with all eight bits set.
        /// </summary>
        All       = (East | Northeast | North | Northwest | West | Southwest | South | Southeast)
    }
}
