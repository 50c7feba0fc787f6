/*
 * Runs the form for creating a new clan or editing the player's clan. Init picks the mode and
 * loads language codes, join permissions and level requirements. It then seeds an index into each
 * list from defaults or the current clan, and registers the panel and back-button handler that
 * Dispose later removes. Arrow handlers step those indices with wrap-around, and UpdateOptions
 * redraws their labels. Creation validates input, settles the cost, runs CreateClanOp and on
 * success calls SaveChanges in create mode; editing calls SaveChanges directly. SaveChanges queues
 * a delta update, responses to pending join requests and a settings change in one task chain, then
 * refreshes the client proxy and closes.
 */
using gs.clan;
using TMPro;
using System.Collections;
using System;
using System.Collections.Generic;
using Kitty.Utils;
using UnityEngine;
using Kitty.DataModel;
using System.Linq;
using Kitty.Managers;
using Kitty.Audio;
using Kitty.Social.UI;
using Kitty.Social.Clans.Ops;
using Kitty.AsyncTasks;
using Core.AsyncTasks;
using Kitty.UI.State;
using Kitty.Analytics;
using Kitty.DataModel.Clans;
using Kitty.Social.Clans;
using Crosstales.BWF.Manager;
using Kitty.GameStates.World;

namespace Kitty.Social
{
    public class CreateEditClanUI : MonoBehaviour
    {
        public const string ASSET_ID = "CreateEditClanUI";

        [SerializeField]
        private UIStateController createEditUC;
        [SerializeField]
        private UILayout backgroundLayout;
        [SerializeField]
        private TextMeshPro headerLabel;
        [SerializeField]
        private ClanBadgeRenderer clanBadgeRenderer;
        [SerializeField]
        private TMP_InputFieldNGUI enterNameLabel;
        [SerializeField]
        private TMP_InputFieldNGUI descLabel;
        [SerializeField]
        private TextMeshPro descMaxCharLabel;
        [SerializeField]
        private TextMeshPro createGuildBtnLabel;
        [SerializeField]
        private TextMeshPro languageLabel;
        [SerializeField]
        private TextMeshPro minLevelLabel;
        [SerializeField]
        private TextMeshPro permissionLabel;

        public const string CREATE = "Create";
        public const string EDIT = "Edit";

        /// <summary>
        /// Called when the screen should close: on back, after a successful save or create, after
        /// an error, or when Init finds no options.
        /// </summary>
        private Action onComplete;

        private int languageIndex;
        private List<string> languageCodes;

        /// <summary>
        /// Level index as loaded in Init; edit saves send minLevel only when levelReqIndex differs
        /// from it.
        /// </summary>
        private int initialLevelReqIndex;
        private int levelReqIndex;

        /// <summary>
        /// The stored newbadge string of the edited clan, compared on save with the renderer's
        /// serialized badge.
        /// </summary>
        private string currentNewBadge;

        private List<int> levelReqs;

        private int permissionIndex;
        private List<ClanPermissionDef> clanPermissions;

        private string languageCode;

