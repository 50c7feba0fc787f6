/*
 * Drives one purchase offer in the shop grid. Init fills the labels, icon and banner from an
 * IAPDef and stores the click callback; Show and Hide set the entry's alpha and play its optional
 * enter animation; Dispose drops both references.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Kitty.UI.State;
using Kitty.DataModel;
using Kitty.Utils;
using Core;

namespace Kitty.UI
{
    public class IAPShopEntry : MonoBehaviour
    {
        private const string BANNER = "banner";
        private const string NO_BANNER = "no_banner";
        
        private IAPDef def;
        private Action<IAPDef> clickCallback;

        [SerializeField]
        private AnimatedAlpha animatedAlpha;
        [SerializeField]
        private TMPro.TextMeshPro costLabel;
        [SerializeField]
        private TMPro.TextMeshPro countLabel;
        [SerializeField]
        private TMPro.TextMeshPro bannerLabel;
        [SerializeField]
        private TMPro.TextMeshPro nameLabel;
        [SerializeField]
        private UIAsyncTexture iconAsyncTexture;
        [SerializeField]
        private UIStateController stateController;
        [SerializeField]
        private Animation enterAnimation;
        [SerializeField]
        private UIStateController buttonStateController;

        public IAPDef Def
        {
            get { return def; }
        }

        public void Init(IAPDef def, string category, Action<IAPDef> clickCallback)
        {
            this.def = def;
            this.clickCallback = clickCallback;
            // Category "all" takes the all-tab banner text; any other category, such as "popular",
            // takes the popular banner text.
            string bannerText =  category == "all" ? def.AllBannerTextId :  def.PopularBannerTextId;


            // An empty or null banner text selects the no-banner state instead of the banner
            // state.
            stateController.ChangeState(!string.IsNullOrEmpty(bannerText) ? BANNER : NO_BANNER);
            buttonStateController.ChangeState(def.ButtonStyle);
            bannerLabel.text = LocalizationUtils.Get(bannerText);
            costLabel.text = def.CostString;
            // The premium currency amount replaces the {QUANTITY} token in the localized quantity
            // string.
            countLabel.text = LocalizationUtils.Get(
            "quantity-required", new Dictionary<string, string>
            {
                { "{QUANTITY}", def.PremiumCurrencyValue.ToString() }
            });
            nameLabel.text = LocalizationUtils.Get(def.DisplayNameId);
            iconAsyncTexture.TextureAssetId = def.IconAssetId;
        }

        public void Show(bool animate, float delay = 0f)
        {
            // Animated entries start fully transparent and play the enter animation after the
            // given delay; entries shown without animation are made fully opaque at once.
            if (animate)
            {
                animatedAlpha.alpha = 0f;
                DelayedCallController.DelayCall(delay, () =>
                {
                    if (enterAnimation != null)
                    {
                        enterAnimation.Play();
                    }
                });
            }
            else
            {
                animatedAlpha.alpha = 1f;
            }
        }

        public void Hide()
        {
            animatedAlpha.alpha = 0f;
        }

        public void OnClickedPurchase()
        {
            // After Dispose the callback is null, so a late click does nothing.
            if (clickCallback != null)
            {
                clickCallback(def);
            }
        }

        public void Dispose()
        {
            def = null;
            clickCallback = null;
        }

    }
}
