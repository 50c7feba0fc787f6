using System.Collections.Generic;
using UnityEngine;
using Kitty;
using Kitty.UI.Popup;


namespace Kitty.UI.Popup
{ 
    /// <summary>
    /// Pop-up that offers to spend to continue. It shows body text, a progress bar or a grid of
    /// missing resources, checked in that order of priority.
    /// </summary>
    public class SpendToContinuePopup : BasePopup 
    {
        [SerializeField] private TMPro.TextMeshPro headerLabel;                         // Text at top of the popup.
        [SerializeField] private TMPro.TextMeshPro subHeaderLabel;                      // Text in the middle (right below header).
        [SerializeField] private TMPro.TextMeshPro bodyLabel;                           // Text at the bottom of the popup.
        [SerializeField] private TMPro.TextMeshPro spendButtonLabel;                    // Text on the primary CTA button.
        [SerializeField] private TMPro.TextMeshPro progressLabel;                       // Text on top of the Progress Bar.
        [SerializeField] private UIProgressBar progressBar;                             // Progress bar to show progress.
        [SerializeField] private ResourceItemEntry resourceItemEntryTemplate;           // Entries for resources inside the grid.
        [SerializeField] private UIGrid itemGrid;                                       // Grid to hold resource item entries.
        [SerializeField] private int maxEntriesForNormalSize = 4;   // Maximum number of items allowed in the UI before box items go smaller.
        [SerializeField] private int normalSizeCellWidth = 290;     // The base cell width values displayed by the item grid for normal size.
        [SerializeField] private int smallSizeCellWidth = 250;      // The base cell width values displayed by the item grid for small size.

        private List<ResourceItemEntry> resourceItemEntries = new List<ResourceItemEntry>(); // A list of Resource Item Entries used by this pop-up.

        public override void Init(PopupDef popupDef, System.Action<BasePopup> ctaCallback, System.Action<BasePopup> cancelCallback, Core.PropertyContainer properties)
        {
            base.Init(popupDef, ctaCallback, cancelCallback, properties);
            
            // If set disable the template so that its not visible in scene.
            if (resourceItemEntryTemplate != null)
            {
                resourceItemEntryTemplate.gameObject.SetActive(false); 
            }            
            
            // Pre-check we are clear of existing progress values from view.
            progressLabel.text = string.Empty;
            // The progress bar starts hidden, and only the progress branch below shows it again.
            progressBar.gameObject.SetActive(false); 

            // A missing property becomes an empty string, so unset body text falls through to the
            // progress bar or item grid branch.
            headerLabel.text = GetPropertyString("headerText");
            subHeaderLabel.text = GetPropertyString("subHeaderText");
            bodyLabel.text = GetPropertyString("bodyText");

            // If spend currency exists then preferably show number and hard currency icon on cta button; else show default text.
            if (!properties.ContainsKey("hardCurrencyCost"))
            {
                spendButtonLabel.text = Kitty.Utils.LocalizationUtils.Get("cta-start-now");
            }
            else
            {
                // The text from spendCTATextId is localized with {VALUE} replaced by the cost and
                // {ICON} by the icon key.
                spendButtonLabel.text = 
                    Kitty.Utils.LocalizationUtils.Get
                    (
                        GetPropertyString("spendCTATextId"),
                        new Dictionary<string, string>
                        {
                            { "{VALUE}", properties.Get<int>("hardCurrencyCost").ToString() },
                            { "{ICON}", "hard-currency-icon" }
                        }
                   );                
            }

            // Show relevant information on the pop-up.
            if (!string.IsNullOrEmpty(bodyLabel.text))
            {
                // Show Body Text
                itemGrid.gameObject.SetActive(false);
                bodyLabel.gameObject.SetActive(true);
            }
            else if (properties.ContainsKey("progressBarTargetValue") && properties.ContainsKey("progressBarCurValue"))
            {
                // Show Progress Bar
                // Set the text of label top progress bar.
                int targetValue = properties.Get<int>("progressBarTargetValue");
                int currValue = properties.Get<int>("progressBarCurValue");
                // The displayed current value is capped at the target: 7 of 5 shows "5/5". The
                // fraction below is not capped, so 7 of 5 gives 1.4.
                progressLabel.text = string.Format("{0}/{1}", ((currValue <= targetValue) ? currValue : targetValue), targetValue);

                // Set progress bar value based on target and current values.
                float value = 0.0f;
                // A zero or negative current value leaves the bar at 0. Otherwise it is current
                // over target, so 3 of 12 gives 0.25.
                if (currValue > 0)
                {
                    value = (float)currValue / (float)targetValue;
                }
                progressBar.value = value;
                progressBar.gameObject.SetActive(true);         
            }
            else if (properties.ContainsKey("resourceItemList"))
            {
                // Show Resource Item Entries
                // Show grid of missing/required item entries.
                itemGrid.gameObject.SetActive(true);
                bodyLabel.gameObject.SetActive(false);

                List<ResourceItem> itemList = properties.Get<List<ResourceItem>>("resourceItemList");                
                if (itemList != null)
                {
                    string cellSizeState;
                    // The item count decides one cell width for the whole grid. With the default
                    // of 4, five items use 250 instead of 290. The count includes items that are
                    // skipped below because they are already owned.
                    if (itemList.Count > maxEntriesForNormalSize)
                    {
                        itemGrid.cellWidth = smallSizeCellWidth;
                        cellSizeState = "Small";
                    }
                    else
                    {
                        itemGrid.cellWidth = normalSizeCellWidth;
                        cellSizeState = "Normal";
                    }

                    for (int i = 0; i < itemList.Count; i++)
                    {
                        ResourceItem item = itemList[i];                    
                        if (item.AmountInInventory < item.Amount) // Check to avoid situations we are adding a resource that we have in our inventory.
                        {
                            ResourceItemEntry entry = AddResourceItemEntry(item);
                            if (entry != null && entry.SizeStateController != null)
                            {
                                // Each entry's size state matches the cell width chosen above, by
                                // the state names "Small" or "Normal".
                                entry.SizeStateController.ChangeState(cellSizeState);
                            }
                        }
                    }
                }
            }
            else
            {
                // Show Nothing
                // We should never reach here if popup def is configured correctly.
                itemGrid.gameObject.SetActive(false);
                bodyLabel.gameObject.SetActive(false);
            }

            // The sound plays on every Init, whichever branch was shown.
            Kitty.Managers.AudioManager.PlayAudio("sfx_missing_resources");
        }

