/*
 * Shows a single loot reward as an icon and a count, finding its "Label" and "Icon" children by
 * name and logging an error for each one that is missing. The count is shortened to one decimal
 * with a million suffix from one million upward, and the icon texture is loaded asynchronously and
 * assigned when the load completes. A TooltipReceiver on the same object, if present, shows loot
 * tooltip data. Dispose unloads the current icon load and releases the receiver.
 */
using gs;
using UnityEngine;
using Core.AssetManager;
using Kitty.Managers;
using Kitty.DataModel;
using Kitty.Utils;
using Kitty.UI.Tooltips;
using Core;

namespace Kitty.UI.Popup {
	public class LevelUpRewardItem : MonoBehaviour
	{
		/// <summary>
		/// Threshold for the shortened format in GetShortenedNumberString.
		/// </summary>
		private const int MILLION = 1000000;

		private string iconAssetKey;
		private AssetLoadProxy assetLoadProxy;
		private UITexture iconTexture;

        private TooltipReceiver tooltipReceiver;
		/// <summary>
		/// One logger is shared by all instances.
		/// </summary>
		private static gs.log.Logger logger = LoggerFactory.GetLogger<LevelUpRewardItem>();

        private LootModel lootModel;

        public void Init(LootModel lootModel)
        {
            this.lootModel = lootModel;

            UILabel label = GameObjectUtils.FindChildComponent<UILabel>(this.transform, "Label");
            if (label != null)
            {
                // For example, a count of 2,500,000 becomes "x2.5" followed by the localized
                // million abbreviation, while 40 becomes "x40".
                label.text = string.Format("x{0}", GetShortenedNumberString(lootModel.Count));
            }
            else
            {
                logger.Error("Could not find UILabel with name 'Label' in LevelUpRewardItem");
            }

            iconTexture = GameObjectUtils.FindChildComponent<UITexture>(this.transform, "Icon");
            if (iconTexture != null)
            {
                // The icon is loaded only when the Icon texture was found, so SetIcon always has a
                // target when it is reached from Init.
                LoadIcon(ItemManager.GetIconAssetKey(lootModel.ItemId));
            }
            else
            {
                logger.Error("Could not find UITexture with name 'Icon' in LevelUpRewardItem");
            }

            // Listen to tooltip events.
            tooltipReceiver = gameObject.GetComponent<TooltipReceiver>();
            if (tooltipReceiver != null)
            {
                tooltipReceiver.Init();
                tooltipReceiver.ShowTooltipEvent = OnShowTooltip;
            }
        }

        public void Dispose()
        {
            // Only the latest load is held, since LoadIcon unloads each earlier one before
            // starting a new one.
            if (assetLoadProxy != null) AssetManager.Instance.UnloadAssets(assetLoadProxy.LoadId);

            if (tooltipReceiver != null)
            {
                tooltipReceiver.Dispose();
                tooltipReceiver = null;
            }
        }

		public void LoadIcon(string assetKey)
		{
			iconAssetKey = assetKey;

			// Unloading the previous load first keeps at most one icon load alive per item.
			if ( assetLoadProxy != null ) AssetManager.Instance.UnloadAssets(assetLoadProxy.LoadId);
			assetLoadProxy = AssetManager.Instance.LoadAssetAsync(assetKey, OnLoadComplete);
		}

		private void OnLoadComplete(AssetLoadProxy proxy)
		{
			// The texture is fetched by the stored key rather than through the proxy, so it always
			// reflects the most recent LoadIcon call.
			Texture2D texture = AssetManager.Instance.Get<Texture2D>(iconAssetKey);
			SetIcon(texture);
		}

		private void SetIcon(Texture2D texture)
		{
			iconTexture.mainTexture = texture;
		}

        /// <summary>
        /// Counts below 1,000,000 come back as plain digits, for example 999999; from one million
        /// upward the count is divided and formatted to one decimal, for example 1,000,000 becomes
        /// "1.0".
        /// </summary>
        public string GetShortenedNumberString(int number)
        {
            if (number >= MILLION)
            {
                return (number / 1000000.0f).ToString("0.0") + LocalizationUtils.Get("million-abbrev");  
            }

            return number.ToString();
        }

        private void OnShowTooltip(GameObject tooltipTarget)
        {
            // Unlike the entry views, tooltip data here is looked up from the whole loot model
            // rather than from an item id.
            PropertyContainer tooltipProperties = LootManager.GetTooltipDataForLoot(lootModel);
            if (tooltipProperties == null)
            {
                return;
            }

            TooltipManager.ShowTooltip(TooltipManager.TooltipType.HEADER_BODY, TooltipManager.TooltipShowSide.TOP, transform, tooltipProperties); 
        }
	}
}
