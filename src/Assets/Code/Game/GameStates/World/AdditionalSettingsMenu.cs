/*
 * Keeps two settings toggles in step with stored player and clan state. Init seeds both toggles.
 * The premium-currency confirmation choice is written back to the player model as soon as its
 * click handler runs. The club-competition opt-out is held until Hide: if the toggle then differs
 * from the stored flag, Hide starts the opt-out operation, records an analytics click and
 * dispatches a state-change event.
 */
using System;
using Core;
using Kitty.Analytics;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.Social.Clans;
using Kitty.UI;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.GameStates.World {
  public class AdditionalSettingsMenu : BaseMenu, IDisposable {
    public static readonly string ASSET_ID = "SettingsUI_Additional";

    private const string CLUB_COMP_OPT_POPUP_CD = "Guild event opt";
    private const string CLUB_COMP_OPT_IN_CLICK_CD = "Opt in";
    private const string CLUB_COMP_OPT_OUT_CLICK_CD = "Opt out";

    [HeaderAttribute("UI Variables")]
    [SerializeField]
    [Tooltip("The ScrollView containing all the setting buttons.")]
    private UIScrollView buttonScrollView;
    [Tooltip("The UI Toggle for confirming premium currency spending.")]
    [SerializeField] private UIToggle confirmPremiumCurrencySpendUIToggle;

    [Tooltip("The UI Toggle for opting out of club competitions.")]
    [SerializeField]
    private UIToggle optOutOfClubCompetitions;

    /// <summary>
    /// Stays false until Init has seeded the toggle, so the click handler only writes to the player
    /// model after the initial value is in place.
    /// </summary>
    private bool handleSetConfirmPremiumCurrency;
    private bool shouldOptOut;

    public override void Init(Action onClosedCallback) {
      base.Init(onClosedCallback);

      confirmPremiumCurrencySpendUIToggle.value =
        PlayerModel.Instance.ConfirmGemSpend;
      handleSetConfirmPremiumCurrency = true;

      optOutOfClubCompetitions.value = ClanDataManager.IsClientOptedOut;
      // The opt-out toggle is shown only when the client has a clan proxy; otherwise it stays
      // hidden.
      optOutOfClubCompetitions.gameObject.SetActive(ClientClanManager.ClientClanProxy() != null);
    }

    public override void Hide(bool immediate = false) {
      base.Hide(immediate);
      // Only a changed value sends anything. For example, stored false and toggle true starts the
      // op and tracks "Opt out", because a false toggle maps to "Opt in".
      if (optOutOfClubCompetitions.value != ClanDataManager.IsClientOptedOut) {
        Kitty.Social.Clans.Ops.UpdateClanOp op = ClanDataManager.CreateOptOutOp();
        op.StartTask();
        AnalyticsManager.TrackEvent(
          new AppPopupClickedTracking(
            CLUB_COMP_OPT_POPUP_CD,
            !optOutOfClubCompetitions.value
              ? CLUB_COMP_OPT_IN_CLICK_CD
              : CLUB_COMP_OPT_OUT_CLICK_CD));
        GlobalEventDispatcher.DispatchEvent(
          "CLAN_COMP_OPT_OUT_STATE_CHANGE", null);
      }
    }

    public void OnConfirmPremiumCurrencySpendButtonClick() {
      if (handleSetConfirmPremiumCurrency) {
        PlayerModel.Instance.ConfirmGemSpend =
          confirmPremiumCurrencySpendUIToggle.value;
      }
    }
  }
}
