/*
 * Runs a talking-character popup that steps through localized dialog lines on each click or back
 * press and can hand over a gift at the end. Init resets runtime state, fills the name, icon and
 * gift, and registers panels. It then shows at once for World dialogs, or for UI dialogs first
 * loads a UI character rendered into characterTexture. Show displays the first line and plays the
 * intro, and each later line swaps its text on an event of the change-text animation. Past the
 * last line, Hide gives any gift, plays the outro and calls onComplete once it ends; Dispose
 * undoes the subscription, UI character and panels.
 */
using gs;
using gs.log;
using Kitty.Managers;
using System;
using System.Collections.Generic;
using UnityEngine;
using Kitty.GameStates.World.UI;
using gs.data;
using TMPro;
using Kitty.UI.State;
using Kitty.Characters;
using Kitty.Utils;

namespace Kitty.GameStates.World.UI.Dialog
{
    public class CharacterDialog : MonoBehaviour
    {

        public enum DialogTypes
        {
            World,
            UI
        }

        public const string ASSET_KEY = "CharacterDialog";
        public const int UI_DIALOG_DEPTH = 20000;
        private const string NO_GIFT = "NoGift";
        private const string GIFT = "Gift";
        private const string INTRO_ANIM_NAME = "UI_CharacterDialog_Trans_In";
        private const string OUTRO_ANIM_NAME = "UI_CharacterDialog_Trans_Out";
        private const string CHANGE_TEXT_ANIM_NAME = "UI_CharacterDialog_ChangeText";

        public const string ITEM_ID_KEY = "gift-item-id";
        public const string ITEM_QUANTITY_KEY = "gift-item-quantity";
        private const string ANIMATION_EVENT_CHANGE_TEXT = "changetext";

        [UnityEngine.SerializeField]
        [UnityEngine.Header("UI Variables")]
        protected TMPro.TextMeshPro characterNameLabel;

        [UnityEngine.SerializeField]
        protected TMPro.TextMeshPro dialogLabel;

        [SerializeField] UIWidget tweenContainer;

        [SerializeField] Animation dialogAnimation;

        [SerializeField] Utils.AnimatorProxy animatorProxy;

        [SerializeField] CharacterDialogGiftView giftView;

        [SerializeField] UIStateController giftStateController;

        [SerializeField] UITexture characterTexture;

        [SerializeField] Kitty.UI.UIAsyncTexture iconAsyncTexture;

        // Runtime Data.
        private DialogTypes dialogType;
        
        protected Character targetCharacter;

        protected string[] dialogIds;
        
        protected string[] animationIds;

        protected Vector3 cameraOffset;
        
        /// <summary>
        /// Index of the next dialog id to display; it advances only when the text is actually
        /// swapped.
        /// </summary>
        protected int currentDialogIdIndex = 0;
        
        protected int currentAnimationIdIndex = 0;
        
        private UICharacter displayCharacter;
        
        private bool showGift = false;
        
        private string giftItemId = null;
        
        private int giftItemQuantity;
        
        private string questId = null;
        
        protected Action onComplete = null;

        /// <summary>
        /// Set while the change-text animation runs, so clicks cannot start another step before the
        /// index advances.
        /// </summary>
        private bool ignoreClicks = false;

        public void Init(DialogTypes dialogType, Action onComplete, Character targetCharacter, string[] dialogIds, string[] animationIds, Vector3 cameraOffset, Dictionary<string, object> extraData, string questId)
        {
            // The object stays inactive until Show, which for UI dialogs waits on the character
            // load.
            gameObject.SetActive(false);
            this.ignoreClicks = false;
            this.showGift = false;
            this.currentAnimationIdIndex = 0;
            this.currentDialogIdIndex = 0;
            // Init data
            this.dialogType = dialogType;
            this.onComplete = onComplete;
            this.targetCharacter = targetCharacter;
            this.dialogIds = dialogIds;
            this.animationIds = animationIds;
            this.cameraOffset = cameraOffset;
            // questId is stored before ParseExtraData because that method passes it to the gift
            // view.
            this.questId = questId;

            if(!string.IsNullOrEmpty(targetCharacter.CharacterDef.IconAssetId))
            {
                iconAsyncTexture.SetTextureAssetId(targetCharacter.CharacterDef.IconAssetId);
            }
            else
            {
                iconAsyncTexture.mainTexture = null;
            }
            characterNameLabel.text = LocalizationUtils.Get(targetCharacter.CharacterDef.DisplayNameId);

            // The gift state starts hidden; ShowNextDialog switches to it on the last line.
            this.giftStateController.ChangeState(NO_GIFT);

            this.ParseExtraData(extraData);

            this.characterTexture.gameObject.SetActive(false);
            
            PanelManager.AddPanels(transform, this.dialogType == DialogTypes.UI, false);

            if(this.dialogType == DialogTypes.UI)
            {
                InitForUISpaceCharacter();
            }
            else
            {
                this.Show();
            }
        }

        virtual public void Dispose()
        {
            // Removing a handler that was never added has no effect, so this also works when Show
            // never ran.
            global::Core.InputManager.Instance.BackButtonPressed -= OnBackButtonPressed;

            // Only UI dialogs own a display character and render texture to release.
            if(this.dialogType == DialogTypes.UI)
            {
                this.characterTexture.mainTexture = null;
                if(this.displayCharacter != null)
                {
                    this.displayCharacter.Dispose();
                    Destroy(this.displayCharacter.gameObject);
                    this.displayCharacter = null;
                }
            }
            
            PanelManager.RemovePanels(this.transform);
        }

