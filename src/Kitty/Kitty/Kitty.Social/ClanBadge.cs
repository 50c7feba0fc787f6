/*
 * Holds the five parts of a clan badge (icon and shape asset ids plus icon, shape and background
 * colors) and converts them to and from comma-separated text. ParseClanProxyToClanBadge is the
 * reading entry point: it takes the clan's "newbadge" property, or else its display image, and
 * splits it on commas. Five-field strings go to ParseStringArrayToClanBadge, known three-field
 * legacy ids go to ParseOldIDToClanBadge, and anything else gets the config default from
 * GenerateClanBadgeFromConfig. ParseOldIDToClanBadge builds a five-field array and reuses
 * ParseStringArrayToClanBadge, so every path shares the slot order that Serialize writes.
 */
using System;
using UnityEngine;

namespace Kitty.Social
{
    public class ClanBadge
    {
        public ClanBadge(Color iconColor, Color backgroundColor, Color shapeColor, string iconAssetId, string shapeAssetId)
        {
            this.iconColor = iconColor;
            this.backgroundColor = backgroundColor;
            this.shapeColor = shapeColor;
            this.iconAssetId = iconAssetId;
            this.shapeAssetId = shapeAssetId;
        }

        /// <summary>
        /// Setters are private, so a badge cannot change after construction; any change needs a new
        /// instance.
        /// </summary>
        public Color iconColor { get; private set; }
        public Color backgroundColor { get; private set; }
        public Color shapeColor { get; private set; }
        public string iconAssetId { get; private set; }
        public string shapeAssetId { get; private set; }

        /// <summary>
        /// The current format has five comma-separated fields and the legacy format has three; in
        /// the legacy form only field 0, the old id, is read.
        /// </summary>
        private const int SERIALIZED_NEW_BADGE_FIELD_COUNT = 5;
        private const int SERIALIZED_OLD_BADGE_FIELD_COUNT = 3;
        private const int SERIALIZED_OLD_BADGE_DATA_INDEX = 0;

        /// <summary>
        /// Slot positions in the five-field form, shared by Serialize and both parsers. Changing
        /// one changes the stored format and breaks reading of strings already saved.
        /// </summary>
        private const int SERIALIZED_NEW_BADGE_ICON_ASSET_ID_INDEX = 0;
        private const int SERIALIZED_NEW_BADGE_SHAPE_ASSET_ID_INDEX = 1;
        private const int SERIALIZED_NEW_BADGE_ICON_COLOR_INDEX = 2;
        private const int SERIALIZED_NEW_BADGE_SHAPE_COLOR_INDEX = 3;
        private const int SERIALIZED_NEW_BADGE_BACKGROUND_COLOR_INDEX = 4;

        /// <summary>
        /// Needs at least five entries or indexing throws. Asset ids are taken as they are. Each
        /// color is parsed as an HTML color string and falls back to white when it doesn't parse,
        /// so "#FF0000" gives red but text that is not a color gives white.
        /// </summary>
        public static ClanBadge ParseStringArrayToClanBadge(string[] serializedStringsArray)
        {
            string iconAssetId = serializedStringsArray[SERIALIZED_NEW_BADGE_ICON_ASSET_ID_INDEX];
            string shapeAssetId = serializedStringsArray[SERIALIZED_NEW_BADGE_SHAPE_ASSET_ID_INDEX];


            Color iconColor;
            if (!ColorUtility.TryParseHtmlString(serializedStringsArray[SERIALIZED_NEW_BADGE_ICON_COLOR_INDEX], out iconColor))
            {
                iconColor = Color.white;
            }

            Color shapeColor;
            if (!ColorUtility.TryParseHtmlString(serializedStringsArray[SERIALIZED_NEW_BADGE_SHAPE_COLOR_INDEX], out shapeColor))
            {
                shapeColor = Color.white;
            }

            Color backgroundColor;
            if (!ColorUtility.TryParseHtmlString(serializedStringsArray[SERIALIZED_NEW_BADGE_BACKGROUND_COLOR_INDEX], out backgroundColor))
            {
                backgroundColor = Color.white;
            }

            return new ClanBadge(iconColor, backgroundColor, shapeColor, iconAssetId, shapeAssetId);
        }

