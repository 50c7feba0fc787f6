using System.Collections.Generic;
using System.Linq;
using Kitty.DataModel.Buildings;
using Kitty.Managers;

namespace Kitty.GameStates.World.Buildings
{
	/// <summary>
	/// The train station. Its view holds a track for each train line, in the order of the trains' defs; a track is
	/// locked (barred) until its train is unlocked. The world's trains stand on these tracks.
	/// </summary>
	public class TrainStationBuilding : BaseBuilding
	{
		private readonly Dictionary<string, WorldTrainTrack> tracks = new Dictionary<string, WorldTrainTrack>();

		public TrainStationBuildingModel TrainStationModel
		{
			get { return Model as TrainStationBuildingModel; }
		}

		public IEnumerable<WorldTrainTrack> Tracks
		{
			get { return tracks.Values; }
		}

		public override void Init(BaseBuildingModel model, string buildingType, bool isNewBuilding)
		{
			base.Init(model, buildingType, isNewBuilding);
			InitTracks();
		}

		public override void Dispose()
		{
			foreach (WorldTrainTrack track in tracks.Values)
			{
				track.Dispose();
			}

			tracks.Clear();
			base.Dispose();
		}

		/// <summary>
		/// The track of the train line, or null.
		/// </summary>
		public WorldTrainTrack GetTrack(string trainId)
		{
			WorldTrainTrack track;
			return trainId != null && tracks.TryGetValue(trainId, out track) ? track : null;
		}

		/// <summary>
		/// Opens (or bars) the track of a train line.
		/// </summary>
		public void SetTrackLocked(string trainId, bool locked)
		{
			WorldTrainTrack track = GetTrack(trainId);
			if (track != null)
			{
				track.Locked = locked;
			}
		}

		private void InitTracks()
		{
			tracks.Clear();

			WorldTrainTrack[] trackViews = GetComponentsInChildren<WorldTrainTrack>(true);
			List<string> trainIds = UntimedOrdersManager.GetTrainDefs().Keys.OrderBy(id => id).ToList();

			for (int i = 0; i < trackViews.Length && i < trainIds.Count; i++)
			{
				string trainId = trainIds[i];
				trackViews[i].Init(trainId);
				trackViews[i].Locked = UntimedOrdersManager.GetTrainModel(trainId) == null;
				tracks[trainId] = trackViews[i];
			}
		}
	}
}
