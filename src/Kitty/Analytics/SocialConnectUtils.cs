/*
 * Sends social-connect analytics events. TrackConnectStart records a click event and then a
 * connect-start event for one reference. TrackFBConnect instead runs an asynchronous request whose
 * Result is itself the event to track. Its optional callback receives null on success or the
 * request's error on failure.
 */
using System;
using Core.AsyncTasks;
using gs;
using gs.log;
using Kitty.Managers;

namespace Kitty.Analytics
{
    public static class SocialConnectUtils
    {
        private static readonly Logger logger = LoggerFactory.GetLogger("Kitty.Analytics.SocialConnectUtils");

        public static void TrackConnectStart(string socialRef)
        {
            AnalyticsManager.TrackEvent(new SocialClickTracking(socialRef));
            AnalyticsManager.TrackEvent(new SocialConnectStartTracking(socialRef));
        }

        public static void TrackFBConnect(string socialRef, Action<APIError> onComplete = null)
        {
            FacebookSocialConnectTrackingRequest request = new FacebookSocialConnectTrackingRequest(socialRef);
            request.TaskCompleted += _ =>
            {
                AnalyticsManager.TrackEvent(request.Result);
                logger.Info("Successfully tracked FB connect for ref [{0}]", socialRef);

                if (onComplete != null)
                    onComplete(null);
            };

            request.TaskError += _ =>
            {
                logger.Error("Error tracking FB connect for ref [{0}]: {1}", socialRef, request.ErrorResult);

                if (onComplete != null)
                    onComplete(request.ErrorResult);
            };

            // Both handlers are attached before the request starts, so neither outcome goes
            // unobserved.
            request.StartTask();
        }
    }
}
