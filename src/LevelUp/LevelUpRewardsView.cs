/*
 * Builds the level-up reward list by cloning a hidden entry template once per item, parenting each
 * clone under a UILayout and keeping the clones in rewardEntryList. Init replaces any earlier
 * entries, and ClearEntryList (also reached through Dispose) disposes and destroys every clone it
 * created. Entries only store their item in Init, so UpdateView must run after Init to fill their
 * labels and re-lay the row.
 */
using System;
using System.Collections.Generic;
using Core;
using gs;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.UI.Popup
{
    public class LevelUpRewardsView : MonoBehaviour
    {        
        [SerializeField]
        [Header("UI Variables")]
        [Tooltip("The UILayout container for reward entries.")]
        private UILayout rewardsUILayout;

        [SerializeField, Tooltip("The reward entry view template.")]
        private LevelUpRewardEntryView rewardEntryViewTemplate;

        [SerializeField]
        private GameObject currencyCapIncreasedLabel;

        /// <summary>
        /// Owns every clone made by AddEntry; ClearEntryList destroys exactly these objects and
        /// never the template.
        /// </summary>
        private List<LevelUpRewardEntryView> rewardEntryList = new List<LevelUpRewardEntryView>();

        public void Init(List<LevelUpPopup.LevelUpItemVO> itemDefList)
        {
            // The template stays inactive so it never shows as an extra entry; AddEntry activates
            // each clone itself.
            if (rewardEntryViewTemplate != null)
                rewardEntryViewTemplate.gameObject.SetActive(false);

            // Clearing first makes a second Init replace the old entries instead of appending to
            // them.
            ClearEntryList();

            for (int i = 0; i < itemDefList.Count; ++i)
            {
                LevelUpPopup.LevelUpItemVO itemVO = itemDefList[i];
                AddEntry(itemVO);
            }

            // The label is toggled on every Init, so it also hides again when the soft currency
            // cap check returns false.
            currencyCapIncreasedLabel.SetActive(PlayerModel.Instance.SoftCurrencyCapCurve.SoftCurrencyCapIncreasedForLevel());
        }

        public void Dispose()
        {
            ClearEntryList();
        }

        public void UpdateView()
        {
            for (int i = 0; i < rewardEntryList.Count; ++i)
            {
                rewardEntryList[i].UpdateView();
            }

            rewardsUILayout.Reposition();
        }

        public void AddEntry(LevelUpPopup.LevelUpItemVO itemVO)
        {
            // The clone copies the template's inactive state, hence the explicit SetActive(true)
            // on the next line.
            GameObject go = GameObjectUtils.Instantiate(rewardEntryViewTemplate.gameObject);
            go.SetActive(true);

            LevelUpRewardEntryView entry = go.GetComponent<LevelUpRewardEntryView>();
            
            entry.Init(itemVO);

            rewardEntryList.Add(entry);

            // Passing false keeps the clone's local position, rotation and scale rather than its
            // world values; the scale is then forced to one.
            go.transform.SetParent(rewardsUILayout.transform, false);
            go.transform.localScale = Vector3.one;

            // This runs on every add, so Init with n items lays the row out n times.
            rewardsUILayout.Reposition();
        }

        public void ClearEntryList()
        {
            if (rewardEntryList != null)
            {
                for (int i = 0; i < rewardEntryList.Count; ++i)
                {
                    LevelUpRewardEntryView entry = rewardEntryList[i];

                    // Each entry is disposed before it is destroyed, and it is detached below
                    // because Object.Destroy is deferred until the end of the frame, so a
                    // Reposition in the same frame would otherwise still count it.
                    entry.Dispose();

                    // Detach it and destroy the game object
                    entry.transform.SetParent(null);
                    UnityEngine.Object.Destroy(entry.gameObject);
                }

                rewardEntryList.Clear();
            }
        }
    }
}
