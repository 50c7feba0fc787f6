/*
 * Extends ShowBouncingArrowCommand with a narrative speech bubble. Start checks the bubble's text
 * ids and anchoring before the arrow is created. If the data is invalid, neither the arrow nor the
 * bubble is shown. When the arrow exists, clicking its target hides the bubble. Once the bubble
 * reports it is hidden, it is disposed, its GameObject is destroyed and the command completes.
 */
using Core;
using Kitty.Managers;
using Kitty.UI;
using System;

namespace Kitty.Command
{
  public class ShowBouncingArrowAndNarrativeSpeechBubbleCommand : ShowBouncingArrowCommand
  {
    private NarrativeSpeechBubble speechBubble;

    public ShowBouncingArrowAndNarrativeSpeechBubbleCommand() : base()
    {
    }

    public override void Start()
    {
      string bodyTextId = gs.data.Data.Opt(data, "body-text-id", (string) null);
      if (string.IsNullOrEmpty(bodyTextId)) {
        logger.Error("Missing body text id");
        Complete();
        return;
      }

      string footerTextId = gs.data.Data.Opt(data, "footer-text-id", (string) null);
      if (string.IsNullOrEmpty(footerTextId)) {
        footerTextId = "tap-to-continue";
      }

      // An empty anchoring falls back to NE. A non-empty value must appear in
      // NarrativeSpeechBubble.ANCHOR_TYPES, otherwise the command logs an error and completes.
      string anchoring = gs.data.Data.Opt(data, "anchoring", (string) null);
      if (string.IsNullOrEmpty(anchoring)) {
        anchoring = "NE";
      }
      else if (Array.IndexOf(NarrativeSpeechBubble.ANCHOR_TYPES, anchoring) == -1) {
        logger.Error("Invalid anchoring.");
        Complete();
        return;
      }

      // completeImmediately is cleared before base.Start runs, so the base setup sees it false;
      // this command completes itself in OnSpeechBubbleHidden.
      completeImmediately = false;
      base.Start();

      // With an arrow, the bubble is created with autoDestroy false and removed here after the
      // click. Without one, it is created with autoDestroy true.
      bool autoDestroy = true;
      if (arrow != null) {
        arrow.TargetClickedEvent += OnArrowDestroyed;
        autoDestroy = false;
      }

      speechBubble = NarrativeSpeechBubbleManager.Create(bodyTextId, footerTextId, anchoring, autoDestroy);
    }

    /// <summary>
    /// Unsubscribes from the arrow and subscribes to HiddenEvent before calling Hide, so the hidden
    /// notification is not missed.
    /// </summary>
    private void OnArrowDestroyed(UnityEngine.GameObject target)
    {
      if (arrow != null) {
        arrow.TargetClickedEvent -= OnArrowDestroyed;
      }

      speechBubble.HiddenEvent += OnSpeechBubbleHidden;
      speechBubble.Hide();
    }

    /// <summary>
    /// The handler is detached before Dispose and Destroy, and Complete runs last.
    /// </summary>
    private void OnSpeechBubbleHidden(NarrativeSpeechBubble speechBubble)
    {
      speechBubble.HiddenEvent -= OnSpeechBubbleHidden;
      speechBubble.Dispose();
      UnityEngine.Object.Destroy(speechBubble.gameObject);

      Complete();
    }
  }
}
