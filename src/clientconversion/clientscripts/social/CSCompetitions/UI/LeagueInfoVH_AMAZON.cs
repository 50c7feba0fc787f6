/*
 * Shows one league row: its localized name, its icon, whether it is the player's current league
 * and whether it is active. The row tells listeners about presses through the global event
 * dispatcher, passing itself, so a handler can read LeagueId and ToolTipPosition.
 */
namespace Kitty.Social {
    using Kitty.Social.Clans;
    using Kitty.Social.Competitions;
    using Kitty.UI;
    using Kitty.UI.State;
    using Kitty.Utils;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using TMPro;

    public class LeagueInfoVH : BaseSocialVH {
        private const string ACTIVE = "Active";
        private const string INACTIVE = "Inactive";
        private const string ON = "On";
        private const string OFF = "Off";
        [SerializeField]
        private TextMeshPro leagueNameLabel;
        [SerializeField]
        private UIAsyncTexture leagueIcon;
        [SerializeField]
        private UIStateController currentLeagueSC;
        [SerializeField]
        private UIStateController activeLeagueSC;
        [SerializeField]
        private ClanBadgeRenderer badgeRenderer;
        [SerializeField]
        private VelvoVikUIButton leagueInfoButton;

        public void OnMoreInfoPressed() {
            Core.GlobalEventDispatcher.DispatchEvent("CLAN_COMP_LEAGUE_INFO_PRESSED", this);
        }

        /// <summary>
        /// The current league shows the client's clan badge and the "On" state. Any other league
        /// gets the "Off" state and its badge proxy is cleared to null, so a reused row never keeps
        /// a badge from before.
        /// </summary>
        public void UpdateView(LeagueDef leagueDef, bool currentLeague, bool isActive) {
            this.LeagueId = leagueDef.LeagueId;
            this.leagueNameLabel.text = LocalizationUtils.Get(leagueDef.LeagueNameId, (Dictionary<string, string>)null);
            this.leagueIcon.SetTextureAssetId(leagueDef.LeagueIconId);
            if (currentLeague) {
                this.badgeRenderer.ClanProxy = ClientClanManager.ClientClanProxy();
                this.currentLeagueSC.ChangeState("On");
            }
            else {
                this.currentLeagueSC.ChangeState("Off");
                this.badgeRenderer.ClanProxy = null;
            }
            // The active/inactive controller is optional; rows without one skip this step.
            if (this.activeLeagueSC != null) {
                this.activeLeagueSC.ChangeState(!isActive ? "Inactive" : "Active");
            }
        }

        public string LeagueId { get; private set; }

        /// <summary>
        /// Gives the world position of the info button, for placing a tooltip.
        /// </summary>
        public Vector3 ToolTipPosition {
            get {
                return this.leagueInfoButton.transform.position;
            }
        }
        }
}