        /// <summary>
        /// With random set, each of the three colors and both asset ids is drawn on its own. The
        /// int overload of Random.Range excludes its upper bound, so each index stays inside its
        /// array. An empty Colors array still gives white through GetColor, but an empty
        /// IconAssetIds or ShapeAssetIds array makes indexing throw. Without random, all three
        /// colors come from Colors index 0, so icon, shape and background share one color.
        /// </summary>
        public static ClanBadge GenerateClanBadgeFromConfig(ClanBadgeConfig badgeConfig, bool random)
        {
            if (random)
            {
                return new ClanBadge(
                badgeConfig.GetColor(UnityEngine.Random.Range(0, badgeConfig.Colors.Length)),
                badgeConfig.GetColor(UnityEngine.Random.Range(0, badgeConfig.Colors.Length)),
                badgeConfig.GetColor(UnityEngine.Random.Range(0, badgeConfig.Colors.Length)),
                badgeConfig.IconAssetIds[UnityEngine.Random.Range(0, badgeConfig.IconAssetIds.Length)],
                badgeConfig.ShapeAssetIds[UnityEngine.Random.Range(0, badgeConfig.ShapeAssetIds.Length)]);
            }
            else
            {
                return new ClanBadge(
                badgeConfig.GetColor(0),
                badgeConfig.GetColor(0),
                badgeConfig.GetColor(0),
                badgeConfig.IconAssetIds[0],
                badgeConfig.ShapeAssetIds[0]);
            }
        }