        public void Init(string state, Action onComplete)
        {
            this.onComplete = onComplete;
            
            languageCodes = KittyLocalizationManager.Instance.GetSupportedLanguageCodes();

            clanPermissions = ClanDataManager.ClanPermissions;
            levelReqs = ClanDataManager.ClanSettings.LevelReqs;
            //description
            descLabel.DefaultText = LocalizationUtils.Get("clan-enter-desc-default");
            

            // Every option list is indexed directly and cycled modulo its count, so an empty list
            // cannot be shown. The screen closes at once, and no panel or back-button handler is
            // registered.
            if (languageCodes.Count == 0 || clanPermissions.Count == 0 || levelReqs.Count == 0)
            {
                onComplete();
                return;
            }

            if (state == CREATE)
            {
                createEditUC.ChangeState(state);
                headerLabel.text = LocalizationUtils.Get("clan-create-header");
                enterNameLabel.text = LocalizationUtils.Get("clan-enter-name-default");
                createGuildBtnLabel.text = LocalizationUtils.Get("clan-finish-create", new Dictionary<string, string>()
                {
                    { "{VALUE}", ClanDataManager.ClanSettings.CostToCreate.ToString() },
                    { "{ICON}", ItemManager.GetIconAssetKey(ClanDataManager.ClanSettings.CurrencyToCreate) }
                });
                clanBadgeRenderer.SetRandomBadge();
                // Defaults to the current UI language, falling back to the first supported code
                // when it is not in the list.
                languageIndex = languageCodes.IndexOf(I2.Loc.LocalizationManager.CurrentLanguageCode);
                if ( languageIndex == -1)
                {
                    languageIndex = 0;
                }

                // Same fallback for the default minimum level: index 0 when the default is not a
                // configured requirement.
                levelReqIndex = levelReqs.IndexOf(ClanDataManager.ClanDefaults.MinLevel);
                if ( levelReqIndex == -1)
                {
                    levelReqIndex = 0;
                }

                // Single requires exactly one permission whose id equals the default; none or
                // several make it throw.
                permissionIndex = clanPermissions.IndexOf(clanPermissions.Single((x) => x.Id == ClanDataManager.ClanDefaults.Permission));
            }
            else if (state == EDIT)
            {
                createEditUC.ChangeState(state);
                ClanProxy clanProxy = ClientClanManager.ClientClanProxy();
                Clan clan = clanProxy.Clan;
                headerLabel.text = clan.displayName;
                
                if (!String.IsNullOrEmpty(clan.description))
                {
                    descLabel.text = clan.description;
                }
                
                //badge
                clanBadgeRenderer.ClanProxy = clanProxy;
                
                //language
                languageIndex = languageCodes.IndexOf(clan.language);
                if ( languageIndex == -1)
                {
                    languageIndex = 0;
                }

                int minLevel;
                // When the stored minLevel is not one of the configured requirements,
                // levelReqIndex is left as it was, which is zero on a fresh instance.
                ClanDataManager.TryGetClanProperty(clan, "minLevel", out minLevel);

                ClanDataManager.TryGetClanProperty(clan, "newbadge", out currentNewBadge);
                
                //minlevel
                if (levelReqs.Contains(minLevel))
                {
                    levelReqIndex = levelReqs.IndexOf(minLevel);
                }
                
                //permission
                permissionIndex = clanPermissions.IndexOf(clanPermissions.Single((x) => x.GSPermission == clan.joinPermission));
            }

            // In edit mode the permission index comes from Single on the clan's join permission,
            // which throws unless exactly one option carries it. languageCode is also rewritten by
            // every UpdateOptions call, and save reads it from there.
            languageCode = languageCodes[languageIndex];

            initialLevelReqIndex = levelReqIndex;

            enterNameLabel.ResetTextField();
            UpdateOptions();
            backgroundLayout.Reposition();
            
            // Dispose undoes both this panel registration and the back-button subscription.
            PanelManager.AddPanel(this.GetComponent<UIPanel>(), true);

            Core.InputManager.Instance.BackButtonPressed += OnBackButtonPressed;
        }

        /// <summary>
        /// Runs every frame: both fields are cut to their configured character limits and the
        /// description counter is refreshed. The counter shows 0 while the placeholder text is
        /// displayed.
        /// </summary>
        private void Update()
        {
            enterNameLabel.ClampToCharLimit(ClanDataManager.ClanSettings.NameCharacterLimit);

            int descriptionLimit = ClanDataManager.ClanSettings.DescriptionCharacterLimit;
            descLabel.ClampToCharLimit(descriptionLimit);

            descMaxCharLabel.text = LocalizationUtils.Get("n-of-m", new Dictionary<string, string>()
            { 
                { "{NUMERATOR}" , (!descLabel.IsDefaultText ? descLabel.text.Length.ToString() : "0")},
                { "{DENOMINATOR}" , descriptionLimit.ToString()}
            });
        }

        public void Dispose()
        {
            Core.InputManager.Instance.BackButtonPressed -= OnBackButtonPressed;
            PanelManager.RemovePanel(this.GetComponent<UIPanel>());
        }

        private void UpdateOptions()
        {
            languageCode = languageCodes[languageIndex];
            languageLabel.text = KittyLocalizationManager.Instance.GetLocalizedLanguageName(languageCode);
            
            int level = levelReqs[levelReqIndex];
            // A requirement of 0 is shown as the no-minimum text rather than as a number.
            if (level == 0)
            {
                minLevelLabel.text = LocalizationUtils.Get("clan-no-min");
            }
            else
            {
                minLevelLabel.text = level.ToString();
            }
            permissionLabel.text = LocalizationUtils.Get(clanPermissions[permissionIndex].DisplayId);
        }

        private void OnBackButtonPressed(System.Object sender, EventArgs e)
        {
            OnClose();
        }

        public void OnSave()
        {
            SaveChanges();
        }

