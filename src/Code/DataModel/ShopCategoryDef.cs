/*
 * Loads one shop category from "shopcategories.<id>": a display name id, sort index, icon id,
 * event flag, five colors and an expiry time. Colors are read as HTML color strings and parsed
 * with Unity's ColorUtility, and the expiry is parsed as a date string. Every value is read once
 * in CacheGSData, which the constructor calls, and then exposed through read-only properties.
 * DisplaySort orders categories by DisplayIndex.
 */
using System;
using gs;
using UnityEngine;
using log = gs.log;

namespace Kitty.DataModel
{
    /// <summary>
    ///     Definition for a shop category
    /// </summary>
    [Serializable]
    public class ShopCategoryDef : BaseDefinition
    {
        public const string CONFIG_PATH = "shopcategories";

        public const string DISPLAY_NAME_ID_KEY = "displaynameid";

        public const string DISPLAY_INDEX_KEY = "displayindex";

        public const string ICON_ASSET_ID_KEY = "iconassetid";

        public const string EVENT_ASSET_ID_KEY = "event";

        public const string BACKING_BOTTOM_COLOR_ID_KEY = "backingbottomcolor";

        public const string BACKING_TOP_COLOR_ID_KEY = "backingtopcolor";

        public const string TITLE_BOTTOM_COLOR_ID_KEY = "titlebottomcolor";

        public const string TITLE_TOP_COLOR_ID_KEY = "titletopcolor";

        public const string EVENT_EXPIRE_COLOR_ID_KEY = "timercolor";

        public const string EVENT_EXPIRE_TIME_ID_KEY = "expiretime";


        private static log.Logger logger = LoggerFactory.GetLogger<ShopCategoryDef>();

        private string cachedDisplayNameId;

        private int cachedDisplayIndex;

        private string cachedIconAssetId;

        /// <summary>
        /// Filled from the "event" key, read as a bool.
        /// </summary>
        private bool cachedIsEvent;
        
        private Color cachedBackingBottomColor;

        private Color cachedBackingTopColor;
        
        private Color cachedTitleBottomColor;

        private Color cachedTitleTopColor;

        private Color cachedExpireTimerColor;

        /// <summary>
        /// Stays DateTime.MinValue when no expiretime key is present, because the field is only
        /// assigned inside the parse branch.
        /// </summary>
        private DateTime cachedExpireTimeInUTC;

        #region IDataDef implementation

        /// <summary>
        /// Initialize the specified data def.
        /// </summary>
        /// <param name="id">ID.</param>
        public ShopCategoryDef(string id)
            : base(id)
        {
            this.fullConfigPath = CONFIG_PATH + "." + id;
            this.CacheGSData();
        }

        /// <summary>
        /// Load data from conf.
        /// </summary>
        protected override void CacheGSData()
        {
            base.CacheGSData();

            string displayNameId;
            // A missing display name id logs an error and leaves DisplayNameId null; loading
            // continues with the other keys.
            if (this.TryGetConfigProperty(DISPLAY_NAME_ID_KEY, out displayNameId))
            {
                this.cachedDisplayNameId = displayNameId;
            }
            else
            {
                logger.Error("Item {0} has invalid display name id.", this.id);
            }

            // Display index, icon id and event flag are read with no error log when their keys are
            // absent.
            this.TryGetConfigProperty(DISPLAY_INDEX_KEY, out this.cachedDisplayIndex);

            this.TryGetConfigProperty(ICON_ASSET_ID_KEY, out this.cachedIconAssetId);

            this.TryGetConfigProperty(EVENT_ASSET_ID_KEY, out this.cachedIsEvent);

            var bottomColorString = string.Empty;
            // Each color is parsed only when its key exists; otherwise the field keeps
            // default(Color), which is transparent black (0,0,0,0). Values use HTML notation such
            // as "#RRGGBB" or "#RRGGBBAA".
            if (TryGetConfigProperty(BACKING_BOTTOM_COLOR_ID_KEY, out bottomColorString))
            {
                ColorUtility.TryParseHtmlString(bottomColorString, out cachedBackingBottomColor);
            }

            var topColorString = string.Empty;
            if (TryGetConfigProperty(BACKING_TOP_COLOR_ID_KEY, out topColorString))
            {
                ColorUtility.TryParseHtmlString(topColorString, out cachedBackingTopColor);
            }

            // Title colors are read top first, then bottom; each key fills its own field, so the
            // order does not affect the result.
            var titleTopColor = string.Empty;
            if (TryGetConfigProperty(TITLE_TOP_COLOR_ID_KEY, out titleTopColor))
            {
                ColorUtility.TryParseHtmlString(titleTopColor, out cachedTitleTopColor);
            }

            var titleBottomColor = string.Empty;
            if (TryGetConfigProperty(TITLE_BOTTOM_COLOR_ID_KEY, out titleBottomColor))
            {
                ColorUtility.TryParseHtmlString(titleBottomColor, out cachedTitleBottomColor);
            }

            var expireColor = string.Empty;
            if (TryGetConfigProperty(EVENT_EXPIRE_COLOR_ID_KEY, out expireColor))
            {
                ColorUtility.TryParseHtmlString(expireColor, out cachedExpireTimerColor);
            }

            string expireTime = string.Empty;
            if (TryGetConfigProperty(EVENT_EXPIRE_TIME_ID_KEY, out expireTime))
            {
                // DateTime.Parse uses the current culture and throws FormatException on an
                // unreadable value, which aborts construction; the value is stored as parsed, with
                // no time zone conversion in this method.
                cachedExpireTimeInUTC = DateTime.Parse(expireTime);
            }
        }

        /// <summary>
        /// Comparison for List.Sort giving ascending DisplayIndex: indexes 2 and 5 give -1, so the
        /// index-2 category sorts first. Equal indexes give 0, and List.Sort keeps no defined order
        /// between them.
        /// </summary>
        public static int DisplaySort(ShopCategoryDef a, ShopCategoryDef b)
        {
            if (a.DisplayIndex < b.DisplayIndex) return -1;
            if (a.DisplayIndex == b.DisplayIndex) return 0;
            return 1;
        }
        #endregion
        
        public string DisplayNameId
        {
            get
            {
                return this.cachedDisplayNameId;
            }
        }

        public int DisplayIndex
        {
            get
            {
                return this.cachedDisplayIndex;
            }
        }

        public string IconAssetId
        {
            get
            {
                return this.cachedIconAssetId;
            }
        }

        public bool IsEvent
        {
            get
            {
                return this.cachedIsEvent;
            }
        }

        public Color BackingBottomColor
        {
            get { return cachedBackingBottomColor; }
        }
        
        public Color BackingTopColor
        {
            get { return cachedBackingTopColor; }
        }
        
        public Color TitleBottomColor
        {
            get { return cachedTitleBottomColor; }
        }

        public Color TitleTopColor
        {
            get { return cachedTitleTopColor; }
        }

        public Color ExpireTimerColor
        {
            get { return cachedExpireTimerColor; }
        }

        public DateTime ExpireTimeInUTC
        {
            get { return cachedExpireTimeInUTC; }
        }
    }
}
