using Kitty.DataModel;
using Kitty.DataModel.Buildings;
using Kitty.DataModel.Fishing;
using Kitty.Managers;
using Kitty.UI.State;
using Kitty.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Kitty.GameStates.World.UI.Feeding.Main
{
    /// <summary>
    /// For a single building, displays a set of fish stocked at that building with quantities.
    /// </summary>
    public class FeedingMenuFishView : MonoBehaviour
    {
        #region Config

        [SerializeField] private UILayout uiLayout = null;
        [SerializeField] private FeedingMenuFishEntry fishEntryTemplate = null;

        /// <summary>
        /// Displayed when there are no fish at this building, or the menu is gated by level.
        /// </summary>
        [SerializeField] private GameObject noFishAvailableState = null;

        #endregion

        #region Members

        /// <summary>
        /// If this is true, will order fish from lowest feeding value to highest fish feeding value.
        /// Otherwise, order fish from highest feeding value to lowest food feeding value.
        /// </summary>
        [SerializeField] private bool useAscendingPointOrder = true;

        /// <summary>
        /// Entries are owned by this view and destroyed only in ClearBuildingEntries.
        /// </summary>
        private List<FeedingMenuFishEntry> fishEntries = new List<FeedingMenuFishEntry>();
        private FeedingMenu feedingMenu = null;

        /// <summary>
        /// <see cref="TransitionViewOut"/>.
        /// </summary>
        private bool transitionedOut = false;

        #endregion

        #region Initialization and cleanup

        public void Init(FeedingMenu feedingMenu)
        {
            this.feedingMenu = feedingMenu;

            // Hide the template
            if (fishEntryTemplate != null)
            {
                // The template stays in the scene only as the source for Instantiate. It is hidden
                // so it never shows as an entry itself.
                fishEntryTemplate.gameObject.SetActive(false);
            }

            // Reset so a re-initialised view can transition out again.
            transitionedOut = false;
        }

        public void Dispose()
        {
            noFishAvailableState.SetActive(false);

            ClearBuildingEntries();
        }

        #endregion

        #region Update

        public void UpdateView()
        {
            transitionedOut = false;

            int countZero = 0;
            foreach (FeedingMenuFishEntry fishEntry in fishEntries)
            {
                if (fishEntry.UpdateView() == false)
                {
                    countZero += 1;
                }
            }

            // The empty state also shows when there are no entries, because 0 == 0.
            noFishAvailableState.SetActive(countZero == fishEntries.Count);
        }

        #endregion

        #region In transition

        public void TransitionViewIn(BuildingBonusVO toBuilding)
        {
            noFishAvailableState.SetActive(false);

            ClearBuildingEntries();

            // Get bonus fish for this building
            BuildingBonusDef bonusDef = BuildingBonusManager.GetBaseBuildingBonusDef(toBuilding.BuildingId);
            // The building's own fish comes first, then the wildcards. Distinct keeps a fish once
            // when both lookups yield equal defs, for example when the building's fish is itself a
            // wildcard.
            var bonusFish = new[] { ItemManager.GetItemDef<FishItemDef>(bonusDef.ItemId) };
            IEnumerable<FishItemDef> fishForBuilding = bonusFish.Concat(FishingManager.GetWildcardFishItemDefs()).Distinct();

            // Order fish by feeding value
            fishForBuilding = useAscendingPointOrder ?
                fishForBuilding.OrderBy(fish => fish.FeedingValue) : // Higher Quality takes precedence starting at the left (i.e. the LitterBox building)
                fishForBuilding.OrderByDescending(fish => fish.FeedingValue); // Higher Quality takes precedence closer to the throw button at the bottom

            // For each fish item, try creating a fish entry for it
            foreach (FishItemDef fishItemDef in fishForBuilding)
            {
                // Only display fish entries for that are owned (whether they can currently be used or not)
                bool entryAdded = InventoryManager.HasAtleast(fishItemDef.Id, 1);
                // Fish with zero quantity never get an entry, so later quantity changes cannot add
                // one without calling TransitionViewIn again.
                if (entryAdded)
                {
                    // Create fish entry
                    CreateFishEntry(fishItemDef);
                }                
            }

            // Set tooltip show sides
            for (int i = 0; i < fishEntries.Count; ++i)
            {
                FeedingMenuFishEntry fishEntry = fishEntries[i];
                // With more than two entries the first two use LEFT and the rest RIGHT; with two
                // or fewer, only index 0 uses LEFT. Four entries give L, L, R, R; two give L, R.
                fishEntry.TooltipShowSide = GetTooltipShowSide(i, fishEntries.Count);
            }

            // If all are unavailable (fish not owned)
            noFishAvailableState.SetActive(fishEntries.Count == 0);

            // Re-layout
            uiLayout.repositionNow = true;
            // Runs after every entry is parented, so the layout includes all of them.
            uiLayout.Reposition();

            // This also clears transitionedOut and recomputes the empty state from the entries'
            // own results.
            UpdateView();
        }

        #endregion

        #region Out transition

        /// <remarks>
        /// Closing the menu triggers a transition out; however, only fish quantities that are greater than zero actually transition out.
        /// Since fish that are depleted by my zero at the switch state, the closing animation visualizes that they are,
        /// in fact, not flying away.
        /// </remarks>
        public void TransitionViewOut()
        {
            // Already called, so do not call again
            if (transitionedOut)
            {
                // Entries animate out at most once per show; TransitionViewIn, UpdateView and Init
                // clear the flag.
                return;
            }

            transitionedOut = true;

            noFishAvailableState.SetActive(false);

            // For each fish item, transition it away
            foreach (FeedingMenuFishEntry fishEntry in fishEntries)
            {
                // Only transition away entries with quantity greater than zero; otherwise, we get duplicate animations--ours and then the state switch animations
                bool fishAvailable = fishEntry.CurrentQuantity > 0;
                // Passing null means no completion callback is wanted.
                if (fishAvailable)
                {
                    // Do not double up on the animations
                    fishEntry.TransitionOut(null);
                }
            }
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Fish view specific.
        /// </summary>
        private void CreateFishEntry(FishItemDef fishItemDef)
        {
            // The clone keeps the template's active state, which Init hid.
            FeedingMenuFishEntry fishEntry = ((GameObject)Instantiate(fishEntryTemplate.gameObject)).GetComponent<FeedingMenuFishEntry>();

            // Initialize
            fishEntry.Init(fishItemDef, feedingMenu, this);

            // Parent
            fishEntry.transform.SetParent(uiLayout.transform, false);

            // Reset transform
            fishEntry.transform.localPosition = Vector3.zero;
            // SetParent used worldPositionStays false, so these values are local to uiLayout;
            // Reposition places the entry afterwards.
            fishEntry.transform.localRotation = Quaternion.identity;

            fishEntries.Add(fishEntry);
        }

        /// <summary>
        /// Fish view specific.
        /// </summary>
        private void ClearBuildingEntries()
        {
            foreach (FeedingMenuFishEntry fishEntry in fishEntries)
            {
                fishEntry.Dispose();
                // Destroy is deferred to the end of the frame, so the list is cleared right away
                // and new entries never mix with dying ones.
                Destroy(fishEntry.gameObject);
            }

            fishEntries.Clear();
        }

        /// <summary>
        /// Fish view specific.
        /// </summary>
        public TooltipManager.TooltipShowSide GetTooltipShowSide(int index, int count)
        {
            // Show more than 2
            if (count > 2)
            {
                // First two items
                if (index < 2)
                {
                    // Indices 0 and 1 use LEFT when there are more than two entries.
                    return TooltipManager.TooltipShowSide.LEFT;
                }

                // Rest of the items
                return TooltipManager.TooltipShowSide.RIGHT;
            }

            // Show 2 and less
            if (index > 0)
            {
                return TooltipManager.TooltipShowSide.RIGHT;
            }

            return TooltipManager.TooltipShowSide.LEFT;
        }

        #endregion
    }
}
