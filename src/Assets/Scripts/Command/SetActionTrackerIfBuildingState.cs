using gs.data;
using Kitty.Managers;
using Kitty.Tracking;
using System.Collections.Generic;

namespace Kitty.Command
{
  public class SetActionTrackerIfBuildingState : BaseCommand
  {
    private const string BUILDING_MODEL_PATH_KEY = "building-model-path";  // The key to the building model's data
    private const string BUILDING_STATE_KEY = "building-state";  // The building state we are checking for
    private const string BUILDING_TRACKING_PATH_KEY = "tracking-path";  // The building tracking path key

    public SetActionTrackerIfBuildingState()
    {
    }

    // We do nothing in start since we wait until autorun-patrol to check if we need to track the conditions
    public override void Start()
    {
      Complete();
    }

    /// <summary>
    /// Each missing input or live value logs and returns without calling Complete.
    /// </summary>
    public override void AutoRunStatePatrol()
    {
      base.AutoRunStatePatrol();

      // Read in the passed in params
      string buildingModelPath = gs.data.Data.Opt<string>(data, BUILDING_MODEL_PATH_KEY);
      if (string.IsNullOrEmpty(buildingModelPath))
      {
        logger.Error("Data missing building model path");
        return;
      }

      string buildingState = gs.data.Data.Opt<string>(data, BUILDING_STATE_KEY);
      if (string.IsNullOrEmpty(buildingState))
      {
        logger.Error("Data missing target building state");
        return;
      }

      string trackingPath = gs.data.Data.Opt<string>(data, BUILDING_TRACKING_PATH_KEY);
      if (string.IsNullOrEmpty(trackingPath))
      {
        logger.Error("Data missing tracking path");
        return;
      }

      // Get the building to check the live state
      Dictionary<string, object> buildingData = gs.data.Data.Opt(KittyDataManager.State, buildingModelPath, (Dictionary<string, object>)null);
      if (buildingData == null)
      {
        logger.Warn("Missing building model");
        return;
      }

      // buildingModelPath points into the live state, and the building state is read from its
      // building.buildingstate entry.
      string liveBuildingState = gs.data.Data.Opt<string>(buildingData, "building.buildingstate");
      if (string.IsNullOrEmpty(liveBuildingState))
      {
        logger.Warn("Missing building state");
        return;
      }

      // Tracks at most once. A path whose count is already nonzero is left alone, so repeated
      // patrols never add to it.
      if (liveBuildingState == buildingState && ActionTracker.GetTrackCount(trackingPath) == 0)
      {
        ActionTracker.Track(trackingPath, 1, true);
      }

      Complete();
    }
  }
}
