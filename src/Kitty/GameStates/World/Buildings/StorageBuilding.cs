using Kitty.DataModel.Buildings;

namespace Kitty.GameStates.World.Buildings
{
	/// <summary>
	/// A warehouse (the goods silo, the building materials barn). Tapping it opens the storage menu listing what it
	/// holds; its def says which storage type (goods or building materials) it keeps.
	/// </summary>
	public class StorageBuilding : BaseBuilding
	{
		public StorageBuildingModel StorageModel
		{
			get { return Model as StorageBuildingModel; }
		}

		/// <summary>
		/// The storage type this building keeps ("goods", "build-mat").
		/// </summary>
		public string StorageItemType
		{
			get { return Model.BuildingDef.StorageItemType; }
		}
	}
}
