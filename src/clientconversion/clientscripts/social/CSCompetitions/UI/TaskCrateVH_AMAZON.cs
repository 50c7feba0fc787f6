/*
 * Draws one crate (bucket) of a turn-in task. The crate's state depends on whether it is filled,
 * by whom, and whether help was asked for or acknowledged. When someone other than the task owner
 * filled it, that helper's contact is fetched and shown. Presses and animations are reported back:
 * a press sends "CLAN_COMP_BUCKET_PRESSED" with the crate itself, so handlers can read Index, and
 * fill or acknowledge animations call back when their clip ends.
 */
namespace Kitty.Social {
    using Core;
    using Core.AsyncTasks;
    using gs;
    using gs.data;
    using Kitty.Managers;
    using Kitty.Social;
    using Kitty.Social.Competitions;
    using Kitty.Social.Contacts;
    using Kitty.Social.UI;
    using Kitty.UI;
    using Kitty.UI.State;
    using Kitty.Utils;
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using TMPro;
    using UnityEngine;

    public class TaskCrateVH : BaseSocialVH {
        private const string EMPTY = "Empty";
        private const string FILLED = "Filled";
        private const string EMPTY_READY = "EmptyReady";
        private const string EMPTY_HELP = "EmptyHelp";
        private const string FILLED_HELP = "FilledHelp";
        private const string EMPTY_READY_HELP = "EmptyReadyHelp";
        private const string HELP_UNACKNOWLEDGED = "HelpUnacknowledged";
        [SerializeField]
        private string fillCrateAnimation;
        [SerializeField]
        private string acknowledgeHelpAnimation;
        [SerializeField]
        private ParticleSystem acknowledgeHelpFX;
        [SerializeField]
        private ParticleSystem acknowledgedHelpExplosionFX;
        [SerializeField]
        private ContactRenderer helpContactRenderer;
        [SerializeField]
        private UIStateController crateSC;
        [SerializeField]
        private Animation crateAnimation;
        [SerializeField]
        private AnimatorProxy animProxy;
        [SerializeField]
        private UIAsyncTexture itemIcon;
        [SerializeField]
        private TextMeshPro quantityLabel;
        [SerializeField]
        private UIButton button;

        private void OnPressed() {
            GlobalEventDispatcher.DispatchEvent("CLAN_COMP_BUCKET_PRESSED", this);
        }

        /// <summary>
        /// Clears earlier handlers and then subscribes before starting the clip, so the completion
        /// of this clip alone triggers onComplete. Only the acknowledge-help clip also shows and
        /// plays the explosion effect, when one is assigned.
        /// </summary>
        public void PlayFillAnimation(string anim, Action onComplete) {
            this.animProxy.ClearAllEvents();
            this.animProxy.AnimationComplete += delegate (string animation) {
                if ((animation == anim) && (onComplete != null)) {
                    onComplete();
                }
            };
            if (((anim == this.acknowledgeHelpAnimation) && (this.acknowledgedHelpExplosionFX != null))) {
                this.acknowledgedHelpExplosionFX.gameObject.SetActive(true);
                this.acknowledgedHelpExplosionFX.Play();
            }
            this.crateAnimation.Play(anim);
        }

        /// <summary>
        /// Sets Index first, so even a hidden crate reports the slot it was given.
        /// </summary>
        public void UpdateView(int index, TaskBucket bucket, string itemId, bool canBeFilled, bool helpRequested, string taskOwnerId, bool helpAcknowledged) {
            this.Index = index;
            // A crate is shown only when it has a bucket whose Size isn't -1. A null bucket, as
            // TaskProgressVH passes for slots past the task's buckets, hides it.
            bool flag2 = ((bucket != null) && (bucket.Size != -1));


            // Both help effects are switched off on every refresh, so an effect from an earlier
            // state can't stay visible. The branches below turn one back on only where needed.
            if (this.acknowledgeHelpFX != null) {
                this.acknowledgeHelpFX.gameObject.SetActive(false);
            }
            if (this.acknowledgedHelpExplosionFX != null) {
                this.acknowledgedHelpExplosionFX.gameObject.SetActive(false);
            }
            // Only calls SetActive when the visibility actually changes.
            if (base.gameObject.activeSelf != flag2) {
                base.gameObject.SetActive(flag2);
            }
            if (flag2) {
                bool flag3 = !string.IsNullOrEmpty(bucket.FilledBy);
                // A filled crate can't be pressed, except in the unacknowledged-help case below,
                // where a press is needed to acknowledge the help.
                this.button.enabled = !flag3;
                if (flag3) {
                    // Filled by the owner shows "Filled". Filled by a helper shows "FilledHelp"
                    // once acknowledged, and otherwise "HelpUnacknowledged" with the glow effect.
                    if (bucket.FilledBy == taskOwnerId) {
                        this.crateSC.ChangeState("Filled");
                    }
                    else if (helpAcknowledged) {
                        this.crateSC.ChangeState("FilledHelp");
                    }
                    else {
                        this.crateSC.ChangeState("HelpUnacknowledged");
                        if (this.acknowledgeHelpFX != null) {
                            this.acknowledgeHelpFX.gameObject.SetActive(true);
                        }
                        this.button.enabled = true;
                    }
                }
                else {
                    string stateId;

                    // Empty crates pick one of four states from two flags. For example, with help
                    // requested but canBeFilled false, the state is "EmptyHelp"; with neither
                    // flag, it is "Empty".
                    if (helpRequested) {
                        if (!canBeFilled) {
                            stateId = "EmptyHelp";
                        }
                        else {
                            stateId = "EmptyReadyHelp";
                        }
                    }
                    else if (!canBeFilled) {
                        stateId = "Empty";
                    }
                    else {
                        stateId = "EmptyReady";
                    }
                    this.crateSC.ChangeState(stateId);
                }
                // Cleared first so a reused crate shows no old helper while the new contact info
                // loads.
                this.helpContactRenderer.Contact = null;
                // The item icon is hidden only for a filled crate with help acknowledged. This
                // includes a crate the owner filled whenever helpAcknowledged is true.
                if ((flag3 && (helpAcknowledged != false))) {
                    this.itemIcon.TextureAssetId = null;
                }
                else {
                    this.itemIcon.MaxTweenAlpha = 0f;
                    this.itemIcon.SetTextureAssetId(ItemManager.GetIconAssetKey(itemId));
                }
                // Only a crate filled by someone other than the owner loads contact info, and the
                // helper appears only after the request completes.
                if (flag3 && (taskOwnerId != bucket.FilledBy)) {

                    Contact contact = ContactsManager.GetContactById(bucket.FilledBy);
                    ContactInfoRequest request = ContactsManager.CreateGetContactInfoRequest(new Contact[] { contact }, false);

                    request.TaskCompleted += delegate (IAsyncTask x) {
                        // Unity's null check also catches a renderer destroyed while the request
                        // was pending, so a late completion doesn't touch it.
                        if (this.helpContactRenderer != null) {
                            this.helpContactRenderer.Contact = contact;
                        }
                    };
                    request.StartTask();
                }

                // The label shows the bucket's required quantity, Size, put into the
                // "quantity-required" string.
                this.quantityLabel.text = LocalizationUtils.Get("quantity-required", new Dictionary<string, string> { 
                    { 
                        "{QUANTITY}",
                        bucket.Size.ToString()
                    } });
                }
            }


        public string FillCrateAnim {
            get {
                return this.fillCrateAnimation;
            }
        }

        public int Index { get; private set; }

        public string AcknowledgeHelpAnim {
            get {
                return this.acknowledgeHelpAnimation;
            }
        }
        }
}
