/*
 * Creates narrative speech bubbles from an asset and parents them to the game state's overlay
 * container. A static list tracks every bubble so Dispose can destroy them all. Bubbles created
 * with destroyOnClick are destroyed automatically once their hide animation raises HiddenEvent;
 * other bubbles stay until DestroySpeechBubble is called for them.
 */
using System.Collections.Generic;
using Core.AssetManager;
using Kitty.GameStates;
using Kitty.UI;
using UnityEngine;

namespace Kitty.Managers
{
    public class NarrativeSpeechBubbleManager
    {
        #region Fields

        private static List<NarrativeSpeechBubble> narrativeSpeechBubbles = new List<NarrativeSpeechBubble>();

        #endregion

        public static void Dispose()
        {
            foreach (NarrativeSpeechBubble b in narrativeSpeechBubbles)
            {
                // removeFromList is false because removing from the list while iterating it would
                // throw; the list is cleared after the loop instead.
                DestroySpeechBubble(b, false);
            }

            narrativeSpeechBubbles.Clear();
        }

        #region Create/Destroy Speech Bubble

        public static NarrativeSpeechBubble Create(string bodyTextId, string footerTextId, string anchoringState, bool destroyOnClick = true, string iconId = null)
        {
            NarrativeSpeechBubble speechBubble = AssetManager.Instance.Instantiate<GameObject>(NarrativeSpeechBubble.ASSET_ID)
                .GetComponent<NarrativeSpeechBubble>();
            speechBubble.transform.SetParent(KittyGameStateController.Instance.OverlayContainer, false);
            speechBubble.Init(bodyTextId, footerTextId, anchoringState, destroyOnClick, iconId);

            if (destroyOnClick)
            {
                speechBubble.HiddenEvent += OnDestroySpeechBubble;
            }

            narrativeSpeechBubbles.Add(speechBubble);

            return speechBubble;
        }

        public static void DestroySpeechBubble(NarrativeSpeechBubble speechBubble, bool removeFromList = true)
        {
            if (speechBubble == null)
            {
                return;
            }

            if (removeFromList)
            {
                narrativeSpeechBubbles.Remove(speechBubble);
            }

            // Dispose runs before the GameObject is destroyed so the bubble unregisters its panel
            // and cancels its tweens.
            speechBubble.Dispose();
            Object.Destroy(speechBubble.gameObject);
            speechBubble = null;
        }
        
        private static void OnDestroySpeechBubble(NarrativeSpeechBubble speechBubble)
        {
            DestroySpeechBubble(speechBubble);
        }
        #endregion
    }
}
