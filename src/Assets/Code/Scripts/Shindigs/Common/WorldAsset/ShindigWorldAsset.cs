/*
 * Root component of an event's world object. Init finds every touch point below it, including
 * inactive ones, gives OrdersTouchPoints the orders model, and forwards every interaction through
 * TouchPointTapped. Dispose detaches those handlers and disposes the OrdersTouchPoints, and skips
 * the touch points entirely if Init never ran.
 */
using System;

using UnityEngine;

using Core.AssetManager;
using Kitty.GameStates.World;
using Kitty.Shindigs.Common.WorldAsset;
using Kitty.Shindigs.Common.Orders;

namespace Kitty.Shindigs.Common.WorldAsset
{
	public class ShindigWorldAsset : MonoBehaviour, IDisposable
	{
		private ShindigTouchPoint[] touchPoints;

		public event EventHandler TouchPointTapped = delegate {};

		public void Init(ShindigOrdersModel ordersModel)
		{
			touchPoints = this.GetComponentsInChildren<ShindigTouchPoint>(true);

			foreach (var touchPoint in touchPoints)
			{
				if (touchPoint is Kitty.Shindigs.Custom.Christmas2017.WorldAsset.OrdersTouchPoint)
				{
					(touchPoint as Kitty.Shindigs.Custom.Christmas2017.WorldAsset.OrdersTouchPoint).Init(ordersModel);
				}

				touchPoint.Interacted += OnTouchPointInteracted;
			}
		}

		public void Dispose()
		{
			if (touchPoints != null)
			{
				foreach (var touchPoint in touchPoints)
				{
					touchPoint.Interacted -= OnTouchPointInteracted;

					if (touchPoint is Kitty.Shindigs.Custom.Christmas2017.WorldAsset.OrdersTouchPoint)
					{
						(touchPoint as Kitty.Shindigs.Custom.Christmas2017.WorldAsset.OrdersTouchPoint).Dispose();
					}
				}
			}

			touchPoints = null;
		}

		private void OnTouchPointInteracted(object sender, EventArgs e)
		{
			// The original touch point is passed on as sender, so listeners can branch on its
			// type.
			TouchPointTapped(sender, e);
		}
	}
}