        public void OnCreate()
        {
            if (!TestInput())
                return;

            // With premium currency, creation starts only when enough is available. With soft
            // currency, a shortfall opens a buy-through flow that calls CreateClan on success. Any
            // other currency type throws.
            if (ClanDataManager.ClanSettings.CurrencyToCreate == "premium")
            {
                //Premium currency purchase
                if (UIUtil.PremiumCurrencyAvailable(ClanDataManager.ClanSettings.CostToCreate))
                {
                    CreateClan();
                }
            }
            else if (ClanDataManager.ClanSettings.CurrencyToCreate == "soft")
            {
                // A positive result is the amount of soft currency the player lacks.
                if (UIUtil.GetMissingSoftCurrencyDelta(ClanDataManager.ClanSettings.CostToCreate) > 0)
                {
                    // buy-through
                    UIUtil.CreateAndShowMissingResourcesBuyThrough(
                        ClanDataManager.ClanSettings.CostToCreate, ClanDataManager.ClanSettings.PremiumBuyThrough, new Dictionary<string, long>(), UIUtil.MissingResourceIntention.BUY_MISSING,
                        "Guilds", "Purchase", "Create guild", string.Empty,
                        CreateClan, null);
                }
                else
                {
                    CreateClan();
                }
            }
            else
            {
                throw new InvalidOperationException(string.Format("Creating clans with currency type {0} is unsupported", ClanDataManager.ClanSettings.CurrencyToCreate));
            }
        }

        private void CreateClan()
        {
            // On success the creation cost is deducted locally with analytics, then
            // SaveChanges(false) pushes every setting to the new clan. On failure the error is
            // shown and closing follows.
            CreateClanOp createClanOp = new CreateClanOp(enterNameLabel.text);
            createClanOp.OperationSucceeded += (obj) => 
            {
                string currency = ClanDataManager.ClanSettings.CurrencyToCreate;
                int cost = ClanDataManager.ClanSettings.CostToCreate;

                // currency is consumed on creation.
                AnalyticsTracking analytics = new ItemBuyTracking("Create guild", 1, CurrencyType.AnalyticsConsts[currency], cost, "Guilds", string.Empty);
                PlayerModel.Instance.CurrencyConsume(currency, cost, analytics).Apply();

                // With isEdit false, every delta entry and the settings change are sent regardless
                // of what changed.
                SaveChanges(false);
            };

            createClanOp.OperationFailed += (error) =>
            {
                ClanContentVH.ShowClanError(error, OnClose);
            };


            createClanOp.StartTask();
        }

        private void SaveChanges(bool isEdit = true)
        {
            // Edit saves reach here straight from OnSave, so validation happens here for them; on
            // the create path the inputs were already checked in OnCreate.
            if (!TestInput())
                return;

            // The clan read here is the one all queued ops target; on the create path this runs
            // only after CreateClanOp has succeeded.
            Clan clan = gs.GS.Api.ClanManager.currentClan;
            AsyncTaskChain chain = new AsyncTaskChain();
            // Each delta entry is a two-element array of property key and value, and all of them
            // travel in one ApplyDeltaOp.
            List<object> delta = new List<object>();
            
            if (!isEdit || levelReqIndex != initialLevelReqIndex)
            {
                delta.Add(new object[] { "minLevel", levelReqs[levelReqIndex] });
            }

            // The serialized badge is compared with the newbadge value read in Init.
            if (!isEdit || clanBadgeRenderer.SerializeCurrentBadge() != currentNewBadge)
            {
                delta.Add(new object[] { "newbadge", clanBadgeRenderer.SerializeCurrentBadge() });
            }
            
            if (delta.Count > 0)
            {
                chain.AddTask(new ApplyDeltaOp(delta));
            }

            JoinPermission newPermission = clanPermissions[permissionIndex].GSPermission;
            //Add/Decline all pending people.
            bool changedPermissions = clan.joinPermission != newPermission;
            // Leaving the PENDING join mode resolves every outstanding request. Switching to AUTO
            // queues an accept for each pending user, and switching to RESTRICTED queues a
            // decline; any other target queues nothing. These tasks join the chain after the delta
            // op and before the settings change.
            if (changedPermissions && clan.joinPermission == JoinPermission.PENDING)
            {
                Action<string> respondTo = null;
                if (newPermission == JoinPermission.AUTO)
                {
                    respondTo = (userId) =>
                    {
                        chain.AddTask(new AcceptClanOp(clan, userId, new Dictionary<string, object>()));
                    };
                }
                else if(newPermission == JoinPermission.RESTRICTED)
                {
                    respondTo = (userId) =>
                    {
                        chain.AddTask(new DeclineClanOp(clan, userId));
                    };
                }
                
                if (respondTo != null)
                {
                    foreach (var key in clan.pending.Keys)
                    {
                        respondTo(key);
                    }
                }
            }

            var newImage = clanBadgeRenderer.SerializeCurrentBadge();
            // Placeholder text counts as an empty description.
            var newDescription = descLabel.IsDefaultText ? string.Empty : descLabel.text;
            // In edit mode the settings change is queued only when image, description, language or
            // permission differs. It carries the new description, language and permission together
            // with the clan's existing display image.
            if (!isEdit || newImage != clan.displayImage || newDescription != clan.description || languageCode != clan.language || changedPermissions)
            {
                chain.AddTask(new ChangeClanOp(clan, clan.displayImage, newDescription, languageCode, newPermission));
            }

            chain.TaskCompleted += delegate(IAsyncTask obj)
            { 
                // After the chain succeeds, the client proxy is refreshed, a CREATE or EDIT
                // analytics event is tracked and the screen closes. A failed refresh closes
                // without tracking.
                ClientClanManager.UpdateClientClanProxy(() =>
                {
                    if (isEdit)
                    {
                        AnalyticsManager.TrackEvent(new TeamEventHook(EDIT));
                    }
                    else
                    {
                        AnalyticsManager.TrackEvent(new TeamEventHook(CREATE));
                    }
                    OnClose();
                }, OnClose);
            };
            chain.TaskError += (IAsyncTask obj) => {
               // Shows the error response of the first failed task; the cast expects every queued
               // task to be an AsyncOpTask.
               AsyncOpTask errorTask = (AsyncOpTask)chain.FirstFailedTask;
               ClanContentVH.ShowClanError(errorTask.ErrorResponse, OnClose);
            };
            chain.StartTask();
        }

