using System;
using Kitty.UI.State;
using UnityEngine;

namespace Kitty.UI.Toaster
{
	/// <summary>A daily quest notice in the state "state_id" (how many of the day's tasks are complete); a tap runs "on_tap_callback".</summary>
	public class DailyQuestToaster : BaseToaster
	{
		[SerializeField] private UIStateController stateController;

		public override string ToasterType
		{
			get { return ToasterTypes.DAILYQUEST; }
		}

		public override void Init(Core.PropertyContainer data)
		{
			base.Init(data);
			string stateId;
			if (stateController != null && data.TryGet<string>("state_id", out stateId) && stateController.HasState(stateId))
			{
				stateController.ChangeState(stateId);
			}
		}

		protected override void OnPress(bool isPressed)
		{
			if (!isPressed && Data != null && Data.ContainsKey("on_tap_callback"))
			{
				Action onTap = Data.Get<Action>("on_tap_callback");
				if (onTap != null)
				{
					onTap();
				}
			}
			base.OnPress(isPressed);
		}
	}
}
