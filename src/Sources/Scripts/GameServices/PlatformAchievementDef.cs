/*
 * Stores the Android and iOS ids of one achievement, read from the "android" and "ios" keys. Null
 * data leaves both ids null.
 */
namespace Kitty.GameServices
{
    using System.Collections.Generic;
    using gs;
    using gs.data;

    public class PlatformAchievementDef
    {
        private const string ANDROID_ID_PATH = "android";
        private const string IOS_ID_PATH = "ios";

        public string AndroidId
        {
            get;
            private set;
        }

        public string IosId
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns AndroidId with no platform check; the manager sends this id when it reports
        /// progress.
        /// </summary>
        public string CurrentId
        {
            get
            {
                return AndroidId;
            }
        }

        public PlatformAchievementDef(IDictionary<string, object> data)
        {
            if (data != null)
            {
                AndroidId = Data.Opt<string>(data, ANDROID_ID_PATH);
                IosId = Data.Opt<string>(data, IOS_ID_PATH);
            }
        }
    }
}
