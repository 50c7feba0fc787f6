/*
 * Shows a narrative speech bubble from text ids in the command data and completes when the bubble
 * raises its hidden event. A missing body text id or an unknown anchoring logs an error and
 * completes at once. A missing footer falls back to tap-to-continue and a missing anchoring to NE.
 */
using Core;
using Kitty.Managers;
using Kitty.UI;
using System;

namespace Kitty.Command
{
  public class ShowNarrativeSpeechBubbleCommand : BaseCommand
  {
    public const string BODY_TEXT_ID = "body-text-id";
    public const string FOOTER_TEXT_ID = "footer-text-id";
    public const string ANCHORING = "anchoring";

    private NarrativeSpeechBubble speechBubble;

    public ShowNarrativeSpeechBubbleCommand() : base()
    {
    }

    public override void Start()
    {
      string bodyTextId = gs.data.Data.Opt(data, BODY_TEXT_ID, (string) null);
      if (string.IsNullOrEmpty(bodyTextId)) {
        logger.Error("Missing body text id");
        Complete();
        return;
      }

      string footerTextId = gs.data.Data.Opt(data, FOOTER_TEXT_ID, (string) null);
      if (string.IsNullOrEmpty(footerTextId)) {
        footerTextId = "tap-to-continue";
      }

      // Example: anchoring absent becomes NE, while a value not in ANCHOR_TYPES ends the command
      // without showing anything.
      string anchoring = gs.data.Data.Opt(data, ANCHORING, (string) null);
      if (string.IsNullOrEmpty(anchoring)) {
        anchoring = "NE";
      }
      else if (Array.IndexOf(NarrativeSpeechBubble.ANCHOR_TYPES, anchoring) == -1) {
        logger.Error("Invalid anchoring.");
        Complete();
        return;
      }

      // The bubble is created with autoDestroy true, and the command waits for HiddenEvent before
      // completing.
      speechBubble = NarrativeSpeechBubbleManager.Create(bodyTextId, footerTextId, anchoring, true);
      speechBubble.HiddenEvent += OnSpeechBubbleClosed;
    }

    private void OnSpeechBubbleClosed(NarrativeSpeechBubble speechBubble)
    {
      Complete();
    }
  }
}
