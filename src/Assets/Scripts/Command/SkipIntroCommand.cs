/*
 * Skips the intro sequence. Start switches to a named camera when switch-to-camera is given, shows
 * the HUD and completes. The static TryPrePositionCamera can be called with a chain's data before
 * it runs. It aims the world camera at the first chain entry's character or building and copies
 * that setup to the narrative camera.
 */
using Core;
using gs.data;
using Kitty.Characters;
using Kitty.GameStates.World;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using System.Collections.Generic;

namespace Kitty.Command
{
  public class SkipIntroCommand : BaseCommand
  {
    public SkipIntroCommand() : base()
    {
    }

    public override void Start()
    {
      string switchCamera = gs.data.Data.Opt<string>(data, "switch-to-camera");
      if (!string.IsNullOrEmpty(switchCamera)) {
        CameraManager.SwitchActiveCamera(switchCamera, null);
      }

      WorldUI.Instance.ShowHud(true, true);

      Complete();
    }

    /// <summary>
    /// Only the first entry of the list stored under chaindatakey is read. A missing or empty list
    /// leaves the cameras as they are.
    /// </summary>
    public static void TryPrePositionCamera(Core.PropertyContainer data)
    {
      List<object> chainData = data.Get<List<object>>("chaindatakey");
      if (chainData == null || chainData.Count == 0) {
        return;
      }

      UnityEngine.Transform trackingTransform = null;
      // The character is checked first, so its TrackingNode wins over the building.
      string initialCharId = gs.data.Data.Opt<string>(chainData[0], CHARACTER_ID_KEY);
      if (!string.IsNullOrEmpty(initialCharId)) {
        Character character = CharacterManager.GetCharacter(initialCharId);
        if (character != null) {
          trackingTransform = character.TrackingNode;
        }
      }

      // The building is used only when no character transform was found. For example, an entry
      // naming a missing character and an existing building aims at the building.
      string initialBuildingId = gs.data.Data.Opt<string>(chainData[0], BUILDING_ID_KEY);
      if (trackingTransform == null && !string.IsNullOrEmpty(initialBuildingId)) {
        BaseBuilding building = BuildingManager.GetBuilding(initialBuildingId);
        if (building != null) {
          trackingTransform = building.transform;
        }
      }

      // The world camera's look-at position is set and its distance is set to IntroStartDist, both
      // with a time of 0. The narrative camera then copies the world camera. When no target was
      // found, neither camera is changed.
      if (trackingTransform != null) {
        WorldCamera.ActiveInstance.SetLookAtPosition(trackingTransform.position, 0.0f);
        WorldCamera.ActiveInstance.SetCameraDistance(WorldCamera.ActiveInstance.IntroStartDist, 0.0f);
        NarrativeCamera.ActiveInstance.CopyFrom(WorldCamera.ActiveInstance);
      }
    }
  }
}
