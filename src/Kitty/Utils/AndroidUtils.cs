/*
 * Holds the Google Play advertiser id in a static cache. The id stays null until it is assigned,
 * and each assignment is logged at debug level before the value is replaced.
 */
using gs.log;
using UnityEngine;

namespace Kitty.Utils
{
    public static class AndroidUtils
    {
        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger("Kitty.Utils.AndroidUtils");

        private static string cachedGooglePlayAdvertiserId = null;
        public static string GooglePlayAdvertiserId
        {
            get
            {
                return cachedGooglePlayAdvertiserId;
            }
            set
            {
                logger.Debug("GP AdvertiserId Set: {0}", value);
                cachedGooglePlayAdvertiserId = value;
            }
        }
        
    }
}