        virtual public void Show()
        {
            // The first line is set before activation, so the intro plays with its text already in
            // place.
            this.ShowNextDialog();
            this.gameObject.SetActive(true);
            this.dialogAnimation.Play(INTRO_ANIM_NAME);
            global::Core.InputManager.Instance.BackButtonPressed += OnBackButtonPressed;
        }

        private void ParseExtraData(Dictionary<string, object> extraData)
        {
            if(extraData != null)
            {
                // Check for gift
                this.giftItemId = Data.Opt<string>(extraData, ITEM_ID_KEY, null);
                if(!string.IsNullOrEmpty(this.giftItemId))
                {
                    // Quantity defaults to 1 when a gift id is present without a quantity.
                    this.giftItemQuantity = Data.Opt<int>(extraData, ITEM_QUANTITY_KEY, 1);
                    this.giftView.Init(this.giftItemId, this.giftItemQuantity, this.questId);
                    this.showGift = true;
                }
            }
        }

        private void InitForUISpaceCharacter()
        {
            this.displayCharacter = CharacterManager.CreateUICharacter(targetCharacter.CharacterModel.CharacterId, OnDisplayCharacterLoaded);
        }

        private void OnDisplayCharacterLoaded()
        {
            // Runs once the UI character has loaded; the camera offset applied here is the one
            // passed to Init.
            this.characterTexture.mainTexture = this.displayCharacter.CharacterRenderTexture;
            this.characterTexture.gameObject.SetActive(true);
            this.displayCharacter.CharacterCameraOffset = this.cameraOffset;
            this.ShowNextAnimation();
            this.Show();
        }

        virtual protected void OnShown()
        {

        }


        virtual public void Hide()
        {
            global::Core.InputManager.Instance.BackButtonPressed -= OnBackButtonPressed;

            // The gift is handed over as the outro starts, before onComplete runs.
            if(!string.IsNullOrEmpty(this.giftItemId))
            {
                this.giftView.GiveGift();
            }
            // Clearing first drops any change-text handlers, so only the outro's completion
            // triggers OnHidden; the handler clears events again so it fires once.
            animatorProxy.ClearAllEvents();
            animatorProxy.AnimationComplete += delegate(string anim) {
                animatorProxy.ClearAllEvents();
                OnHidden();
            };
            this.dialogAnimation.Play(OUTRO_ANIM_NAME);
        }

        /// <summary>
        /// With BaseShowCharacterDialogCommand, onComplete ends the command, which then disposes
        /// this dialog.
        /// </summary>
        virtual protected void OnHidden()
        {
            PanelManager.RemovePanels(this.transform);
            if(this.onComplete != null)
            {
                onComplete();
            }
        }

        virtual protected void ShowNextDialog()
        {
            // With ids [a, b], Show sets a and index 1; a click plays the change animation, whose
            // changetext event sets b and index 2; the next click finds 2 >= 2 and hides.
            if(dialogIds == null || currentDialogIdIndex >= dialogIds.Length) // no dialog, or last dialog shown.
            {
                this.Hide();
                return;
            }
            // Checked before the index advances, so for [a, b] the gift appears as the change to b
            // starts, and for a single id it appears with the first line.
            if(showGift && currentDialogIdIndex == dialogIds.Length -1) // last dialog, show gift if available
            {
                giftStateController.ChangeState(GIFT);
            }
            if(currentDialogIdIndex == 0) // first dialog, show it.
            {
                this.dialogLabel.text = LocalizationUtils.Get(dialogIds[currentDialogIdIndex]);
                this.currentDialogIdIndex++;
            }
            else // any other dialogs, animate change
            {
                this.ignoreClicks = true;
                this.animatorProxy.ClearAllEvents();
                // The text and index change only when the animation raises changetext; other
                // generic events are ignored.
                this.animatorProxy.GenericAnimationEvent += delegate(string eventId) {
                    if(eventId != ANIMATION_EVENT_CHANGE_TEXT)
                    {
                        return;
                    }
                    this.dialogLabel.text = LocalizationUtils.Get(dialogIds[currentDialogIdIndex]);
                    this.currentDialogIdIndex++;
                };
                this.animatorProxy.AnimationComplete += delegate(string eventId) {
                    this.ignoreClicks = false;
                    this.animatorProxy.ClearAllEvents();
                };
                this.dialogAnimation.Play(CHANGE_TEXT_ANIM_NAME);
            }
            // The sound plays for every line, whether its text was set directly or through the
            // animation.
            AudioManager.PlayAudio("sfx_character_dialogue_popup");
        }


        virtual protected void ShowNextAnimation()
        {
            // The index advances even when no animation id is left. displayCharacter exists only
            // for UI dialogs, where this runs from OnDisplayCharacterLoaded.
            if(animationIds != null && currentAnimationIdIndex < animationIds.Length)
            {
                displayCharacter.SetCharacterState(animationIds[currentAnimationIdIndex]);
            }
            currentAnimationIdIndex++;
        }
        
        /// <summary>
        /// True when there are no ids or all have been shown, the same condition ShowNextDialog
        /// uses to hide.
        /// </summary>
        bool IsComplete()
        {
            return dialogIds == null || !(currentDialogIdIndex < dialogIds.Length);
        }

        virtual public void OnClick()
        {
            // Clicks during a text change are dropped rather than queued.
            if(this.ignoreClicks)
            {
                return;
            }
            this.ShowNextDialog();
        }

        /// <summary>
        /// The back button acts as a click, so it advances to the next line instead of closing
        /// outright.
        /// </summary>
        private void OnBackButtonPressed(object sender, EventArgs e)
        {
            this.OnClick();
        }
    }
}
