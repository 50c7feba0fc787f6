/*
 * Console commands for checking the ad setup and showing a rewarded video or an offerwall, logging
 * success or failure to the Unity log.
 */
using Core.AsyncTasks;
using Kitty.Ads;
using Kitty.Services;

namespace Kitty.DebugConsole {
	public static class AdsDebugConsoleMethods {
		/// <summary>
		/// Read from the console's ad-placement-id property on every access, so a changed value
		/// applies to the next command.
		/// </summary>
		private static string PlacementId => DebugConsole.Instance.GetPropertyValue("ad-placement-id");
		
		[DebugConsoleMethod("verify-ad-integration")]
		public static void VerifyAdIntegration() {
			KittyServices.Ads.ValidateIntegration();
		}

		[DebugConsoleMethod("show-rewarded-video")]
		public static void ShowRewardedVideo() {
			KittyServices.Ads.GetRewardedVideoAd(PlacementId).StartTask(_ => {
				UnityEngine.Debug.Log("Ad succeeded");
			}, _ => {
				UnityEngine.Debug.Log("Ad failed");
			});
		}

		[DebugConsoleMethod("show-offerwall")]
		public static void ShowOfferwall() {
			KittyServices.Ads.GetStaticAd(AdType.Offerwall, PlacementId).StartTask(_ => {
				UnityEngine.Debug.Log("Ad succeeded");
			}, _ => {
				UnityEngine.Debug.Log("Ad failed");
			});
		}
	}
}