        /// <summary>
        /// <see cref="BasePopup.Dispose" />
        /// </summary>
        public override void Dispose()
        {
            // Entries are destroyed before the base disposal runs.
            ClearResourceItemEntries();
            base.Dispose();
        }

        /// <summary>
        /// <see cref="BasePopup.HandleBackButton()" />
        /// </summary>
        public override void HandleBackButton()
        {
            // The back button acts only while showing, and behaves as the close button, so the
            // cancel callback is the one tied to hiding.
            if (this.Showing)
            {
                this.OnCloseButtonClick();
            }
        }

        private string GetPropertyString(string propertyId)
        {
            string str;
            // Returns an empty string when the property can't be read.
            return properties.TryGet<string>(propertyId, out str) ? str : string.Empty;
        }

        /// <summary>
        /// Add a Resource Item Entry to the Missing Resources Pop Up.
        /// </summary>
        /// <param name="resourceItem">Item that represents a Resource.</param>
        /// <returns>GO that represents an entry for the resource item.</returns>
        private ResourceItemEntry AddResourceItemEntry(ResourceItem resourceItem)
        {
            // The clone comes from the hidden template, so it has to be activated explicitly.
            GameObject resourceItemEntryObject = Core.GameObjectUtils.Instantiate<GameObject>(resourceItemEntryTemplate.gameObject);
            resourceItemEntryObject.SetActive(true);

            ResourceItemEntry entry = resourceItemEntryObject.GetComponent<ResourceItemEntry>();
            entry.Init(resourceItem);
            resourceItemEntries.Add(entry);

            // Passing false keeps local values. The transform is then reset so the grid's
            // Reposition decides the final place.
            resourceItemEntryObject.transform.SetParent(itemGrid.transform, false);
            resourceItemEntryObject.transform.localPosition = Vector3.zero;
            resourceItemEntryObject.transform.localScale = Vector3.one;
            resourceItemEntryObject.transform.localRotation = Quaternion.identity;

            // Reposition runs once per added entry, so the grid is laid out once for each item.
            itemGrid.Reposition();

            return entry;
        }

        /// <summary>
        /// Clear Missing Resource Entries from view.
        /// </summary>
        public void ClearResourceItemEntries()
        {
            for (int i = 0; i < resourceItemEntries.Count; i++)
            {
                ResourceItemEntry entry = resourceItemEntries[i];
                // The entry's own cleanup runs before its GameObject is destroyed.
                entry.Dispose();
                Object.Destroy(entry.gameObject);
                entry = null;
            }
            // Emptying the list lets a later Init add fresh entries without keeping old ones.
            resourceItemEntries.Clear();
        }

        /// <summary>
        /// Method to handle actions when Cta button clicked on the popup.
        /// </summary>
        public virtual void OnSpendButtonClick()
        {
            // The CTA callback is tied to the hide instead of being invoked at click time.
            callbackToCallOnHidden = this.ctaCallback;
            this.Hide();
        }

        /// <summary>
        /// Method to handle actions when close button clicked on the popup.
        /// </summary>
        public virtual void OnCloseButtonClick()
        {
            callbackToCallOnHidden = this.cancelCallback;
            this.Hide();
        }

        /// <summary>
        /// <see cref="BasePopup.ShowForegroundUI" />
        /// </summary>
        protected override bool ShowForegroundUI
        {
            get { return true; }
        }

        /// <summary>
        /// <see cref="BasePopup.ShowVeil" />
        /// </summary>
        protected override bool ShowVeil
        {
            get { return true; }
        }        
    }
}
