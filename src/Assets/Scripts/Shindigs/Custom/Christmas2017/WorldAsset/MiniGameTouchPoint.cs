/*
 * Touch point for the event minigame, with no behaviour beyond ShindigTouchPoint.
 */
using UnityEngine;
using Kitty.Managers;
using Kitty.Shindigs.Common.WorldAsset;

namespace Kitty.Shindigs.Custom.Christmas2017.WorldAsset
{
    public class MiniGameTouchPoint : ShindigTouchPoint
    {
    }
}
