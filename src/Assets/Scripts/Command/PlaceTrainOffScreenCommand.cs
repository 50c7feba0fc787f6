/*
 * Gets train_1 ready to sit in its offscreen idle animation. The command always completes at once.
 * In a normal run it only subscribes to the train's animation-complete event, which switches to
 * the idle animation later. When the train is missing, nothing is touched.
 */
using Kitty.GameStates.World;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;

namespace Kitty.Command
{
  public class PlaceTrainOffScreenCommand : BaseCommand
  {
    public const string TRAIN_OFFSCREEN_IDLE_ANIMATION = "idle_offscreen";

    private WorldTrain train;

    public PlaceTrainOffScreenCommand() : base()
    {
    }

    public override void Start()
    {
      train = WorldTrainsManager.Instance.GetTrain("train_1");
      if (train != null) {
        // In a normal run the train may still be playing Kappy's stuck loop, so the switch waits
        // for that loop to finish. In a replay the idle animation is played straight away.
        if (!IsReplay) {
          train.AnimationCompleteEvent += OnTrainAnimationComplete;
        }
        else {
          train.PlayAnimation(TRAIN_OFFSCREEN_IDLE_ANIMATION);
        }
      }
      Complete();
    }

    /// <summary>
    /// Only the end of kappy_stuck_loop, the loop PutKappyOnTrainCommand starts, triggers the
    /// switch. The handler removes itself first, so it runs once.
    /// </summary>
    private void OnTrainAnimationComplete(string animationName)
    {
      if (animationName != "kappy_stuck_loop") {
        return;
      }

      train.AnimationCompleteEvent -= OnTrainAnimationComplete;
      train.PlayAnimation(TRAIN_OFFSCREEN_IDLE_ANIMATION);
    }
  }
}
