namespace Kitty.GameStates.World.UI.Settings
{
	/// <summary>What a city naming UI starts from: the current name and the allowed name lengths.</summary>
	public class CityNameParams
	{
		public string CityName { get; set; }

		public int MinCityNameLength { get; set; }

		public int MaxCityNameLength { get; set; }
	}
}