        private bool IsInputInvalid(TMP_InputFieldNGUI inputField)
        {
            // A field hidden in the hierarchy always passes. A visible field fails when it is
            // empty, still shows its placeholder, or contains a word the bad-word filter matches.
            return inputField.gameObject.activeInHierarchy && (inputField.IsEmpty || inputField.IsDefaultText || BadWordManager.Contains(inputField.text));
        }

        private bool TestInput()
        {
            if (IsInputInvalid(enterNameLabel))
            {
                var popupParams = new InvalidActionParams
                {
                    FloatingText = LocalizationUtils.Get("clan-name-invalid-error"),
                    UIPosition = createGuildBtnLabel.transform.position
                };
                WorldUI.Instance.InvalidActionManager.ShowInvalidAction(popupParams);
                return false;
            }
            else
            {
                // TrimStart(null) strips leading whitespace, and the trimmed text is written back
                // so later ops send it.
                enterNameLabel.text = enterNameLabel.text.TrimStart(null);
            }

            // The description is required too: while visible, empty or placeholder text blocks
            // saving.
            if (IsInputInvalid(descLabel))
            {
                var popupParams = new InvalidActionParams
                {
                    FloatingText = LocalizationUtils.Get("clan-desc-invalid-error"),
                    UIPosition = createGuildBtnLabel.transform.position
                };
                WorldUI.Instance.InvalidActionManager.ShowInvalidAction(popupParams);
                return false;
            }
            else
            {
                descLabel.text = descLabel.text.TrimStart(null);
            }

            return true;
        }

        public void OnClose()
        {
            if (onComplete != null)
                onComplete();
        }

        public void OnEditBanner()
        {
            var popParams = new Core.PropertyContainer();
            popParams.Add("CurrentBadge", clanBadgeRenderer.ClanBadge);
            // Opens the badge editor with the current badge; only the confirm callback applies the
            // result.
            PopupManager.Queue.Push("editClanBadge", OnEditBannerPopupConfrim, null, popParams);
        }

        private void OnEditBannerPopupConfrim(Kitty.UI.Popup.BasePopup popup)
        {
            EditClanBadgeUI editBannerView = popup as EditClanBadgeUI;
            if (editBannerView != null)
            {
                // The edited badge replaces the renderer's badge, and SaveChanges later serializes
                // it.
                clanBadgeRenderer.ClanBadge = editBannerView.GetClanBadgeRenderer().ClanBadge;
            }
        }
            
        public void OnLanguageLeft()
        {
            // Adding Count-1 and taking the remainder steps back one with wrap-around; with three
            // languages, index 0 becomes 2 and index 2 becomes 1.
            languageIndex += (languageCodes.Count - 1);
            languageIndex %= languageCodes.Count;
            UpdateOptions();
        }

        public void OnLanguageRight()
        {
            // Stepping right wraps from the last index back to 0.
            languageIndex += 1;
            languageIndex %= languageCodes.Count;
            UpdateOptions();
        }

        public void OnMinLevelLeft()
        {
            // Same wrap-around stepping as for languages, used here for level requirements and
            // below for permissions.
            levelReqIndex += (levelReqs.Count - 1);
            levelReqIndex %= levelReqs.Count;
            UpdateOptions();
        }

        public void OnMinLevelRight()
        {
            levelReqIndex += 1;
            levelReqIndex %= levelReqs.Count;
            UpdateOptions();
        }

        public void OnPermissionLeft()
        {
            permissionIndex += (clanPermissions.Count - 1);
            permissionIndex %= clanPermissions.Count;
            UpdateOptions();
        }

        public void OnPermissionRight()
        {
            permissionIndex += 1;
            permissionIndex %= clanPermissions.Count;
            UpdateOptions();
        }
    }
}
