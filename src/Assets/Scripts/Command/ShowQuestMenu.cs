/*
 * Opens the quest details view for a quest from the command data and hides the HUD while it is
 * open. How the command ends depends on whether the quest can be completed. For a completable
 * quest, the rest of the scene is made untouchable and only the details view's complete button and
 * tooltip receivers are clickable. The command then finishes through the details view's callback.
 * For any other quest, the first click or drag start anywhere ends it. An optional speech bubble
 * can be shown alongside the view. Complete undoes all of this: it removes the input handlers,
 * shows the HUD, restores the colliders and destroys any bubble.
 */
using System;
using Core;
using Kitty.GameStates.World;
using Kitty.GameStates.World.Actions;
using Kitty.Managers;

namespace Kitty.Command
{
  public class ShowQuestMenu : BaseCommand
  {
    public const string ANY_TOUCH_ID = "SHOW_QUEST_MENU_ANY_TOUCH";

    private string activeQuestId;

    public const string SHOW_SPEECH_BUBBLE_ID = "show-speech-bubble";
    public const string SPEECH_BUBBLE_BODY_TEXT_ID = "speech-bubble-body-text-id";
    public const string SPEECH_BUBBLE_FOOTER_TEXT_ID = "speech-bubble-footer-text-id";
    public const string SPEECH_BUBBLE_ANCHORING = "speech-bubble-anchoring";

    private Kitty.UI.NarrativeSpeechBubble speechBubble;

    public ShowQuestMenu() : base()
    {
    }

    public override void Start()
    {
      activeQuestId = gs.data.Data.Opt(data, QUEST_ID_KEY, (string) null);

      if (string.IsNullOrEmpty(activeQuestId)) {
        Complete();
        logger.Error("QuestID is missing or invalid.");
        return;
      }

      // The callback is passed to ShowQuestDetails only for a completable quest; otherwise it
      // stays null and the view gets no callback.
      bool completable = KittyQuestManager.IsQuestAbleToComplete(activeQuestId);
      Action<string, bool> completeCallback = null;
      if (completable) {
        completeCallback = OnShowQuestDetailsComplete;
      }
      // HideHud runs right after the details view is shown. Complete calls ShowHud to undo it.
      QuestDetailsView detailsView = WorldUI.Instance.QuestLogView.ShowQuestDetails(activeQuestId, completeCallback);
      WorldUI.Instance.HideHud(true, false, true);

      if (completable) {
        // Disable all colliders and set the HandlesInput to false so we can disable them after hiding the hud.
        action.DisableAllColliders();
        // If another action state is current, its HandlesInput is cleared as well, so that state
        // does not take input while only the button is meant to work.
        if (action.Owner.ActionStateMachine.CurrentState != action) {
          (action.Owner.ActionStateMachine.CurrentState as BaseAction).HandlesInput = false;
        }

        // Enable only the button
        UIButton btn = detailsView.CompleteButton;
        // After DisableAllColliders, only the complete button and the tooltip receivers inside the
        // details view get their colliders back. The null checks skip any object that has no
        // collider.
        if (btn.GetComponent<UnityEngine.Collider>() != null) {
          btn.GetComponent<UnityEngine.Collider>().enabled = true;
        }
        Kitty.UI.Tooltips.TooltipReceiver[] tooltipReceivers = detailsView.GetComponentsInChildren<Kitty.UI.Tooltips.TooltipReceiver>();
        foreach (Kitty.UI.Tooltips.TooltipReceiver tooltipReceiver in tooltipReceivers) {
          if (tooltipReceiver.GetComponent<UnityEngine.Collider>() != null) {
            tooltipReceiver.GetComponent<UnityEngine.Collider>().enabled = true;
          }
        }
      }
      else {
        // Close the details view if any other tap occurs
        UICamera.onClick += OnClick;
        // Drag starts are routed to the same handler as clicks, so starting a drag also closes the
        // details view.
        UICamera.onDragStart += OnClick;
      }

      // The speech bubble is optional and off by default. Any problem with its data only logs a
      // warning and returns, so the details view stays open without a bubble.
      bool showSpeechBubble = gs.data.Data.Opt(data, SHOW_SPEECH_BUBBLE_ID, false);
      if (!showSpeechBubble) {
        return;
      }

      string bodyTextId = gs.data.Data.Opt(data, SPEECH_BUBBLE_BODY_TEXT_ID, (string) null);
      if (string.IsNullOrEmpty(bodyTextId)) {
        logger.Warn("Missing speech bubble body text id");
        return;
      }

      string footerTextId = gs.data.Data.Opt(data, SPEECH_BUBBLE_FOOTER_TEXT_ID, (string) null);
      if (string.IsNullOrEmpty(footerTextId)) {
        footerTextId = "tap-to-continue";
      }

      string anchoring = gs.data.Data.Opt(data, SPEECH_BUBBLE_ANCHORING, (string) null);
      if (string.IsNullOrEmpty(anchoring)) {
        anchoring = "NE";
      }
      else if (Array.IndexOf(Kitty.UI.NarrativeSpeechBubble.ANCHOR_TYPES, anchoring) == -1) {
        logger.Warn("Invalid speech bubble anchoring.");
        return;
      }

      // The bubble is created with autoDestroy false, so Complete is what destroys it.
      speechBubble = NarrativeSpeechBubbleManager.Create(bodyTextId, footerTextId, anchoring, false);
    }

    private void OnShowQuestDetailsComplete(string questId, bool completed)
    {
      Complete();
    }

    private void OnClick(UnityEngine.GameObject go)
    {
      Complete();
    }

    /// <summary>
    /// Cleanup runs before base.Complete. Removing the UICamera handlers is harmless when they were
    /// never added, because removing an unsubscribed delegate from an event is a no-op.
    /// </summary>
    public override void Complete()
    {
      UICamera.onClick -= OnClick;
      UICamera.onDragStart -= OnClick;
      WorldUI.Instance.ShowHud(true, false);


      // The null check covers a command that has no owning action.
      if (action != null) {
        action.ReturnCollidersToPreviousState();
      }

      if (speechBubble != null) {
        NarrativeSpeechBubbleManager.DestroySpeechBubble(speechBubble, true);
        speechBubble = null;
      }

      base.Complete();
    }
  }
}