        /// <summary>
        /// Maps each listed legacy id to fixed config positions, so the arrays must reach those
        /// positions (IconAssetIds up to index 11, ShapeAssetIds up to 3, Colors up to 11). Colors
        /// are taken here as raw strings, not through GetColor, and are parsed later.
        /// </summary>
        public static ClanBadge ParseOldIDToClanBadge(ClanBadgeConfig clanBadgeConfig, string oldBadgeSerializedID)
        {
            string badgeIconAssetIdToUse;
            string badgeShapeAssetIdToUse;
            string badgeIconColorIdToUse;
            string badgeBackgroundColorIdToUse;
            string badgeShapeColorIdToUse;

            string[] stringsArrayToParse = new string[SERIALIZED_NEW_BADGE_FIELD_COUNT];

            if (oldBadgeSerializedID != null)
            {
                // Each listed id uses one Colors entry for both icon and shape and another for the
                // background. For example, "icon_GuildBadge04" gives icon index 0, shape index 0,
                // icon and shape color index 11, and background color index 3.
                switch (oldBadgeSerializedID)
                {
                    case "icon_GuildBadge01":
                        badgeIconAssetIdToUse = clanBadgeConfig.IconAssetIds[5];
                        badgeShapeAssetIdToUse = clanBadgeConfig.ShapeAssetIds[0];
                        badgeIconColorIdToUse = clanBadgeConfig.Colors[3];
                        badgeShapeColorIdToUse = clanBadgeConfig.Colors[3];
                        badgeBackgroundColorIdToUse = clanBadgeConfig.Colors[11];
                        break;
                    case "icon_GuildBadge02":
                        badgeIconAssetIdToUse = clanBadgeConfig.IconAssetIds[4];
                        badgeShapeAssetIdToUse = clanBadgeConfig.ShapeAssetIds[3];
                        badgeIconColorIdToUse = clanBadgeConfig.Colors[3];
                        badgeShapeColorIdToUse = clanBadgeConfig.Colors[3];
                        badgeBackgroundColorIdToUse = clanBadgeConfig.Colors[9];
                        break;
                    case "icon_GuildBadge03":
                        badgeIconAssetIdToUse = clanBadgeConfig.IconAssetIds[6];
                        badgeShapeAssetIdToUse = clanBadgeConfig.ShapeAssetIds[2];
                        badgeIconColorIdToUse = clanBadgeConfig.Colors[3];
                        badgeShapeColorIdToUse = clanBadgeConfig.Colors[3];
                        badgeBackgroundColorIdToUse = clanBadgeConfig.Colors[8];
                        break;
                    case "icon_GuildBadge04":
                        badgeIconAssetIdToUse = clanBadgeConfig.IconAssetIds[0];
                        badgeShapeAssetIdToUse = clanBadgeConfig.ShapeAssetIds[0];
                        badgeIconColorIdToUse = clanBadgeConfig.Colors[11];
                        badgeShapeColorIdToUse = clanBadgeConfig.Colors[11];
                        badgeBackgroundColorIdToUse = clanBadgeConfig.Colors[3];
                        break;
                    case "icon_GuildBadge05":
                        badgeIconAssetIdToUse = clanBadgeConfig.IconAssetIds[10];
                        badgeShapeAssetIdToUse = clanBadgeConfig.ShapeAssetIds[3];
                        badgeIconColorIdToUse = clanBadgeConfig.Colors[11];
                        badgeShapeColorIdToUse = clanBadgeConfig.Colors[11];
                        badgeBackgroundColorIdToUse = clanBadgeConfig.Colors[9];
                        break;
                    case "icon_GuildBadge06":
                        badgeIconAssetIdToUse = clanBadgeConfig.IconAssetIds[11];
                        badgeShapeAssetIdToUse = clanBadgeConfig.ShapeAssetIds[2];
                        badgeIconColorIdToUse = clanBadgeConfig.Colors[11];
                        badgeShapeColorIdToUse = clanBadgeConfig.Colors[11];
                        badgeBackgroundColorIdToUse = clanBadgeConfig.Colors[8];
                        break;
                    case "icon_GuildBadge07":
                        badgeIconAssetIdToUse = clanBadgeConfig.IconAssetIds[8];
                        badgeShapeAssetIdToUse = clanBadgeConfig.ShapeAssetIds[0];
                        badgeIconColorIdToUse = clanBadgeConfig.Colors[8];
                        badgeShapeColorIdToUse = clanBadgeConfig.Colors[8];
                        badgeBackgroundColorIdToUse = clanBadgeConfig.Colors[3];
                        break;
                    case "icon_GuildBadge08":
                        badgeIconAssetIdToUse = clanBadgeConfig.IconAssetIds[7];
                        badgeShapeAssetIdToUse = clanBadgeConfig.ShapeAssetIds[3];
                        badgeIconColorIdToUse = clanBadgeConfig.Colors[8];
                        badgeShapeColorIdToUse = clanBadgeConfig.Colors[8];
                        badgeBackgroundColorIdToUse = clanBadgeConfig.Colors[9];
                        break;
                    case "icon_GuildBadge09":
                        badgeIconAssetIdToUse = clanBadgeConfig.IconAssetIds[9];
                        badgeShapeAssetIdToUse = clanBadgeConfig.ShapeAssetIds[2];
                        badgeIconColorIdToUse = clanBadgeConfig.Colors[8];
                        badgeShapeColorIdToUse = clanBadgeConfig.Colors[8];
                        badgeBackgroundColorIdToUse = clanBadgeConfig.Colors[11];
                        break;
                    // An id with no case here falls back to index 0 of every array, the same
                    // result as a null id below.
                    default:
                        badgeIconAssetIdToUse = clanBadgeConfig.IconAssetIds[0];
                        badgeShapeAssetIdToUse = clanBadgeConfig.ShapeAssetIds[0];
                        badgeIconColorIdToUse = clanBadgeConfig.Colors[0];
                        badgeBackgroundColorIdToUse = clanBadgeConfig.Colors[0];
                        badgeShapeColorIdToUse = clanBadgeConfig.Colors[0];
                        break;
                }
            }
            else
            {
                badgeIconAssetIdToUse = clanBadgeConfig.IconAssetIds[0];
                badgeShapeAssetIdToUse = clanBadgeConfig.ShapeAssetIds[0];
                badgeIconColorIdToUse = clanBadgeConfig.Colors[0];
                badgeBackgroundColorIdToUse = clanBadgeConfig.Colors[0];
                badgeShapeColorIdToUse = clanBadgeConfig.Colors[0];
            }

            // Fills the slots in the order ParseStringArrayToClanBadge reads them, so the legacy
            // path ends in the same color parsing and white fallback as the current format.
            stringsArrayToParse[SERIALIZED_NEW_BADGE_ICON_ASSET_ID_INDEX] = badgeIconAssetIdToUse;
            stringsArrayToParse[SERIALIZED_NEW_BADGE_SHAPE_ASSET_ID_INDEX] = badgeShapeAssetIdToUse;
            stringsArrayToParse[SERIALIZED_NEW_BADGE_ICON_COLOR_INDEX] = badgeIconColorIdToUse;
            stringsArrayToParse[SERIALIZED_NEW_BADGE_SHAPE_COLOR_INDEX] = badgeShapeColorIdToUse;
            stringsArrayToParse[SERIALIZED_NEW_BADGE_BACKGROUND_COLOR_INDEX] = badgeBackgroundColorIdToUse;

            return ParseStringArrayToClanBadge(stringsArrayToParse);
        }

