/*
 * Starts the Adjust SDK if a GameObject named Adjust is present in the scene, and logs an error
 * instead when it is missing. The app token and environment come from Environment. Events are sent
 * in the background and deferred deep links are launched. Each SDK callback set here goes to a
 * handler below that only logs a fixed message. The client app id and JUDI are attached as session
 * callback parameters before the SDK is started.
 */
using System;
using gs.log;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.Managers
{
  public static class AdjustManager
  {
    private static gs.log.Logger logger = gs.LoggerFactory.GetLogger("Kitty.Managers.AdjustManager");

    public static void Start()
    {
      GameObject adjustObject = GameObject.Find("Adjust");
      if (adjustObject != null)
      {
        // The comparison ignores case, so "Sandbox" or "SANDBOX" selects Sandbox, while
        // "production" or any other text selects Production.
        var adjustEnvironment = Kitty.Utils.Environment.Instance.AdjustEnvironment.ToLower() == "sandbox"
          ? com.adjust.sdk.AdjustEnvironment.Sandbox
          : com.adjust.sdk.AdjustEnvironment.Production;

        com.adjust.sdk.AdjustConfig lConfig =
          new com.adjust.sdk.AdjustConfig(Kitty.Utils.Environment.Instance.AdjustAppId, adjustEnvironment);
        lConfig.setSendInBackground(true);
        lConfig.setLaunchDeferredDeeplink(true);
        lConfig.setAttributionChangedDelegate(OnAttributionChanged, "Adjust");
        lConfig.setEventSuccessDelegate(OnEventSuccess, "Adjust");
        lConfig.setEventFailureDelegate(OnEventFailure, "Adjust");
        lConfig.setSessionSuccessDelegate(OnSessionSuccess, "Adjust");
        lConfig.setSessionFailureDelegate(OnSessionFailure, "Adjust");
        lConfig.setDeferredDeeplinkDelegate(OnDeferredDeeplink, "Adjust");
        lConfig.setAttributionChangedDelegate(OnAttributionChanged, "Adjust");
        com.adjust.sdk.Adjust.addSessionCallbackParameter("application_cd", Kitty.Utils.Environment.Instance.ClientAppId);
        com.adjust.sdk.Adjust.addSessionCallbackParameter("judi", gs.judi.JudiManager.GetJUDI());
        com.adjust.sdk.Adjust.start(lConfig);
      }
      else
      {
        logger.Error("Adjust GameObject not found in scene.");
      }
    }

    private static void OnEventSuccess(com.adjust.sdk.AdjustEventSuccess result)
    {
      logger.Info("Adjust event success.");
    }

    private static void OnEventFailure(com.adjust.sdk.AdjustEventFailure result)
    {
      logger.Info("Adjust event failure.");
    }

    private static void OnSessionSuccess(com.adjust.sdk.AdjustSessionSuccess result)
    {
      logger.Info("Adjust session success.");
    }

    private static void OnSessionFailure(com.adjust.sdk.AdjustSessionFailure result)
    {
      logger.Info("Adjust session failure.");
    }

    private static void OnDeferredDeeplink(string result)
    {
      logger.Info("Adjust session failure.");
    }

    private static void OnAttributionChanged(com.adjust.sdk.AdjustAttribution result)
    {
      logger.Info("Adjust attribution changed.");
    }
  }
}
