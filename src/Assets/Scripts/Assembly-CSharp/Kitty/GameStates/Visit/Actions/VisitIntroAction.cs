/*
 * Opening action of a visit: it points the camera at the building for the first active help
 * request, otherwise at the "frannysfarm" building, otherwise at the world origin, and completes
 * on the next frame.
 */
using Core;
using Kitty.GameStates.World;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using System;
using UnityEngine;
namespace Kitty.GameStates.Visit.Actions
{
	public class VisitIntroAction : VisitBaseAction
	{
		private const float ZOOM_DURATION = 1f;

		public VisitIntroAction() : base()
		{
		}

		public override void OnEnter()
		{
			base.OnEnter();
			BaseBuilding baseBuilding = null;
			float distance = 0f;
			if (this.Owner.ActiveHelpRequests != null && this.Owner.ActiveHelpRequests.Count > 0)
			{
				baseBuilding = SocialHelpManager.GetHelpBuilding(this.Owner.ActiveHelpRequests[0].Type);
				distance = WorldCamera.ActiveInstance.IntroStartDist;
			}
			// Covers both cases: no help requests, or a request type with no matching building.
			if (baseBuilding == null)
			{
				baseBuilding = BuildingManager.GetBuilding("frannysfarm");
				distance = WorldCamera.ActiveInstance.IntroStartDist;
			}
			Vector3 position = Vector3.zero;
			if (baseBuilding != null)
			{
				position = baseBuilding.gameObject.transform.position;
			}
			// Zero duration makes the focus instant; completion is put off by one frame through
			// DelayedCallController.
			WorldCamera.ActiveInstance.FocusOnTarget(position, distance, 0f);
            DelayedCallController.WaitForNextFrame(OnFocusComplete);
        }

		private void OnFocusComplete()
		{
			Complete();
		}
	}
}
