/*
 * Drives the clan tab's content: a UIStateController switches between named layouts, and
 * UpdateClanView fills the info, join and competition parts from a ClanProxy. The component holds
 * no press logic of its own. Each public press callback forwards to a matching Action property
 * that outside code assigns, and does nothing while that property is unset. It also lends its
 * search-list button to other parents through ReparentSearchListButton and takes it back with
 * ReturnSearchListButton.
 */
using System.Collections.Generic;
using Kitty.DataModel.Clans;
using Kitty.Managers;
using Kitty.Social.Clans;
using Kitty.Social.Competitions;
using Kitty.UI;
using Kitty.UI.Popup;
using Kitty.UI.State;
using Kitty.Utils;
using TMPro;
using UnityEngine;
using gs;
using Kitty.Social.Chat;

namespace Kitty.Social
{
    public class ClanContentVH : MonoBehaviour
    {
        public const string ASSET_ID = "ClanTabContents";

        /// <summary>
        /// Builds a new array on each read, so a caller changing it doesn't affect later reads;
        /// ASSET_ID is the first entry.
        /// </summary>
        public static string[] AssetIds
        {
            get { return new string[] { ASSET_ID, "CreateEditClanUI", "ClanSearchItem", "ClanMemberInsert", "ClanRequestItem", "ClanPromotionUI", "RequestToJoinClanUI" }; }
        }

        /// <summary>
        /// SetContentState and GetContentState pass straight through to this controller, and
        /// UpdateClanView reads its current state to decide whether to refresh the edit button.
        /// </summary>
        [SerializeField] private UIStateController clanContentUC;

        //Clan Info
        [SerializeField, Header("Clan Info")] private TextMeshPro clanNameLabel;
        [SerializeField] private TextMeshPro clanDescLabel;
        [SerializeField] private TextMeshPro clanMemberCountLabel;
        [SerializeField] private ClanBadgeRenderer clanBadgeRenderer;
        [SerializeField] private TextMeshPro clanLanguageLabel;
        [SerializeField] private TextMeshPro clanMinLevelLabel;

        //Search
        [SerializeField, Header("Search")] private GameObject recommendedGuildsLabelGO;
        [SerializeField] private GameObject noResultsLabelGO;
        [SerializeField] private TMP_InputFieldNGUI searchTermLabel;
        [SerializeField] private UIWidget searchListButtonParent;
        [SerializeField] private UIButton searchListButton;
        [SerializeField] private TextMeshPro searchListButtonText;

        //Buttons
        [SerializeField, Header("Buttons")] private TextMeshPro createClanButtonText;
        [SerializeField] private TextMeshPro joinClanButtonText;
        [SerializeField] private UIButton joinClanButton;
        [SerializeField] private UIButton leaveClanButton;
        [SerializeField] private UIButton editClanButton;

        //Competition
        [SerializeField, Header("Competition")] private GameObject compComingSoonGO;
        [SerializeField] private GameObject compInfoGO;
        [SerializeField] private TextMeshPro currentLeagueLabel;
        [SerializeField] private UIAsyncTexture leagueTexture;
        [SerializeField] private TextMeshPro previousPlaceLabel;
        [SerializeField] private TextMeshPro previousPointsLabel;

        //states
        public const string CLAN_INFO = "ClanInfo";
        public const string NO_CLAN = "NoClan";
        public const string FIND_CLAN = "FindClan";
        public const string CLAN_REQUEST = "ClanRequest";
        public const string NO_CLAN_REQUEST = "NoClanRequest";
        public const string MY_CLAN = "MyClan";

        #region Button Event Handlers

        /// <summary>
        /// Each handler is assigned from outside and invoked by the matching press callback below;
        /// any of them may stay null.
        /// </summary>
        public System.Action FindClanPressed { get; set; }

        public System.Action CreateClanPressed { get; set; }

        public System.Action RequestToJoinPressed { get; set; }

        public System.Action ReportPressed { get; set; }

        public System.Action SearchPressed { get; set; }

        public System.Action ClearPressed { get; set; }

        public System.Action LeavePressed { get; set; }

        public System.Action EditPressed { get; set; }

        public System.Action ViewMembersPressed { get; set; }

        public System.Action GetMorePressed { get; set; }

        #endregion

        #region Init/Dispose

        /// <summary>
        /// The view starts hidden; Show must be called before the tab appears.
        /// </summary>
        public void Init()
        {
            this.Hide();
        }

        public void Dispose()
        {

        }

        #endregion

        /// <summary>
        /// Show and Hide check activeSelf first, so repeated calls don't call SetActive again.
        /// </summary>
        public void Show()
        {
            if (!this.gameObject.activeSelf)
            {
                this.gameObject.SetActive(true);
            }
        }

        public void Hide()
        {
            if (this.gameObject.activeSelf)
            {
                this.gameObject.SetActive(false);
            }
        }

        #region UI Callbacks

