/*
 * Sets up the stuck-on-train scene for Kappy. If no train model exists for train_1, the command
 * first creates one with a single order. It then looks up the world train, the kappy character and
 * the kappy_train_marker on the train. Any lookup that fails logs an error and completes. With all
 * three found, Kappy is attached to the marker and switched to his stuck idle. The train plays its
 * loop animation and the first car's crate is hidden. The command then completes; AutoRun simply
 * runs Start.
 */
using Core;
using Core.Utils;
using Kitty.Characters;
using Kitty.DataModel;
using Kitty.GameStates.World;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using System.Collections.Generic;

namespace Kitty.Command
{
  public class PutKappyOnTrainCommand : BaseCommand
  {
    public const string KAPPY_TRAIN_MARKER_ID = "kappy_train_marker";
    public const string KAPPY_STUCK_TRIGGER = "Trigger_StuckIdle";
    public const string TRAIN_LOOP_ANIMATION = "kappy_stuck_loop";

    private const string GOOD_KEY = "required-good-id";
    private const string GOOD_COUNT_KEY = "required-good-count";

    public PutKappyOnTrainCommand() : base()
    {
    }

    public override void Start()
    {
      // The model is created only when absent, so running this again keeps any existing train_1
      // model and its orders.
      TrainModel model = UntimedOrdersManager.GetTrainModel("train_1");
      if (model == null) {
        CreateTrainModel();
      }

      WorldTrain train = WorldTrainsManager.Instance.GetTrain("train_1");
      if (train == null) {
        logger.Error("Train 1 model is created but the train is null");
        Complete();
        return;
      }

      Character kappy = CharacterManager.GetCharacter("kappy");
      if (kappy == null) {
        logger.Error("Kappy doesn't exist. Ensure he is created before calling this command");
        Complete();
        return;
      }

      Marker marker = train.GetMarker(KAPPY_TRAIN_MARKER_ID);
      if (marker == null) {
        logger.Error("No marker on the train to attach kappy to.");
        Complete();
        return;
      }

      // The character model's MarkerId is set before MoveToMarker, so the stored marker matches
      // the position Kappy is moved to.
      kappy.CharacterModel.MarkerId = KAPPY_TRAIN_MARKER_ID;
      kappy.MoveToMarker(marker);
      kappy.Animator.SetTrigger(KAPPY_STUCK_TRIGGER);
      train.PlayAnimation(TRAIN_LOOP_ANIMATION);
      // Hides the crate on the first car while Kappy is in its place; GetKappyOffTrainCommand
      // shows it again after the rescue.
      train.TrainCars[0].Crate.gameObject.SetActive(false);
      Complete();
    }

    /// <summary>
    /// AutoRun runs the full Start, so the scene is set up even when the command is auto-run.
    /// </summary>
    public override void AutoRun()
    {
      Start();
    }

    public override void Complete()
    {
      base.Complete();
    }


    /// <summary>
    /// Builds one order for train_1 from the manager's default requirement and reward data. Only
    /// the entries for which the command data has keys are overridden, then the manager creates the
    /// model with auto-arrive on.
    /// </summary>
    private void CreateTrainModel()
    {
      // For example, data with required-good-id but no required-good-count replaces only
      // requiredGoodId and keeps the default count.
      Dictionary<string, object> orderData = UntimedOrdersManager.GetSingleOrderRequirementsAndRewardData(null);
      if (data.ContainsKey(GOOD_KEY)) {
        orderData["requiredGoodId"] = gs.data.Data.Get<string>(data, GOOD_KEY);
      }
      if (data.ContainsKey(GOOD_COUNT_KEY)) {
        orderData["requiredGoodCount"] = gs.data.Data.Get<int>(data, GOOD_COUNT_KEY);
      }

      string trainId = "train_1";
      bool autoArrive = true;
      List<Dictionary<string, object>> orders = new List<Dictionary<string, object>>() {orderData};
      UntimedOrdersManager.CreateTrainModel(trainId, autoArrive, orders);
    }

  }
}
