/*
 * Presents a grid of cat entries for choosing which cat to feed, plus a strip of wildcard fish
 * icons showing the player's counts. SelectCat loads the menu, wires its Completed event to the
 * loader's complete action and the caller's callback, and reports a canceled result if loading
 * fails. Init fills the fish icons in ascending feeding value. It then lays out one entry per
 * available building that has a primary character, cloning template rows and entries. Clicking an
 * entry stores the selection and hides the menu; the close callback given to the base menu raises
 * Completed with whatever selection is stored.
 */
namespace Kitty.GameStates.World.UI.Feeding.CatSelector {
    /// <summary>
    /// This UI allows the user to pick which cat they want to feed
    /// </summary>
    public class CatSelectorMenu : Kitty.UI.BaseMenu {
        /// <summary>
        /// Value passed back to SelectCat callers; Building and Character are left unset when
        /// Canceled is true.
        /// </summary>
        public struct SelectionResult {
            /// <summary>
            /// Did the user hit the backbutton before making a selection?
            /// </summary>
            public bool Canceled { get; set; }
            
            /// <summary>
            /// The selected building
            /// </summary>
            public Kitty.GameStates.World.Buildings.BaseBuilding Building { get; set; }
            
            /// <summary>
            /// The cat that is part of the building. Null if the building has no cat (e.g. bakery)
            /// </summary>
            public Kitty.DataModel.CharacterDef Character { get; set; }
        }
        
        public class CompletedEventArgs : System.EventArgs {
            public CompletedEventArgs (Kitty.GameStates.World.UI.Feeding.CatSelector.CatSelectorMenu.SelectionResult result) {
                Result = result;
            }
            public Kitty.GameStates.World.UI.Feeding.CatSelector.CatSelectorMenu.SelectionResult Result { get; private set; }
        }
        
        public const string ASSET_ID = "FeedingSelectCatUI";
        private static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger<CatSelectorMenu>();
        /// <summary>
        /// Stays canceled unless OnEntryClicked replaces it, so Completed reports a cancellation
        /// when no entry was picked.
        /// </summary>
        private CatSelectorMenu.SelectionResult selectionResult = new CatSelectorMenu.SelectionResult { Canceled = true };
        /// <summary>
        /// Fixed icon slots for wildcard fish; slots beyond the number of defined wildcard fish are
        /// hidden in Init.
        /// </summary>
        [UnityEngine.SerializeField()]
        private Kitty.UI.Items.ItemIcon[] wildcardFish;
        /// <summary>
        /// Templates cloned for every entry and row; both are deactivated at the end of Init so
        /// only the clones show.
        /// </summary>
        [UnityEngine.SerializeField()]
        private CatEntry templateCatEntry;
        [UnityEngine.SerializeField()]
        private UILayout templateRow;
        /// <summary>
        /// Entries per row before a new row is started; the last row is padded to this count with
        /// inactive fillers.
        /// </summary>
        [UnityEngine.SerializeField()]
        private int entriesPerRow = 4;
        
        /// <summary>
        /// Initialized with an empty delegate, so raising it needs no null check.
        /// </summary>
        public event System.EventHandler<Kitty.GameStates.World.UI.Feeding.CatSelector.CatSelectorMenu.CompletedEventArgs> Completed = delegate { };
        
        protected override bool CloseOnBackButton { get { return true; } }
        
        public CatSelectorMenu () {}
        
        /// <summary>
        /// Load the CatSelectorMenu and show it.
        /// The provided callback will be invoked after it is closed
        /// </summary>
        public static void SelectCat (System.Action<Kitty.GameStates.World.UI.Feeding.CatSelector.CatSelectorMenu.SelectionResult> onCompleted) {
            // The first callback receives the loaded menu and a complete action; the second
            // reports whether loading succeeded.
            WorldViewerUI.Instance.LoadAndShow<CatSelectorMenu>(ASSET_ID, (CatSelectorMenu menu, System.Action complete) => {
                // The subscription is made before Init, which hands base.Init the callback that
                // raises Completed.
                menu.Completed += (sender, e) => {
                    complete();
                    onCompleted(e.Result);
                };
                menu.Init();
            }, (bool success) => {
                // On a failed load the menu never exists to raise Completed, so the caller is
                // given a canceled result here instead.
                if (!success) {
                    onCompleted(new CatSelectorMenu.SelectionResult { Canceled = true });
                }
            });
        }
        
