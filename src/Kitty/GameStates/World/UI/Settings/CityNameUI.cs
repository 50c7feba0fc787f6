using System;
using Core;

namespace Kitty.GameStates.World.UI.Settings
{
	/// <summary>
	/// The first naming of the player's city: a ChangeCityNameUI without a cancel button; the chosen name is announced
	/// with CITY_NAME_CHANGED (the city properties keep it) before onComplete is called.
	/// </summary>
	public class CityNameUI : ChangeCityNameUI
	{
		public const string CITY_NAME_CHANGED_EVENT = "CITY_NAME_CHANGED";

		public void Show(CityNameParams cityNameParams, Action onComplete)
		{
			Show(cityNameParams, true, () =>
			{
				if (ResultCityName != cityNameParams.CityName)
				{
					GlobalEventDispatcher.DispatchEvent(CITY_NAME_CHANGED_EVENT, ResultCityName);
				}
				if (onComplete != null)
				{
					onComplete();
				}
			});
		}
	}
}
