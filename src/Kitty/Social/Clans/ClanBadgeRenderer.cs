using System;
using Kitty.UI;
using UnityEngine;

namespace Kitty.Social.Clans
{
    /// <summary>
    /// Draws a clan's badge: a shape and an icon (texture assets) in their colors over a colored background. The
    /// badge comes from a clan (ClanProxy: its "newbadge" data, else its display image, redrawn when the clan
    /// changes) or is set directly (ClanBadge, SetRandomBadge). The choices come from the ClanBadgeConfig (the
    /// serialized one, else Resources "ClanBadgeConfig").
    /// </summary>
    public class ClanBadgeRenderer : MonoBehaviour
    {
        public const string CONFIG_RESOURCE = "ClanBadgeConfig";

        [SerializeField]
        private ClanBadgeConfig badgeConfig;
        [SerializeField]
        private UIAsyncTexture iconTexture;
        [SerializeField]
        private UIAsyncTexture shapeTexture;
        [SerializeField]
        private UIWidget background;

        private ClanProxy clanProxy;
        private ClanBadge clanBadge;

        public ClanBadgeConfig BadgeConfig
        {
            get
            {
                if (badgeConfig == null)
                {
                    badgeConfig = Resources.Load<ClanBadgeConfig>(CONFIG_RESOURCE);
                }
                return badgeConfig;
            }
        }

        /// <summary>The clan whose badge is drawn (null: none); the badge follows the clan's changes.</summary>
        public ClanProxy ClanProxy
        {
            get { return clanProxy; }
            set
            {
                if (clanProxy != null)
                {
                    clanProxy.OnUpdate -= OnClanUpdate;
                }
                clanProxy = value;
                if (clanProxy != null)
                {
                    clanProxy.OnUpdate += OnClanUpdate;
                }
                OnClanUpdate();
            }
        }

        /// <summary>The badge drawn; setting it draws it (and stops following a clan).</summary>
        public ClanBadge ClanBadge
        {
            get { return clanBadge; }
            set
            {
                if (clanProxy != null)
                {
                    clanProxy.OnUpdate -= OnClanUpdate;
                    clanProxy = null;
                }
                Draw(value);
            }
        }

        public void SetRandomBadge()
        {
            ClanBadge = ClanBadge.GenerateClanBadgeFromConfig(BadgeConfig, true);
        }

        /// <summary>The badge as the clan data keeps it ("newbadge"), or null when none is drawn.</summary>
        public string SerializeCurrentBadge()
        {
            return clanBadge == null ? null : clanBadge.Serialize();
        }

        private void OnClanUpdate()
        {
            if (clanProxy == null || clanProxy.Clan == null)
            {
                Draw(null);
                return;
            }
            Draw(ClanBadge.ParseClanProxyToClanBadge(BadgeConfig, clanProxy));
        }

        private void Draw(ClanBadge badge)
        {
            clanBadge = badge;
            bool visible = badge != null;
            if (iconTexture != null)
            {
                iconTexture.gameObject.SetActive(visible);
                if (visible)
                {
                    iconTexture.SetTextureAssetId(badge.iconAssetId);
                    iconTexture.color = badge.iconColor;
                }
            }
            if (shapeTexture != null)
            {
                shapeTexture.gameObject.SetActive(visible);
                if (visible)
                {
                    shapeTexture.SetTextureAssetId(badge.shapeAssetId);
                    shapeTexture.color = badge.shapeColor;
                }
            }
            if (background != null)
            {
                background.gameObject.SetActive(visible);
                if (visible)
                {
                    background.color = badge.backgroundColor;
                }
            }
        }

        private void OnDestroy()
        {
            if (clanProxy != null)
            {
                clanProxy.OnUpdate -= OnClanUpdate;
                clanProxy = null;
            }
        }
    }
}
