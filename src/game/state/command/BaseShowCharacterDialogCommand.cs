/*
 * Base command that shows the shared character dialog for one character. Start reads the character
 * id, comma-separated dialog ids and optional animation ids from the command data, then
 * initialises the dialog over the overlay container and hides the HUD. When the dialog finishes,
 * it calls OnDialogComplete, which runs Complete to hide and dispose the dialog and restore the
 * HUD. Subclasses choose World or UI placement through DialogType.
 */
using System;
using UnityEngine;
using Kitty.GameStates.World.UI.Dialog;
using Kitty.GameStates;
using Kitty.Managers;
using gs;
using Kitty.Utils;
using Kitty.GameStates.World;
using gs.log;
using Kitty.Characters;
using System.Text.RegularExpressions;
namespace Kitty.Command
{
    public abstract class BaseShowCharacterDialogCommand : BaseCommand
    { 
        private static gs.log.Logger logger = LoggerFactory.GetLogger<BaseShowCharacterDialogCommand>();
        public const string DIALOG_IDS_KEY = "dialog-ids";
        public const string ANIMATION_IDS_KEY = "animation-ids";

        protected CharacterDialog dialog;
        protected Character targetCharacter;
        protected string[] dialogIds;
        protected string[] animationIds;
        protected Vector3 cameraOffset = Vector3.zero;

        protected BaseShowCharacterDialogCommand()
        {

        }

        public override void Start()
        {
            // On replay, the gift item is taken back out of the inventory, but only when at least
            // the recorded quantity (default 1) is held; otherwise the inventory is left alone.
            if(IsReplay)
            {
                string itemId = gs.data.Data.Opt<string>(data, CharacterDialog.ITEM_ID_KEY, null);
                if(!string.IsNullOrEmpty(itemId))
                {
                    int itemQuantity = gs.data.Data.Opt<int>(data, CharacterDialog.ITEM_QUANTITY_KEY, 1);
                    if(InventoryManager.HasAtleast(itemId, itemQuantity))
                    {
                        InventoryManager.RemoveGiftItem(itemId, itemQuantity, string.Empty);
                    }
                }
            }

            // Get character
            string characterId = gs.data.Data.Opt<string>(data, CHARACTER_ID_KEY, null);
            // Each missing or unknown input logs an error and completes at once, so the dialog is
            // never opened.
            if(string.IsNullOrEmpty(characterId))
            {
                logger.Error("Missing character id");
                Complete();
                return;
            }
            targetCharacter = CharacterManager.GetCharacter(characterId);
            if(targetCharacter == null)
            {
                logger.Error("Can't find character {0}", characterId);
                Complete();
                return;
            }

            // Get dialog ids
            string dialogIdsParam = gs.data.Data.Opt<string>(data, DIALOG_IDS_KEY, null);
            if(string.IsNullOrEmpty(dialogIdsParam))
            {
                logger.Error("Missing dialog id(s)");
                Complete();
                return;
            }
            // Whitespace is removed before splitting, so 'a, b ,c' becomes [a, b, c]; an empty
            // entry, as from 'a,,b', stays in the array.
            dialogIdsParam = Regex.Replace(dialogIdsParam, @"\s+", string.Empty); // Strip whitespace
            dialogIds = dialogIdsParam.Split(',');

            // Get animation ids
            string animationIdsParam = gs.data.Data.Opt<string>(data, ANIMATION_IDS_KEY, null);
            // Animation ids are optional; when absent, animationIds keeps whatever it held before,
            // which is null unless it was set earlier.
            if(!string.IsNullOrEmpty(animationIdsParam))
            {
                animationIdsParam = Regex.Replace(animationIdsParam, @"\s+", string.Empty); // Strip whitespace
                animationIds = animationIdsParam.Split(',');
            }

            cameraOffset = targetCharacter.CharacterDef.UIDialogCameraOffset;
            // Init dialog
            dialog = WorldViewerUI.Instance.CharacterDialog;
            if(dialog == null)
            {
                logger.Error("Can't load character dialog");
                Complete();
                return;
            }
            // worldPositionStays false keeps the dialog's local layout under the overlay
            // container.
            dialog.transform.SetParent(KittyGameStateController.Instance.OverlayContainer, false);
            // The quest id comes from the chain data, while gift and other extras come from this
            // command's own data.
            dialog.Init(DialogType, OnDialogComplete, targetCharacter, dialogIds, animationIds, cameraOffset, data, Chain.OptChainData<string>("questid", null));

            WorldUI.Instance.HideHud(false, true, false);
        }

        override public void Complete()
        {
            // Hidden before Dispose; both steps are skipped when Start exited before obtaining the
            // dialog.
            if(dialog != null && dialog.gameObject != null)
            {
                dialog.gameObject.SetActive(false);
            }

            if(dialog != null)
            {
                dialog.Dispose();
            }

            // The HUD is restored only when a WorldUI instance exists.
            if(WorldUI.Instance != null)
            {
                WorldUI.Instance.ShowHud(true, false);
            }
            base.Complete();
        }

        /// <summary>
        /// The base completes immediately; an override can extend or defer completion.
        /// </summary>
        protected virtual void OnDialogComplete()
        {
            Complete();
        }

        protected virtual bool UnloadUIOnComplete { get { return false; } } 

        protected abstract CharacterDialog.DialogTypes DialogType { get; }
    }
}
