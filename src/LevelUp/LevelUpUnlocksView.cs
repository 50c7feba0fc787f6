/*
 * Builds the level-up unlock list and picks one of two containers for it. Init compares the total
 * width of all entries with the scroll view panel's width, then shows either the plain UILayout or
 * the scroll view with its UIGrid. The chosen mode is kept in useScrollView, so AddEntry and
 * UpdateView parent and lay out entries in the same container. Entry clones are created, tracked
 * and destroyed the same way as in LevelUpRewardsView.
 */
using System;
using System.Collections.Generic;
using Core;
using gs;
using Kitty.Utils;
using TMPro;
using UnityEngine;

namespace Kitty.UI.Popup
{
    public class LevelUpUnlocksView : MonoBehaviour
    {
        [Header("UI Variables")]
        [SerializeField, Tooltip("The ScrollView containing unlock entries.")]
        private UIScrollView unlocksUIScrollView;

        [SerializeField, Tooltip("The UIGrid container for unlock entries.")]
        private UIGrid unlocksUIGrid;

        [SerializeField, Tooltip("The UILayout container for unlock entries.")]
        private UILayout unlocksUILayout;  

        [SerializeField, Tooltip("The unlock entry view template.")]
        private LevelUpUnlockEntryView unlockEntryViewTemplate;

        /// <summary>
        /// Set only by Init, then read by AddEntry and UpdateView; it defaults to false, so entries
        /// added before any Init go under the layout.
        /// </summary>
        private bool useScrollView;

        private List<LevelUpUnlockEntryView> unlockEntryList = new List<LevelUpUnlockEntryView>();

        public void Init(List<LevelUpPopup.LevelUpItemVO> itemDefList)
        {
            if (unlockEntryViewTemplate != null)
                unlockEntryViewTemplate.gameObject.SetActive(false);

            ClearEntryList();

            // The template's UIWidget must exist, and its local width stands for every entry's
            // width in the fit test.
            float itemWidth = unlockEntryViewTemplate.GetComponent<UIWidget>().localSize.x;
            // For example, entries 120 wide times 5 items gives 600, which exceeds a 500-wide
            // panel and selects the scroll view, while 4 items (480) would fit and use the layout.
            useScrollView = (itemWidth * itemDefList.Count) > unlocksUIScrollView.panel.width;
            // Exactly one container is active at a time, and it is always the one that AddEntry
            // parents entries under.
            unlocksUILayout.gameObject.SetActive(!useScrollView);
            unlocksUIScrollView.gameObject.SetActive(useScrollView);

            for (int i = 0; i < itemDefList.Count; ++i)
            {
                LevelUpPopup.LevelUpItemVO item = itemDefList[i];
                AddEntry(item);
            }
        }

        public void Dispose()
        {
            ClearEntryList();
        }

        public void UpdateView()
        {
            for (int i = 0; i < unlockEntryList.Count; ++i)
            {
                unlockEntryList[i].UpdateView();
            }
            // The scroll path repositions the grid and then resets the scroll view, so the list
            // starts from its first entry after a refresh.
            if (useScrollView)
            {
                unlocksUIGrid.Reposition();
                unlocksUIScrollView.ResetPosition();
            }
            else
            {
                unlocksUILayout.Reposition();
            }
        }

        public void AddEntry(LevelUpPopup.LevelUpItemVO itemVO)
        {
            GameObject go = GameObjectUtils.Instantiate(unlockEntryViewTemplate.gameObject);
            go.SetActive(true);

            LevelUpUnlockEntryView entry = go.GetComponent<LevelUpUnlockEntryView>();
           
            entry.Init(itemVO);
            unlockEntryList.Add(entry);

            // The parent must match the active container chosen in Init, or entries would land
            // under a hidden object.
            Transform parent = (!useScrollView) ? unlocksUILayout.transform : unlocksUIGrid.transform;
            go.transform.SetParent(parent, false);
            go.transform.localScale = Vector3.one;

            if (useScrollView)
            {
                unlocksUIGrid.Reposition();
                unlocksUIScrollView.ResetPosition();
            }
            else
            {
                unlocksUILayout.Reposition();
            }
        }

        public void ClearEntryList()
        {
            if (unlockEntryList != null)
            {
                for (int i = 0; i < unlockEntryList.Count; ++i)
                {
                    LevelUpUnlockEntryView entry = unlockEntryList[i];

                    // Destroy is deferred until the end of the frame, so detaching first keeps a
                    // reposition in the same frame from laying out dying entries.
                    entry.Dispose();

                    // Detach it and destroy the game object
                    entry.transform.SetParent(null);
                    UnityEngine.Object.Destroy(entry.gameObject);
                }

                unlockEntryList.Clear();
            }
        }
    }
}