        public void Init () {
            base.Init(() => Completed(this, new CatSelectorMenu.CompletedEventArgs(selectionResult)));
            
            System.Collections.Generic.IEnumerable<Kitty.DataModel.Fishing.FishItemDef> wildcardFishDefs = Kitty.Managers.FishingManager.GetWildcardFishItemDefs();
            // Wildcard fish are paired with icon slots in ascending FeedingValue order. For
            // example, three fish and four slots fill the first three slots and hide the fourth;
            // fish beyond the slot count are ignored.
            using (System.Collections.Generic.IEnumerator<Kitty.DataModel.Fishing.FishItemDef> fishEnumerator = System.Linq.Enumerable.OrderBy(wildcardFishDefs, fishDef => fishDef.FeedingValue).GetEnumerator()) {
                foreach (Kitty.UI.Items.ItemIcon icon in wildcardFish) {
                    if (fishEnumerator.MoveNext()) {
                        string itemId = fishEnumerator.Current.Id;
                        icon.ItemId = itemId;
                        icon.Quantity = (int)Kitty.Managers.InventoryManager.InventoryItemCount(itemId);
                    } else {
                        icon.gameObject.SetActive(false);
                    }
                }
            }
            
            // A row is created up front, so the padding loop below has a row even when no building
            // qualifies.
            UILayout row = InstantiateRow();
            int entriesInRow = 0;
            // Only buildings listed in BuildingBonusManager.ValidBuildings are candidates. Missing
            // or unavailable buildings are skipped silently, while a missing character is logged.
            foreach (System.Collections.Generic.KeyValuePair<string, Kitty.DataModel.BuildingBonusDef> entry in Kitty.Managers.BuildingBonusManager.ValidBuildings) {
                Kitty.GameStates.World.Buildings.BaseBuilding building = Kitty.Managers.BuildingManager.GetBuilding(entry.Key);
                if (building == null || !building.Available) {
                    continue;
                }
                Kitty.DataModel.CharacterDef character = Kitty.Characters.CharacterManager.GetPrimaryCharacterDefAtBuilding(entry.Key);
                if (character == null) {
                    logger.Warn("No character associated with building {0}; cannot render in cat selector", new object[] { entry.Key });
                    continue;
                }
                InstantiateEntry(row.transform, building, character, entry.Value);
                // Pre-increment counts the entry just added. With four per row, the fourth entry
                // resets the count and opens a fresh row, so a full final row leaves an empty new
                // row behind.
                if (++entriesInRow >= entriesPerRow) {
                    entriesInRow = 0;
                    row = InstantiateRow();
                }
            }
            // Pads the last row with inactive clones up to entriesPerRow. For example, 6 entries
            // at 4 per row leave 2 entries in the last row and 2 fillers are added; after 8
            // entries the empty final row receives 4 fillers.
            for (; entriesInRow < entriesPerRow; entriesInRow++) {
                UnityEngine.GameObject filler = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(templateCatEntry.gameObject);
                filler.transform.SetParent(row.transform, false);
                filler.SetActive(false);
            }
            // Templates are hidden only after all cloning, so the clones keep the active state
            // they were copied with, while fillers are deactivated explicitly.
            templateRow.gameObject.SetActive(false);
            templateCatEntry.gameObject.SetActive(false);
        }
        
        protected override void OnShowMenu () {
            base.OnShowMenu();
            foreach (UILayout layout in GetComponentsInChildren<UILayout>()) {
                // Repositioning is deferred by one frame for every UILayout below this menu,
                // including the rows cloned in Init.
                Core.DelayedCallController.WaitForNextFrame(layout.Reposition);
            }
        }
        
        private UILayout InstantiateRow () {
            UILayout row = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(templateRow.gameObject).GetComponent<UILayout>();
            // A cloned row carries copies of the template's children, so they are destroyed to
            // leave the row empty; Unity performs Destroy at the end of the frame.
            foreach (UnityEngine.Transform child in row.transform) {
                UnityEngine.Object.Destroy(child.gameObject);
            }
            // The row is parented beside the template with worldPositionStays false, so its local
            // layout values are kept.
            row.transform.SetParent(templateRow.transform.parent, false);
            return row;
        }
        
        private CatEntry InstantiateEntry (UnityEngine.Transform parent, Kitty.GameStates.World.Buildings.BaseBuilding building, Kitty.DataModel.CharacterDef character, Kitty.DataModel.BuildingBonusDef bonusDef) {
            CatEntry entry = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(templateCatEntry.gameObject).GetComponent<CatEntry>();
            // The handler is attached before Init, so every entry routes its click to
            // OnEntryClicked.
            entry.Clicked += OnEntryClicked;
            entry.transform.SetParent(parent, false);
            entry.Init(building, character, bonusDef);
            return entry;
        }
        
        private void OnEntryClicked (object sender, System.EventArgs e) {
            CatEntry entry = (CatEntry)sender;
            // Canceled is left at its default of false, marking a real choice before the menu
            // hides.
            selectionResult = new CatSelectorMenu.SelectionResult { Building = entry.Building, Character = entry.Character };
            Hide(false);
        }
    }
}
