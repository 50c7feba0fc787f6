/*
 * One row in the clan member list, showing a member's contact, role-dependent buttons and clan
 * competition status. Init stores the member, clan and leaderboard entry and calls UpdateView,
 * which resolves the member's role, picks Self, Manage or View to decide which buttons show, fills
 * the score label and then lays the row out again. ClanMemberList reuses rows by calling Init
 * again with other members, and Dispose only drops references so the GameObject can be reused.
 */
using Kitty.Managers;
using Kitty.Social.Competitions;
using Kitty.Social.Contacts;
using Kitty.Social.UI;
using Kitty.UI;
using Kitty.Utils;
using TMPro;
using UnityEngine;

namespace Kitty.Social
{
    public class ClanMemberItem : MonoBehaviour
    {
        public const string ASSET_ID = "ClanMemberInsert";

        public enum MemberItemState
        {
            Manage,
            View,
            Self
        } 

        [SerializeField] private ContactRenderer contactRenderer;
        [SerializeField] private UIPanel imageMask;
        [SerializeField] private GameObject achievementFooter;
        [SerializeField] private TextMeshPro lastAchievementLabel;
        [SerializeField] private TextMeshPro achievementTimestampLabel;
        [SerializeField] private TextWidgetSizeSetter nameSizeSetter;
        [SerializeField] private UILayout nameLevelLayout;
        [SerializeField] private UILayout rightSideLayout;        
        [SerializeField] private GameObject visitButtonGO;
        [SerializeField] private GameObject manageButtonGO;

        [SerializeField] private GameObject compScoreGO;
        [SerializeField] private TextMeshPro compScoreLabel;

        private ClanVH clanVH;
        private Contact contact;
        private gs.clan.Clan clan;
        private LeaderboardEntryVO leaderboardEntry;

        public Contact Contact
        {
            get
            {
                return contact;
            }
        }
    
        /// <summary>
        /// Set in UpdateView; it is null for a contact with no role in the clan, and
        /// ClanMemberList's sort compares its GSRank.
        /// </summary>
        public Kitty.DataModel.Clans.ClanRoleDef MemberRole
        {
            get;
            private set;
        }



        /// <summary>
        /// maskDepth becomes the depth of the picture mask panel; ClanMemberList passes its scroll
        /// view panel depth plus one.
        /// </summary>
        public void Init(ClanVH clanVH, Contact contact, gs.clan.Clan clan, int maskDepth, LeaderboardEntryVO leaderboardEntry)
        {
            this.clanVH = clanVH;
            this.contact = contact;
            this.clan = clan;
            this.leaderboardEntry = leaderboardEntry;

            contactRenderer.Contact = this.contact;
            imageMask.depth = maskDepth;
            UpdateView();
        }

        private void UpdateView()
        {
            achievementFooter.SetActive(false);
            contactRenderer.SetShowClanRank(true, false);

            contactRenderer.Contact = contact;
            // Looks the member up by UserId when the clan's player table has it, otherwise by
            // SanitizedUserId; this id drives both the role lookup and the manage check.
            string playerId = clan.players.ContainsKey(contact.UserId) ? contact.UserId : contact.SanitizedUserId;
            MemberRole = ClanDataManager.GetClanRoleDef(clan, playerId);
            // A contact without a clan role is hidden instead of drawn.
            if(MemberRole == null)
            {
                Hide();
                return;
            }
            gameObject.SetActive(true);

            // Self wins over Manage, so the player never gets visit or manage buttons on their own
            // row; others get manage only when the client may manage them, and visit only when
            // visiting is enabled.
            MemberItemState state = MemberItemState.View;
            if(this.contact.UserId == ServerIdentityManager.ClientIdentity)
            {
                state = MemberItemState.Self;
            }
            else if(ClanDataManager.CanManagePlayer(playerId))
            {
                state = MemberItemState.Manage;
            }

            switch(state)
            {
                case MemberItemState.Manage:
                    visitButtonGO.SetActive(SocialGate.VisitingFeatureEnabled);
                    manageButtonGO.SetActive(true);
                    break;

                case MemberItemState.View:
                    visitButtonGO.SetActive(SocialGate.VisitingFeatureEnabled);
                    manageButtonGO.SetActive(false);
                    break;

                case MemberItemState.Self:
                    visitButtonGO.SetActive(false);
                    manageButtonGO.SetActive(false);
                    break;
            }

            
            // No entry means no competition data for this member or the feature is off, so the
            // score box hides.
            if (this.leaderboardEntry == null)
            {
                compScoreGO.SetActive(false);
            }
            else
            {
                compScoreGO.SetActive(true);
                switch (this.leaderboardEntry.participation)
                {
                    case LeaderboardEntryVO.ParticipationType.Active:
                        compScoreLabel.text = this.leaderboardEntry.playerScore.ToString();
                        break;

                    case LeaderboardEntryVO.ParticipationType.NewMember:
                        compScoreLabel.text = LocalizationUtils.Get("clan-comp-will-join-next-status");
                        break;

                    case LeaderboardEntryVO.ParticipationType.OptOut:
                        compScoreLabel.text = LocalizationUtils.Get("clan-comp-not-participating-status");
                        break;

                    // Abandoned and any other participation also hide the score box.
                    default:
                        compScoreGO.SetActive(false);
                        break;
                }
            }

            // Sizing the name widget before repositioning lets both layouts place items around the
            // new text width.
            nameSizeSetter.SetWidgetToTextSize();
           
            nameLevelLayout.Reposition();            
            rightSideLayout.Reposition();
        }

        public void Dispose()
        {
            // Only references are cleared; the GameObject stays for reuse or for ClanMemberList to
            // destroy.
            contactRenderer.Contact = null;
            clanVH = null;
            contact = null;
            clan = null;
            leaderboardEntry = null;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void OnVisitPresssed()
        {
            // The gate is checked again here, so a press does nothing while visiting is disabled.
            if (SocialGate.VisitingFeatureEnabled)
            {
                clanVH.OnVisitPlayerClicked(contact.UserId);
            }
        }

        public void OnManageUser()
        {
            clanVH.OpenClanPromotion(contact, clan);
        }
    }
}