        /// <summary>
        /// The null check keeps a press harmless before a handler has been assigned.
        /// </summary>
        public void OnFindClanPressed()
        {
            if (this.FindClanPressed != null)
            {
                this.FindClanPressed();
            }
        }

        public void OnCreateClanPressed()
        {
            if (this.CreateClanPressed != null)
            {
                this.CreateClanPressed();
            }
        }

        public void OnRequestToJoinPressed()
        {
            if (this.RequestToJoinPressed != null)
            {
                this.RequestToJoinPressed();
            }
        }

        public void OnReportPressed()
        {
            if (this.ReportPressed != null)
            {
                this.ReportPressed();
            }
        }

        public void OnSearchPressed()
        {
            if (this.SearchPressed != null)
            {
                this.SearchPressed();
            }
        }

        public void OnClearPressed()
        {
            if (this.ClearPressed != null)
            {
                this.ClearPressed();
            }
        }

        public void OnLeavePressed()
        {
            if (this.LeavePressed != null)
            {
                this.LeavePressed();
            }
        }

        public void OnEditPressed()
        {
            if (this.EditPressed != null)
            {
                this.EditPressed();
            }
        }

        public void OnViewMembersPressed()
        {
            if (this.ViewMembersPressed != null)
            {
                this.ViewMembersPressed();
            }
        }

        public void OnGetMorePressed()
        {
            if (this.GetMorePressed != null)
            {
                this.GetMorePressed();
            }
        }
        #endregion

        public void SetContentState(string state)
        {
            this.clanContentUC.ChangeState(state);
        }

        public string GetContentState()
        {
            return this.clanContentUC.CurrentStateName;
        }

        /// <summary>
        /// Fills the create button's text through the "value_icon" template, with {VALUE} set to
        /// the creation cost and {ICON} set to the currency's icon key.
        /// </summary>
        public void UpdateForNoClan()
        {
            this.createClanButtonText.text = LocalizationUtils.Get("value_icon", new Dictionary<string, string>
            {
                {"{VALUE}", ClanDataManager.ClanSettings.CostToCreate.ToString()},
                {"{ICON}",  ItemManager.GetIconAssetKey(ClanDataManager.ClanSettings.CurrencyToCreate)}
            });
        }

        /// <summary>
        /// The edit button's visibility is refreshed only while the controller is already in
        /// MY_CLAN, so switch state before calling this if that button must be right.
        /// </summary>
        public void UpdateClanView(ClanProxy clanProxy)
        {
            gs.clan.Clan clan = clanProxy.Clan;

            this.clanNameLabel.text = clan.displayName;
            // Puts the clan id on its own line above the description; for example, id 42 gives
            // "#42".
            this.clanDescLabel.text = "#" + clan.id + "\n" + clan.description;
            // With 12 keys in players and a maximum of 30, {N} becomes 12 and {M} becomes 30.
            this.clanMemberCountLabel.text = LocalizationUtils.Get("clan-member-n-of-m", new Dictionary<string, string>
            {
                {"{N}", clan.players.Keys.Count.ToString()},
                {"{M}", ClanDataManager.ClanSettings.MaxMemberCount.ToString()}
            });
            this.clanLanguageLabel.text = LocalizationUtils.Get("clan-language-value", new Dictionary<string, string>
            {
                {"{VALUE}", KittyLocalizationManager.Instance.GetLocalizedLanguageName(clan.language)}
            });

            this.clanBadgeRenderer.ClanProxy = clanProxy;

            // A minimum level of 0 shows the localized "none" text instead of a number.
            int minLevel;
            ClanDataManager.TryGetClanProperty<int>(clan, "minLevel", out minLevel);

            string minLevelText = minLevel != 0
                ? minLevel.ToString()
                : LocalizationUtils.Get("clan-min-level-none");

            this.clanMinLevelLabel.text = LocalizationUtils.Get("clan-min-level-value", new Dictionary<string, string>
            {
                {"{VALUE}", minLevelText}
            });

            // The player counts as having already asked when their identity is in the clan's
            // pending map or a join cooldown for this clan applies. Either case disables the join
            // button and swaps its text.
            bool alreadyJoinRequested = clan.pending.ContainsKey(ServerIdentityManager.ClientIdentity);
            if (!alreadyJoinRequested)
            {
                alreadyJoinRequested = ClanDataManager.HasCooldownToJoin(clan.id);
            }

            // The join button is hidden entirely for restricted clans; otherwise its text comes
            // from the permission's definition.
            this.joinClanButton.gameObject.SetActive(clan.joinPermission != gs.clan.JoinPermission.RESTRICTED);
            this.joinClanButton.enabled = !alreadyJoinRequested;

            if (alreadyJoinRequested)
            {
                this.joinClanButtonText.text = LocalizationUtils.Get("clan-already-requested");
            }
            else
            {
                ClanPermissionDef joinDef = ClanDataManager.GetClanPermissionDef(clan.joinPermission);
                this.joinClanButtonText.text = LocalizationUtils.Get(joinDef.JoinButtonText);
            }

            if (this.clanContentUC.CurrentStateName == ClanContentVH.MY_CLAN)
            {
                this.editClanButton.gameObject.SetActive(ClanDataManager.CanManageDetails());
            }

            ClanCompetitionsData ccData = new ClanCompetitionsData(clan);
            LeagueDef leagueDef = null;
            CompetitionInstanceClanData prevDef = null;
            // The coming-soon panel and the info panel take opposite values of the same flag, so
            // exactly one of them is active.
            this.compComingSoonGO.SetActive(!SocialGate.ClanChatFeaturedEnabled);
            this.compInfoGO.SetActive(SocialGate.ClanChatFeaturedEnabled);

            if (ccData != null)
            {
                leagueDef = ClanDataManager.LeagueDefs[ccData.League];

                // Previous data is looked up only when a previous competition id is set. Otherwise
                // prevDef stays null, and the labels below show 0 points and the not-available
                // text.
                if (!string.IsNullOrEmpty(ccData.PreviousCompetition))
                {
                    prevDef = ccData.GetCompetitionInstanceData(ccData.PreviousCompetition);
                }
            }

            // With no league, the texture is given a null asset id alongside the not-available
            // label.
            if (leagueDef == null)
            {
                this.currentLeagueLabel.text = LocalizationUtils.Get("n-a");
                leagueTexture.SetTextureAssetId(null);
            }
            else
            {
                this.currentLeagueLabel.text = LocalizationUtils.Get(leagueDef.LeagueNameId);
                leagueTexture.SetTextureAssetId(leagueDef.LeagueIconId);
            }

            if (prevDef == null)
            {
                this.previousPointsLabel.text = "0";
                this.previousPlaceLabel.text = LocalizationUtils.Get("n-a");                
            }
            else
            {
                this.previousPointsLabel.text = prevDef.CurrentScore.ToString();

                // The place uses the one-based DisplayRank, so a stored rank of 0 shows as "1".
                // Without finalization results the place reads as not available, while the score
                // still shows.
                FinalizationResult finalResults = prevDef.FinalizationResult;

                if (finalResults == null)
                {
                    this.previousPlaceLabel.text = LocalizationUtils.Get("n-a");
                }
                else
                {
                    this.previousPlaceLabel.text = finalResults.DisplayRank;
                }
            }            
        }

