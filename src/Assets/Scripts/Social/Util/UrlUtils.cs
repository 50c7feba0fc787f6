using gs;
using UnityEngine;

namespace Kitty.Utils {
	public static class UrlUtils {
		public static void OpenLinkInWebView(string url) {

			//forcing space escape.
			url = url.Replace(" ", "%20");
			
#if UNITY_IOS
			
			Prime31.EtceteraBinding.showWebViewWithRect(url,
			                                            0,					// x
			                                            80,					// y	
			                                            Screen.width,		// width
			                                            Screen.height - 80	// height    
			);
			
			
#elif UNITY_ANDROID
			
			Prime31.EtceteraAndroid.showWebView(url);
			
#else
			
			Application.OpenURL(url);
			
#endif
			
		}

        public static void OpenSupportPage() {
            // Open a full screen popup to the support page
            string baseLink = Managers.GlobalsManager.Opt<string>("url-settings-support", "http://www.support-site.example");
            string versionParam = "version=" + Application.version;
            string fbIdParam = "fbid=" +  ((GS.Api.SocialId == null) ? "Guest" : GS.Api.SocialId.Remove(0,2));
            string clientIdParam = "clientId=" + GS.Api.ClientId;
            string deviceParam = "device=" + SystemInfo.deviceModel;
            string osParam = "os=" + SystemInfo.operatingSystem;
            string url = string.Format("{0}?{1}&{2}&{3}&{4}&{5}", baseLink, versionParam, fbIdParam, clientIdParam, deviceParam, osParam);
            OpenLinkInWebView(url);
        }
	}
}
