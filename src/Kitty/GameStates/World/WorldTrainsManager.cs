using System.Collections.Generic;
using Core.AssetManager;
using Kitty.DataModel;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using UnityEngine;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// The trains of the world being shown. Loading the view makes a train (the WorldTrain asset) for every train line
	/// that has a model, standing on its track of the train station; a line unlocked later gets its train then.
	/// </summary>
	public class WorldTrainsManager
	{
		private static WorldTrainsManager instance;

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<WorldTrainsManager>();

		private readonly Dictionary<string, WorldTrain> worldTrains = new Dictionary<string, WorldTrain>();

		public static WorldTrainsManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new WorldTrainsManager();
				}
				return instance;
			}
		}

		public Dictionary<string, WorldTrain> WorldTrains
		{
			get { return worldTrains; }
		}

		public WorldTrain GetTrain(string trainId)
		{
			WorldTrain train;
			return trainId != null && worldTrains.TryGetValue(trainId, out train) ? train : null;
		}

		public void LoadView()
		{
			UnloadView();

			foreach (KeyValuePair<string, TrainModel> pair in UntimedOrdersManager.GetTrainModels())
			{
				CreateTrain(pair.Value, false);
			}
		}

		public void UnloadView()
		{
			foreach (WorldTrain train in worldTrains.Values)
			{
				if (train != null)
				{
					train.Dispose();
					Object.Destroy(train.gameObject);
				}
			}

			worldTrains.Clear();
		}

		/// <summary>
		/// Opens the line's track and puts its train there (sent to the station when newTrain).
		/// </summary>
		public void UnlockTrain(string trainId, bool newTrain)
		{
			TrainStationBuilding station = BuildingManager.TrainStationBuilding;
			if (station != null)
			{
				station.SetTrackLocked(trainId, false);
			}

			TrainModel model = UntimedOrdersManager.GetTrainModel(trainId);
			if (model == null)
			{
				return;
			}

			WorldTrain train = GetTrain(trainId);
			if (train != null)
			{
				train.Dispose();
				train.Init(model, newTrain);
				return;
			}

			CreateTrain(model, newTrain);
		}

		private void CreateTrain(TrainModel model, bool newTrain)
		{
			TrainStationBuilding station = BuildingManager.TrainStationBuilding;
			WorldTrainTrack track = station != null ? station.GetTrack(model.Id) : null;
			if (track == null)
			{
				logger.Warn("No track for train '{0}'; it is not shown.", model.Id);
				return;
			}

			GameObject trainObject = AssetManager.Instance.Instantiate<GameObject>(WorldTrain.ASSET_ID);
			WorldTrain train = trainObject != null ? trainObject.GetComponent<WorldTrain>() : null;
			if (train == null)
			{
				logger.Error("The '{0}' asset has no WorldTrain.", WorldTrain.ASSET_ID);
				if (trainObject != null)
				{
					Object.Destroy(trainObject);
				}
				return;
			}

			Transform attachPoint = track.TrainAttachPoint != null ? track.TrainAttachPoint : track.transform;
			train.transform.SetParent(attachPoint, false);
			worldTrains[model.Id] = train;
			train.Init(model, newTrain);
		}
	}
}
