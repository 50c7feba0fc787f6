/*
 * Touch point for the event prize track, with no behaviour beyond ShindigTouchPoint.
 */
using UnityEngine;
using Kitty.Shindigs.Common.WorldAsset;

namespace Kitty.Shindigs.Custom.Christmas2017.WorldAsset
{
    public class PrizeTrackTouchPoint : ShindigTouchPoint
    {
    }
}