        private void UpdateCompetitionData(LeagueDef leagueDef, FinalizationResult previousCompResults)
        {
        }

        /// <summary>
        /// Queues a one-button generic popup whose body text comes from the error; the callback
        /// handed to the queue runs onComplete when one was supplied.
        /// </summary>
        public static void ShowClanError(APIError clanError, System.Action onComplete = null)
        {
            PopupManager.Queue.Push("generic", (BasePopup obj) =>
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            }, null,
            new Core.PropertyContainer(new object[]
            {
                "numButtons", 1,
                "titleText", LocalizationUtils.Get("clan-error-dialog-title"),
                "bodyText", ClanErrorUtils.GetClanErrorString(clanError),
                "button1Text", LocalizationUtils.Get("ok")
            }), string.Empty);
        }

        #region Search Handling

        /// <summary>
        /// Because worldPositionStays is false, the button keeps its local position, rotation and
        /// scale under the new parent; it is also made visible.
        /// </summary>
        public void ReparentSearchListButton(Transform target)
        {
            this.searchListButtonParent.transform.SetParent(target, false);
            this.searchListButtonParent.gameObject.SetActive(true);
        }

        /// <summary>
        /// Moves the button back under this view (this SetParent overload keeps its world position)
        /// and hides it. Each step runs only when needed, so calling this when the button is
        /// already back and hidden changes nothing.
        /// </summary>
        public void ReturnSearchListButton()
        {
            if (this.searchListButtonParent.transform.parent != transform)
            {
                this.searchListButtonParent.transform.SetParent(this.transform);
            }

            if (this.searchListButtonParent.gameObject.activeSelf)
            {
                this.searchListButtonParent.gameObject.SetActive(false);
            }
        }

        public void SetSearchListButtonText(string text)
        {
            this.searchListButtonText.text = text;
        }

        #endregion
        /// <summary>
        /// CurrentSearchTerm reads the input field's text at the moment it is called.
        /// </summary>
        public TMP_InputFieldNGUI SearchTermLabel { get { return this.searchTermLabel; } }
        public string CurrentSearchTerm { get { return this.searchTermLabel.text; } }

        public GameObject RecommenedGuildLabelGO { get { return this.recommendedGuildsLabelGO; } }
        public GameObject NoResultsLabelGO { get { return this.noResultsLabelGO; } }
        public UIButton JoinClanButton { get { return this.joinClanButton; } }
        public UIButton LeaveClanButton { get { return this.leaveClanButton; } }
        public UIWidget SearchListButtonParent { get { return this.searchListButtonParent; } }
        public UIButton SearchListButton { get { return this.searchListButton; } }
    }
}
