using Core;
using gs.data;
using Kitty.Managers;
using Kitty.Utils;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// The properties of the town being shown, its name first. The name is the world state's "name" (the player's
	/// own under state "world"; a visited player's in their world). Renaming (the global event CITY_NAME_CHANGED with
	/// the new name) writes it to the player's own world.
	/// </summary>
	public class CityPropertiesManager : IEventHandler
	{
		public const string CITY_NAME_KEY = "name";
		public const string CITY_NAME_CHANGED_EVENT = "CITY_NAME_CHANGED";
		public const string MIN_LENGTH_GLOBAL_KEY = "city-name-min-length";
		public const string MAX_LENGTH_GLOBAL_KEY = "city-name-max-length";
		public const string DEFAULT_NAME_LOC_ID = "default-city-name";

		private static CityPropertiesManager instance;

		private World world;

		public static CityPropertiesManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new CityPropertiesManager();
				}
				return instance;
			}
		}

		/// <summary>
		/// The name of the town shown (the player's own when no world is loaded).
		/// </summary>
		public static string CityName
		{
			get
			{
				object state = Instance.world != null && Instance.world.Model != null
					? (object)Instance.world.Model.State
					: Data.Opt<object>(KittyDataManager.State, "world", null);
				string name = state != null ? Data.Opt<string>(state, CITY_NAME_KEY, null) : null;
				return string.IsNullOrEmpty(name) ? LocalizationUtils.Get(DEFAULT_NAME_LOC_ID) : name;
			}
		}

		public static int MinCityNameLength
		{
			get { return GlobalsManager.Opt<int>(MIN_LENGTH_GLOBAL_KEY, 3); }
		}

		public static int MaxCityNameLength
		{
			get { return GlobalsManager.Opt<int>(MAX_LENGTH_GLOBAL_KEY, 20); }
		}

		public void LoadView(World world)
		{
			this.world = world;
			GlobalEventDispatcher.Subscribe(CITY_NAME_CHANGED_EVENT, this);
		}

		public void UnloadView()
		{
			GlobalEventDispatcher.Unsubscribe(CITY_NAME_CHANGED_EVENT, this);
			world = null;
		}

		public void HandleEvent(string eventType, object eventData)
		{
			string name = eventData as string;
			if (eventType != CITY_NAME_CHANGED_EVENT || string.IsNullOrEmpty(name))
			{
				return;
			}

			object ownWorld = Data.Opt<object>(KittyDataManager.State, "world", null);
			if (ownWorld != null)
			{
				Data.Set(ownWorld, CITY_NAME_KEY, name);
			}
		}
	}
}
