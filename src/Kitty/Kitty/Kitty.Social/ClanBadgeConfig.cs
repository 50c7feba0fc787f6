/*
 * Editor-created asset listing the color strings, icon and shape asset ids, their localization
 * tags and the legacy icon ids that badges draw from.
 */
using UnityEngine;

namespace Kitty.Social
{
    [CreateAssetMenu(fileName = "ClanBadgeConfig", menuName = "Kitty/ClanBadgeConfig", order = 2)]
    public class ClanBadgeConfig : ScriptableObject
    {
        public string[] Colors;
        public string[] IconAssetIds;
        public string[] IconAssetIdDescriptionLocTags;
        public string[] ShapeAssetIds;
        public string[] ShapeAssetIdDescriptionLocTags;
        public string[] OldIconIds;

        /// <summary>
        /// Returns white for an index outside Colors or for text that isn't an HTML color, so
        /// out-of-range indexes don't throw.
        /// </summary>
        public Color GetColor(int index)
        {
            if (index >= Colors.Length || index < 0)
            {
                return Color.white;
            }

            Color colorToReturn;
            if (!ColorUtility.TryParseHtmlString(Colors[index], out colorToReturn))
            {
                return Color.white;
            }

            return colorToReturn;
        }

    }
}
