/*
 * Holds five indices into the badge config's lists. Init sets them from the starting badge, and
 * each button press moves one of them by a step. Every change rebuilds the renderer's badge from
 * all five indices, so the renderer holds the badge being edited. Confirm and cancel differ only
 * in which stored callback is set before the popup hides.
 */
using Kitty.Social.Clans;
using Kitty.UI.Popup;
using UnityEngine;

namespace Kitty.Social
{
    /// <summary>
    /// The popup ("editClanBadge") where a clan's badge is designed: it starts from the "CurrentBadge" property
    /// and steps through the config's icons, shapes and colors; confirming closes it with its call-to-action
    /// callback (the caller reads GetClanBadgeRenderer().ClanBadge), cancelling with the cancel one.
    /// </summary>
    public class EditClanBadgeUI : BasePopup
    {
        [SerializeField]
        private ClanBadgeRenderer badgeRenderer;

        /// <summary>
        /// Positions in config.IconAssetIds, ShapeAssetIds and Colors; Step keeps them between 0
        /// and the length minus one.
        /// </summary>
        private int iconIndex;
        private int shapeIndex;
        private int iconColorIndex;
        private int shapeColorIndex;
        private int backgroundColorIndex;

        public ClanBadgeRenderer GetClanBadgeRenderer()
        {
            return badgeRenderer;
        }

        public override void Init(PopupDef popupDef, System.Action<BasePopup> ctaCallback, System.Action<BasePopup> cancelCallback, Core.PropertyContainer properties)
        {
            base.Init(popupDef, ctaCallback, cancelCallback, properties);

            ClanBadgeConfig config = badgeRenderer.BadgeConfig;
            ClanBadge current = null;
            if (properties != null && properties.ContainsKey("CurrentBadge"))
            {
                current = properties.Get<ClanBadge>("CurrentBadge");
            }
            if (current == null)
            {
                current = ClanBadge.GenerateClanBadgeFromConfig(config, false);
            }

            // A value not in the config (IndexOf gives -1) starts at index 0. The renderer still
            // shows the starting badge as given until the first press redraws it from the indices.
            iconIndex = Mathf.Max(0, System.Array.IndexOf(config.IconAssetIds, current.iconAssetId));
            shapeIndex = Mathf.Max(0, System.Array.IndexOf(config.ShapeAssetIds, current.shapeAssetId));
            iconColorIndex = ColorIndex(config, current.iconColor);
            shapeColorIndex = ColorIndex(config, current.shapeColor);
            backgroundColorIndex = ColorIndex(config, current.backgroundColor);
            badgeRenderer.ClanBadge = current;
        }

        /// <summary>
        /// Icons and shapes step both ways, while the three colors step only forward, wrapping from
        /// the last back to the first.
        /// </summary>
        public void OnNextIcon() { iconIndex = Step(iconIndex, 1, badgeRenderer.BadgeConfig.IconAssetIds.Length); Redraw(); }
        public void OnPreviousIcon() { iconIndex = Step(iconIndex, -1, badgeRenderer.BadgeConfig.IconAssetIds.Length); Redraw(); }
        public void OnNextShape() { shapeIndex = Step(shapeIndex, 1, badgeRenderer.BadgeConfig.ShapeAssetIds.Length); Redraw(); }
        public void OnPreviousShape() { shapeIndex = Step(shapeIndex, -1, badgeRenderer.BadgeConfig.ShapeAssetIds.Length); Redraw(); }
        public void OnNextIconColor() { iconColorIndex = Step(iconColorIndex, 1, badgeRenderer.BadgeConfig.Colors.Length); Redraw(); }
        public void OnNextShapeColor() { shapeColorIndex = Step(shapeColorIndex, 1, badgeRenderer.BadgeConfig.Colors.Length); Redraw(); }
        public void OnNextBackgroundColor() { backgroundColorIndex = Step(backgroundColorIndex, 1, badgeRenderer.BadgeConfig.Colors.Length); Redraw(); }

        public void OnConfirm()
        {
            // Chosen before Hide so that the hide has the right callback to run.
            callbackToCallOnHidden = ctaCallback;
            Hide();
        }

        public void OnCancel()
        {
            callbackToCallOnHidden = cancelCallback;
            Hide();
        }

        private void Redraw()
        {
            ClanBadgeConfig config = badgeRenderer.BadgeConfig;
            // Built anew from all five indices, so parts the player did not touch also snap to
            // their config entries.
            badgeRenderer.ClanBadge = new ClanBadge(
                config.GetColor(iconColorIndex),
                config.GetColor(backgroundColorIndex),
                config.GetColor(shapeColorIndex),
                config.IconAssetIds[iconIndex],
                config.ShapeAssetIds[shapeIndex]);
        }

        private static int Step(int index, int step, int count)
        {
            // Wraps in both directions. With count 5, index 0 and step -1 give (-1 % 5 + 5) % 5 =
            // 4, and index 4 with step 1 gives 0. A count of zero gives 0.
            return count <= 0 ? 0 : ((index + step) % count + count) % count;
        }

        private static int ColorIndex(ClanBadgeConfig config, Color color)
        {
            // Compares each config color with Color's equality and takes the first match; no match
            // gives 0.
            for (int i = 0; i < config.Colors.Length; i++)
            {
                if (config.GetColor(i) == color)
                {
                    return i;
                }
            }
            return 0;
        }
    }
}