        /// <summary>
        /// The "newbadge" property wins over the display image; with neither, the non-random config
        /// default is returned. Exactly five parts are parsed as the current format. Exactly three
        /// parts count as legacy only if part 0 equals an entry of OldIconIds. Any other count, or
        /// an unlisted legacy id, gives the default. For example, "a,b,#FFFFFF,#000000,#FF0000"
        /// yields icon a, shape b, white icon, black shape and red background.
        /// </summary>
        public static ClanBadge ParseClanProxyToClanBadge(ClanBadgeConfig badgeConfig, Clans.ClanProxy clanProxy)
        {
            string[] serializedStrings;

            string newBadgeProperty;
            if (Managers.ClanDataManager.TryGetClanProperty<string>(clanProxy.Clan, "newbadge", out newBadgeProperty))
            {
                serializedStrings = newBadgeProperty.Split(',');
            }
            else if (!String.IsNullOrEmpty(clanProxy.Clan.displayImage))
            {
                serializedStrings = clanProxy.Clan.displayImage.Split(',');
            }
            else
            {
                return GenerateClanBadgeFromConfig(badgeConfig, false);
            }

            if (serializedStrings.Length == SERIALIZED_NEW_BADGE_FIELD_COUNT)
            {
                return ParseStringArrayToClanBadge(serializedStrings);
            }
            else if (serializedStrings.Length == SERIALIZED_OLD_BADGE_FIELD_COUNT)
            {
                string[] oldBadgeIconStrings = badgeConfig.OldIconIds;
                // The scan only confirms membership; the matched string, not the index i, is what
                // gets mapped.
                for (int i = 0; i < oldBadgeIconStrings.Length; i++)
                {
                    if (oldBadgeIconStrings[i] == serializedStrings[SERIALIZED_OLD_BADGE_DATA_INDEX])
                    {
                        string oldBadgeSerializedString = serializedStrings[SERIALIZED_OLD_BADGE_DATA_INDEX];
                        return ParseOldIDToClanBadge(badgeConfig, oldBadgeSerializedString);
                    }
                }

                return GenerateClanBadgeFromConfig(badgeConfig, false);
            }
            else
            {
                return GenerateClanBadgeFromConfig(badgeConfig, false);
            }
        }

        /// <summary>
        /// Joins the five fields in slot order, writing colors as "#" plus six hex digits from
        /// ToHtmlStringRGB, so alpha is dropped and red becomes "#FF0000". Asset ids must not
        /// contain commas, because reading splits on commas and expects exactly five parts.
        /// </summary>
        public string Serialize()
        {
            string[] serializedFields = new string[SERIALIZED_NEW_BADGE_FIELD_COUNT];
            serializedFields[SERIALIZED_NEW_BADGE_ICON_ASSET_ID_INDEX] = this.iconAssetId;
            serializedFields[SERIALIZED_NEW_BADGE_SHAPE_ASSET_ID_INDEX] = this.shapeAssetId;
            serializedFields[SERIALIZED_NEW_BADGE_ICON_COLOR_INDEX] = "#" + ColorUtility.ToHtmlStringRGB(this.iconColor);
            serializedFields[SERIALIZED_NEW_BADGE_BACKGROUND_COLOR_INDEX] = "#" + ColorUtility.ToHtmlStringRGB(this.backgroundColor);
            serializedFields[SERIALIZED_NEW_BADGE_SHAPE_COLOR_INDEX] = "#" + ColorUtility.ToHtmlStringRGB(this.shapeColor);

            return String.Join(",", serializedFields);
        }
    }
}
