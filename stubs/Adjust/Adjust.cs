// Stand-in for the Adjust SDK (com.adjust.sdk): start keeps and logs the config; nothing is sent, so no callback ever fires.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.adjust.sdk
{
    public enum AdjustEnvironment
    {
        Sandbox,
        Production
    }

    /// <summary>The Adjust component that sits on the scene's "Adjust" object; its API is static.</summary>
    public class Adjust : MonoBehaviour
    {
        private static readonly Dictionary<string, string> sessionCallbackParameters = new Dictionary<string, string>();

        /// <summary>The config given to <see cref="start"/>, or null before.</summary>
        public static AdjustConfig Config { get; private set; }

        public static IDictionary<string, string> SessionCallbackParameters { get { return sessionCallbackParameters; } }

        public static void start(AdjustConfig adjustConfig)
        {
            if (adjustConfig == null)
            {
                Debug.Log("Adjust: missing config to start.");
                return;
            }
            Config = adjustConfig;
            Debug.Log(string.Format("Adjust: started app {0} in {1} environment (offline, nothing is sent).",
                adjustConfig.AppToken, adjustConfig.Environment));
        }

        public static void addSessionCallbackParameter(string key, string value)
        {
            // The parameters are only kept in this dictionary; the Adjust SDK attaches them to the
            // sessions it sends.
            sessionCallbackParameters[key] = value;
        }

        public static void removeSessionCallbackParameter(string key)
        {
            sessionCallbackParameters.Remove(key);
        }

        public static void resetSessionCallbackParameters()
        {
            sessionCallbackParameters.Clear();
        }
    }

    public class AdjustConfig
    {
        public AdjustConfig(string appToken, AdjustEnvironment environment)
        {
            AppToken = appToken;
            Environment = environment;
        }

        /// <summary>
        /// allowSuppressLogLevel is ignored in this stub; in the Adjust SDK it lets the config use
        /// the suppress log level.
        /// </summary>
        public AdjustConfig(string appToken, AdjustEnvironment environment, bool allowSuppressLogLevel) : this(appToken, environment)
        {
        }

        public string AppToken { get; private set; }
        public AdjustEnvironment Environment { get; private set; }
        public bool SendInBackground { get; private set; }
        public bool LaunchDeferredDeeplink { get; private set; }
        public Action<AdjustAttribution> AttributionChangedDelegate { get; private set; }
        public Action<AdjustEventSuccess> EventSuccessDelegate { get; private set; }
        public Action<AdjustEventFailure> EventFailureDelegate { get; private set; }
        public Action<AdjustSessionSuccess> SessionSuccessDelegate { get; private set; }
        public Action<AdjustSessionFailure> SessionFailureDelegate { get; private set; }
        public Action<string> DeferredDeeplinkDelegate { get; private set; }

        public void setSendInBackground(bool sendInBackground)
        {
            SendInBackground = sendInBackground;
        }

        public void setLaunchDeferredDeeplink(bool launchDeferredDeeplink)
        {
            LaunchDeferredDeeplink = launchDeferredDeeplink;
        }

        /// <summary>
        /// sceneName is ignored here and in the other delegate setters; the Adjust SDK uses it as
        /// the name of the GameObject that receives the native callbacks.
        /// </summary>
        public void setAttributionChangedDelegate(Action<AdjustAttribution> attributionChangedDelegate, string sceneName = "Adjust")
        {
            AttributionChangedDelegate = attributionChangedDelegate;
        }

        public void setEventSuccessDelegate(Action<AdjustEventSuccess> eventSuccessDelegate, string sceneName = "Adjust")
        {
            EventSuccessDelegate = eventSuccessDelegate;
        }

        public void setEventFailureDelegate(Action<AdjustEventFailure> eventFailureDelegate, string sceneName = "Adjust")
        {
            EventFailureDelegate = eventFailureDelegate;
        }

        public void setSessionSuccessDelegate(Action<AdjustSessionSuccess> sessionSuccessDelegate, string sceneName = "Adjust")
        {
            SessionSuccessDelegate = sessionSuccessDelegate;
        }

        public void setSessionFailureDelegate(Action<AdjustSessionFailure> sessionFailureDelegate, string sceneName = "Adjust")
        {
            SessionFailureDelegate = sessionFailureDelegate;
        }

        public void setDeferredDeeplinkDelegate(Action<string> deferredDeeplinkDelegate, string sceneName = "Adjust")
        {
            DeferredDeeplinkDelegate = deferredDeeplinkDelegate;
        }
    }

    public class AdjustAttribution
    {
        public string adid { get; set; }
        public string network { get; set; }
        public string adgroup { get; set; }
        public string campaign { get; set; }
        public string creative { get; set; }
        public string clickLabel { get; set; }
        public string trackerName { get; set; }
        public string trackerToken { get; set; }
    }

    public class AdjustEventSuccess
    {
        public string Adid { get; set; }
        public string Message { get; set; }
        public string Timestamp { get; set; }
        public string EventToken { get; set; }
        public Dictionary<string, object> JsonResponse { get; set; }
    }

    public class AdjustEventFailure
    {
        public string Adid { get; set; }
        public string Message { get; set; }
        public string Timestamp { get; set; }
        public string EventToken { get; set; }
        public bool WillRetry { get; set; }
        public Dictionary<string, object> JsonResponse { get; set; }
    }

    public class AdjustSessionSuccess
    {
        public string Adid { get; set; }
        public string Message { get; set; }
        public string Timestamp { get; set; }
        public Dictionary<string, object> JsonResponse { get; set; }
    }

    public class AdjustSessionFailure
    {
        public string Adid { get; set; }
        public string Message { get; set; }
        public string Timestamp { get; set; }
        public bool WillRetry { get; set; }
        public Dictionary<string, object> JsonResponse { get; set; }
    }
}
