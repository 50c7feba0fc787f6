/*
 * Checks at start whether this device model appears on a blacklist read from the game config. Each
 * config entry is matched as a substring of SystemInfo.deviceModel. On the first match a
 * two-button popup is queued, and the task returns without completing. Either button quits the
 * application; the call-to-action button first opens the more-games page from globals, or the
 * default page. With no list, an empty list or no match, the task completes at once.
 */
using Core.AsyncTasks;
using gs.data;
using UnityEngine;
using System.Collections.Generic;

namespace Kitty
{
	namespace AsyncTasks
	{
		public class DeviceBlacklistCheckAsyncTask : AsyncTask
		{
			public const string DEVICE_BLACKLIST_KEY = "deviceblacklist";
			public const string DEFAULT_GAME_PAGE = "http://www.games-publisher.example/#games";

			public DeviceBlacklistCheckAsyncTask() 
				: base(null)
			{
			}

			public override void StartTask()
			{
				List<object> deviceBlackList = Kitty.Managers.KittyDataManager.Config.Opt<List<object>>(DEVICE_BLACKLIST_KEY, null);

                if (deviceBlackList != null
                    && deviceBlackList.Count > 0)
                {
					foreach (object deviceItem in deviceBlackList)
					{
						string model = (string)deviceItem;

						string deviceModel = SystemInfo.deviceModel;
						// Contains is case-sensitive, so an entry matches only when its casing is
						// exactly that of the reported model.
						if (deviceModel.Contains(model))
						{								
							Kitty.Managers.PopupManager.Queue.Push(
							"generic",
							OnQuitButtonClicked, // close
							OnCtaButtonClicked, // cta
							new Core.PropertyContainer(
							new object[]
							{
								"numButtons", 2,
								"closeOnVeilClick", false,
								"hideCloseButton", true,
								"titleText", Kitty.Utils.LocalizationUtils.Get("device-not-supported-title"),
								"bodyText", Kitty.Utils.LocalizationUtils.Get("device-not-supported-body"),
								"button1Style", Kitty.UI.Popup.GenericPopup.ButtonStyle.Negative,
								"button1Text", Kitty.Utils.LocalizationUtils.Get("quit"),
								"button2Style", Kitty.UI.Popup.GenericPopup.ButtonStyle.Blue,
								"button2Text", Kitty.Utils.LocalizationUtils.Get("more-games")
							}), "");
							return;
						}
					}
				}

					Complete();
			}
			
			private void OnCtaButtonClicked(Kitty.UI.Popup.BasePopup popup)
			{	
				Application.OpenURL(Kitty.Managers.GlobalsManager.Opt<string>("url-velvovik-game-page-android", DeviceBlacklistCheckAsyncTask.DEFAULT_GAME_PAGE));
				Quit();
			}
			
			private void OnQuitButtonClicked(Kitty.UI.Popup.BasePopup popup)
			{
				Quit();
			}

			private void Quit()
			{
					Application.Quit();
			}
		}
	}
}
