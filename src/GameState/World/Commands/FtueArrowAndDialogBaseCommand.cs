using Kitty.Managers;
using Kitty.Characters;
using Kitty.DataModel;
using Kitty.UI;
using UnityEngine;

namespace Kitty.Command
{

    ///<summary>
    /// Base class for scripted FTUE commands that utilize the Narrative SpeechBubble and Bouncing Arrow.
    /// Deriving classes should call CreateNarrativeDialog() and CreateBouncingArrow() from their Start() functions and
    /// DestroyNarrativeDialog() and DestroyBouncingArrow() from their Complete() functions.
    ///</summary>
    public class FtueArrowAndDialogBaseCommand : BaseCommand
    {
        public const string SHOW_BOUNCING_ARROW = "show-arrow";

        public const string ARROW_FACING_DIRECTION_KEY = "arrow-facing-direction";
        public const string ARROW_POSITION_OFFSET_KEY = "arrow-position-offset";
        public const string ARROW_BOUNCE_DISTANCE = "arrow-bounce-distance";
        public const string ARROW_BOUNCE_PERIOD = "arrow-bounce-period";

        public const string ICON_ID = "icon-id";

        private UIBouncingArrow bouncingArrow;
        protected NarrativeSpeechBubble speechBubble;

        private bool showBouncingArrow;   

        public FtueArrowAndDialogBaseCommand() { }

        /// <summary>
        /// Does nothing here; deriving classes create the dialog and arrow themselves.
        /// </summary>
        public override void Start() { }

        public override void Complete()
        {
            // Both Destroy methods do nothing when nothing was created, so Complete works even if
            // the Create methods never ran.
            base.Complete();

            DestroyNarrativeDialog();
            DestroyBouncingArrow();
        }

        protected void CreateNarrativeDialog()
        {
            string dialogId = gs.data.Data.Opt<string>(Data, DIALOG_ID_KEY);
            // Without a dialog id no bubble is created, and speechBubble stays null.
            if (string.IsNullOrEmpty(dialogId))
            {
                return;
            }

            //Dialog anchoring may not be defined in the script, in which case we don't care anyways and just use
            //the default.
            string dialogAnchoring = gs.data.Data.Opt<string>(Data, DIALOG_ANCHORING_KEY);
            if (string.IsNullOrEmpty(dialogAnchoring))
            {
                dialogAnchoring = "NE";
            }
            //If it is defined, assert that it is valid.
            else if (System.Array.IndexOf(NarrativeSpeechBubble.ANCHOR_TYPES, dialogAnchoring) == -1)
            {
                logger.Error("Invalid dialog anchoring.");
                // An invalid anchoring logs an error and creates no bubble at all.
                return;
            }

            //If we have a valid character and didn't specify an alternate icon, create a Narrative Speech Bubble off of
            //the character's Icon Asset.
            string iconId = null;
            string characterId = gs.data.Data.Opt<string>(Data, CHARACTER_ID_KEY);
            if (!string.IsNullOrEmpty(characterId))
            {
                CharacterDef characterDef = CharacterManager.GetDef(characterId);
                if (characterDef != null)
                {
                    iconId = characterDef.IconAssetId;
                }                
            }

            //Check if the script has defined an icon id, which overrides any character settings.
            if (gs.data.Data.Has<string>(data, ICON_ID))
            {
                iconId = gs.data.Data.Get<string>(data, ICON_ID);
            }

            speechBubble = NarrativeSpeechBubbleManager.Create(dialogId, string.Empty, dialogAnchoring, false, iconId);
        }

        protected void DestroyNarrativeDialog()
        {
            if (speechBubble != null)
            {
                NarrativeSpeechBubbleManager.DestroySpeechBubble(speechBubble, true);
                // Cleared so a second call does not destroy the same bubble again.
                speechBubble = null;
            }
        }

        protected void CreateBouncingArrow(Transform target, bool isTargetUIObject)
        {
            // The arrow is off unless the script sets show-arrow to true.
            showBouncingArrow = gs.data.Data.Opt<bool>(data, SHOW_BOUNCING_ARROW, false);

            if(!showBouncingArrow)
            {
                return;
            }

            // Written into the command data before the arrow is built from it, so it overrides any
            // value the script supplied.
            gs.data.Data.Set(data, "destroyOnTargetClick", false);

            bouncingArrow = ShowBouncingArrowCommand.CreateArrowFromCommandData(data, target, isTargetUIObject);            
        }

        protected void DestroyBouncingArrow()
        {
            if (bouncingArrow != null)
            {
                // An arrow with a target is destroyed through its target's game object; otherwise
                // the arrow itself is destroyed.
                if(bouncingArrow.Target != null)
                {
                    UIBouncingArrowManager.OnDestroyArrow(bouncingArrow.Target.gameObject);
                }
                else
                {
                    UIBouncingArrowManager.Destroy(bouncingArrow);
                }

                bouncingArrow = null;
            }
        }
    }
}
