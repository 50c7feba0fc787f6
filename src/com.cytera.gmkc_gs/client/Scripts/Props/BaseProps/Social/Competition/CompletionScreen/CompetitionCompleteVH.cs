/*
 * Drives the competition result screen. A finalization result is mapped to one of several
 * league-movement UI states, and the screen then shows the finish rank and the old and new league
 * icons. Bonus rewards switch to a separate state and fill reward views cloned from a hidden
 * template, reusing views already made. The bonus-claim and dismiss buttons only dispatch global
 * events and carry no payload.
 */
using System.Collections.Generic;
using Kitty.UI.State;
using Kitty.Social.Competitions;
using Core;
using UnityEngine;
using TMPro;
using Kitty.Managers;
using Kitty.DataModel;
using Kitty.UI;

namespace Kitty.Social
{
    public class CompetitionCompleteVH : BaseSocialVH
    {
        public const string ASSET_ID = "SocialCompetition_FundraiserComplete";

        private const string MOVE_UP = "MoveUp";
        private const string MOVE_DOWN_REWARD = "MoveDownReward";
        private const string MOVE_DOWN_NO_REWARD = "MoveDownNoReward";
        private const string STAY_THE_SAME_NOT_TOP_LEAUGE = "StayTheSameNotTopLeauge";
        private const string EARN_AT_LEAST_ONE_TO_MOVE_UP = "EarnAtLeastOneToMoveUp";
        private const string TOP_LEAUGE_NO_BONUS = "TopLeaugeNoBonus";
        private const string TOP_LEAUGE_WITH_BONUS = "TopLeaugeWithBonus";
        private const string SHOWING_BONUS_REWARD = "ShowingBonusReward";

        [SerializeField]
        private TextMeshPro finishRankLabel;

        [SerializeField]
        private UIStateController stateController;

        [SerializeField]
        private UILayout rewardLayout;

        [SerializeField]
        private LeagueRewardVH leagueRewardTemplate;

        [SerializeField]
        private UIAsyncTexture leagueOneTexture;

        [SerializeField]
        private UIAsyncTexture leagueTwoTexture;


        private List<LeagueRewardVH> rewardVHs = new List<LeagueRewardVH>();
        /// <summary>
        /// After OnDestroy sets the list to null, this returns a fresh empty list instead of null.
        /// </summary>
        public List<LeagueRewardVH> RewardVHs { get { return rewardVHs ?? new List<LeagueRewardVH>(); } }

        private void OnDestroy()
        {
      
            rewardVHs = null;
          
        }
        /// <summary>
        /// The checks run in order, so movement wins over league or reward status. Up gives MoveUp.
        /// Down gives MoveDownReward or MoveDownNoReward based on pending checkpoint rewards.
        /// Staying in the top league picks a state by bonus. Staying elsewhere gives
        /// StayTheSameNotTopLeauge when rewards are pending, and EarnAtLeastOneToMoveUp otherwise.
        /// </summary>
        public void ShowLeagueMovement(FinalizationResult results, bool pendingCheckpointRewards)
        {

            string leagueMovementState = null;
            if(results.Movement > 0)
            {
                leagueMovementState = MOVE_UP;
            }else if(results.Movement < 0)
            {
                leagueMovementState = pendingCheckpointRewards ? MOVE_DOWN_REWARD : MOVE_DOWN_NO_REWARD;
            }else if (results.NewLeague == ClanDataManager.TopLeagueDefId)
            {
                leagueMovementState = results.DoesClanGetBonus ? TOP_LEAUGE_WITH_BONUS : TOP_LEAUGE_NO_BONUS;
            }else if(pendingCheckpointRewards)
            {
                leagueMovementState = STAY_THE_SAME_NOT_TOP_LEAUGE;
            }
            else {
                leagueMovementState = EARN_AT_LEAST_ONE_TO_MOVE_UP;
            }

            stateController.ChangeState(leagueMovementState);


            finishRankLabel.text = results.DisplayRank;
            // The old league icon goes on the first texture and the new league icon on the second.
            SetLeagueTexture(results.OldLeague, leagueOneTexture);
            SetLeagueTexture(results.NewLeague, leagueTwoTexture);

        }
        
        /// <summary>
        /// The template is deactivated before cloning, so new clones start inactive until
        /// LeagueRewardVH.UpdateView activates them. Existing views are reused by index, and a new
        /// one is created only when there are fewer views than rewards.
        /// </summary>
        public void ShowBonusRewards(LootEntry[] bonusRewards)
        {
            //show the extra state
            stateController.ChangeState(SHOWING_BONUS_REWARD);
            //disable the template
            leagueRewardTemplate.gameObject.SetActive(false);

            for (int i =0; i < bonusRewards.Length; i++ ) { 
                
                //instantiate a new game object
                if(i >= rewardVHs.Count)
                {
                    LeagueRewardVH newLeagueReward = GameObject.Instantiate(leagueRewardTemplate) as LeagueRewardVH;
                    // Clones are parented next to the template, keeping local transform values, so
                    // that the reward layout holds them.
                    newLeagueReward.transform.SetParent(leagueRewardTemplate.transform.parent, false);
                    rewardVHs.Add(newLeagueReward);
                }

                //update the view
                rewardVHs[i].UpdateView(bonusRewards[i]);
            }
        }

        /// <summary>
        /// An empty id, or one with no league definition, leaves the texture as it was.
        /// </summary>
        private void SetLeagueTexture(string leagueId, UIAsyncTexture texture)
        {
            if (string.IsNullOrEmpty(leagueId))
                return;
            if(ClanDataManager.LeagueDefs.ContainsKey(leagueId))
                texture.TextureAssetId = ClanDataManager.LeagueDefs[leagueId].LeagueIconId;
        }

        public void OnGotoBonusPressed()
        {
            GlobalEventDispatcher.DispatchEvent("CLAN_COMP_LEAGUE_BONUS_CLAIM_PRESSED", null);
        }

        public void OnDismiss()
        {
            GlobalEventDispatcher.DispatchEvent("CLAN_COMP_LEAGUE_RESULT_DIMISS_PRESSED", null);
        }
    }
}
