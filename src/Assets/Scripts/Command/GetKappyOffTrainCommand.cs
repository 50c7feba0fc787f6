/*
 * Plays the rescue that takes Kappy off the first train. Start looks up train_1 and the kappy
 * character, then sends the train to the station with a halved tween time. The command then waits
 * on two events in turn. When the train raises the kappy_rescue animation event, Kappy's rescue
 * trigger is fired. When Kappy's next animation completes, the crate on the first car is shown
 * again and the command completes. Complete unsubscribes both handlers, so the train and character
 * keep no reference to this command afterwards.
 */
using Kitty.Characters;
using Kitty.GameStates.World;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;

namespace Kitty.Command
{
  public class GetKappyOffTrainCommand : BaseCommand
  {
    public const string KAPPY_RESCUE_TRIGGER = "Trigger_Rescue";
    public const string KAPPY_RESCUE_ANIMATION_EVENT = "kappy_rescue";
    public const string KAPPY_ID = "kappy";

    private WorldTrain train;
    private Character kappy;
    private float origTrainTweenTime;

    public GetKappyOffTrainCommand() : base()
    {
    }

    public override void Start()
    {
      train = WorldTrainsManager.Instance.GetTrain("train_1");
      if (train == null) {
        logger.Error("Train 1 is null");
        Complete();
        return;
      }

      kappy = CharacterManager.GetCharacter(KAPPY_ID);
      if (kappy == null) {
        logger.Error("Kappy doesn't exist. Ensure he is created before calling this command");
        Complete();
        return;
      }

      // The halved tween time is in place only while SendRequestTrainToStation runs; the original
      // value is restored straight after, so later trips use the normal time. For example, a tween
      // time of 4 becomes 2 for this request and then goes back to 4.
      origTrainTweenTime = train.TrainTweenTime;
      train.TrainTweenTime = train.TrainTweenTime / 2.0f;
      train.AnimationEventTriggeredEvent += OnTrainAnimationEventTriggered;
      train.SendRequestTrainToStation();
      train.TrainTweenTime = origTrainTweenTime;
    }

    /// <summary>
    /// base.Complete runs first, then both event handlers are removed; the null checks cover an
    /// early exit before the train or Kappy was found.
    /// </summary>
    public override void Complete()
    {
      base.Complete();

      if (train != null) {
        train.AnimationEventTriggeredEvent -= OnTrainAnimationEventTriggered;
      }
      if (kappy != null) {
        kappy.AnimationCompleteEvent -= OnKappyRescueComplete;
      }
    }

    /// <summary>
    /// Every other train animation event is ignored, so the character trigger fires only on the
    /// rescue event, and only then is the completion handler attached to Kappy.
    /// </summary>
    private void OnTrainAnimationEventTriggered(string eventName)
    {
      if (eventName != KAPPY_RESCUE_ANIMATION_EVENT) {
        return;
      }

      kappy.Animator.SetTrigger(KAPPY_RESCUE_TRIGGER);
      kappy.AnimationCompleteEvent += OnKappyRescueComplete;
    }

    /// <summary>
    /// Shows the first car's crate again, which PutKappyOnTrainCommand hides, and ends the command.
    /// </summary>
    private void OnKappyRescueComplete(string animationName)
    {
      train.TrainCars[0].Crate.gameObject.SetActive(true);
      Complete();
    }
  }
}
