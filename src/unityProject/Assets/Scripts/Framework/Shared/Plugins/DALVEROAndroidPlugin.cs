/*
 * Sends clipboard copies to a Java singleton on Android and does nothing on other platforms.
 */
using UnityEngine;

namespace Core.Plugins
{
    public class DALVEROAndroidPlugin
    {
        private const string AndroidJavaClassPath = "com.dalvero.android.DALVEROAndroidPlugin";

        private static AndroidJavaObject _plugin;

        /// <summary>
        /// Runs once, before the class is first used, to fetch the Java singleton; off Android
        /// _plugin stays null.
        /// </summary>
        static DALVEROAndroidPlugin()
        {
            if (Application.platform != RuntimePlatform.Android)
                return;
            
            using (var pluginClass = new AndroidJavaClass(AndroidJavaClassPath))
                _plugin = pluginClass.CallStatic<AndroidJavaObject>("getInstance");
        }

        public static void CopyToClipboard(string stringToCopy)
        {
            // This guard keeps the call away from the null _plugin.
            if (Application.platform != RuntimePlatform.Android)
                return;

            _plugin.Call("copyToClipboard", stringToCopy);
        }
    }
}
