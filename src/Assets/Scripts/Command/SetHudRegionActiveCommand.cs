/*
 * Shows or hides separate WorldUI HUD regions according to optional bool entries in the command
 * data. A region is changed only when its key is present as a bool, so absent keys leave that
 * region as it is. The quest region goes through WorldUI's ShowQuestLog and HideQuestLog rather
 * than a HudRegion. All other regions go through SetRegionActive. The command completes in the
 * same call.
 */
using Kitty.GameStates.World;

namespace Kitty.Command
{
  public class SetHudRegionActiveCommand : BaseCommand
  {
    public SetHudRegionActiveCommand() : base()
    {
    }

    //--- REGION
    private const string LEVEL_REGION_KEY = "levelRegion";
    /// <summary>
    /// These keys and LEVEL_REGION_KEY above are the data keys read by Start.
    /// </summary>
    private const string CURRENCY_REGION_KEY = "currencyRegion";
    private const string SETTINGS_REGION_KEY = "settingRegion";
    private const string SHOP_REGION_KEY = "shopRegion";
    private const string QUEST_REGION = "questRegion";
    private const string SOCIAL_REGION = "socialRegion";
    private const string ADS_REGION = "adsRegion";

    public override void Start()
    {
      WorldUI worldUI = WorldUI.Instance;

      // Has<bool> guards each Get, so data such as shopRegion false with nothing else hides only
      // the shop region.
      if (gs.data.Data.Has<bool>(data, LEVEL_REGION_KEY)) {
        SetRegionActive(worldUI.LevelProgressRegion, gs.data.Data.Get<bool>(data, LEVEL_REGION_KEY));
      }

      if (gs.data.Data.Has<bool>(data, CURRENCY_REGION_KEY)) {
        SetRegionActive(worldUI.CurrencyStorageRegion, gs.data.Data.Get<bool>(data, CURRENCY_REGION_KEY));
      }

      if (gs.data.Data.Has<bool>(data, SETTINGS_REGION_KEY)) {
        SetRegionActive(worldUI.SettingsRegion, gs.data.Data.Get<bool>(data, SETTINGS_REGION_KEY));
      }

      if (gs.data.Data.Has<bool>(data, SHOP_REGION_KEY)) {
        SetRegionActive(worldUI.ShopRegion, gs.data.Data.Get<bool>(data, SHOP_REGION_KEY));
      }

      // The quest log is toggled through WorldUI's own methods rather than a HudRegion.
      if (gs.data.Data.Has<bool>(data, QUEST_REGION)) {
        if (gs.data.Data.Get<bool>(data, QUEST_REGION)) {
          worldUI.ShowQuestLog();
        }
        else {
          worldUI.HideQuestLog();
        }
      }

      if (gs.data.Data.Has<bool>(data, SOCIAL_REGION)) {
        SetRegionActive(worldUI.SocialRegion, gs.data.Data.Get<bool>(data, SOCIAL_REGION));
      }

      if (gs.data.Data.Has<bool>(data, ADS_REGION)) {
        SetRegionActive(worldUI.AdsRegion, gs.data.Data.Get<bool>(data, ADS_REGION));
      }

      Complete();
    }

    /// <summary>
    /// true calls Show and false calls Hide, both with false passed as the argument.
    /// </summary>
    private void SetRegionActive(HudRegion region, bool active)
    {
      if (active) {
        region.Show(false);
      }
      else {
        region.Hide(false);
      }
    }
  }
}
