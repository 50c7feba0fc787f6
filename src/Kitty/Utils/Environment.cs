/*
 * Loads system settings from the Data/Environment JSON resource and exposes them as typed
 * properties with fallbacks. It also counts startups since the count was last reset. Awake raises
 * a PlayerPrefs counter and turns on the session profiler when that counter reaches the threshold
 * or a flag file exists. It then test-loads each listed resource, so a failing asset leaves
 * profiler samples, and notes any bundle version change since the last run. TryReportFailedLoad
 * later sends the profiler tail once the counter passes the threshold.
 */
using UnityEngine;

namespace Kitty
{
	namespace Utils
	{
		/// <summary>
		/// Environment class for system settings.
		/// </summary>
		public class Environment : MonoBehaviour
		{
			/// <summary>
			/// These are keys looked up in the environment JSON, except LAST_BUNDLE_VERSION and
			/// LOAD_FAILED_COUNT_KEY, which are PlayerPrefs keys.
			/// </summary>
			public const string ANALYTICS_TRACKING_ENABLED_KEY = "analytics-tracking-enabled";
			public const string CLIENT_APP_ID_KEY = "client-app-id";
			public const string LOCALE_KEY = "locale";
			public const string SERVER_URL_KEY = "server-url";
			public const string CRM_URL_KEY = "crm-url";
			public const string BUNDLE_VERSION = "bundle-version";
			public const string ADJUST_ENVIRONMENT = "adjust-env";
			public const string ADJUST_APP_ID = "adjust-app-id";
			public const string LAST_BUNDLE_VERSION = "last-bundle-version";
			public const string DLC_CDN_ROOT = "dlc-cdn-root";
			public const string CLAN_CHAT_SERVER_URL_KEY = "chat-server-url";
			public const string GCM_SENDER_ID = "gcm-sender-id";
			public const string OTA_MANIFEST_FALLBACK = "ota-manifest";
			public const string LOAD_FAILED_COUNT_KEY = "loads-failed";

			/// <summary>
			/// Traced with no reset in between: the first launch stores 0, and the next three store
			/// 1, 2 and 3. At 3 Awake enables profiling, and a stored 4 or more lets
			/// TryReportFailedLoad report.
			/// </summary>
			private const int LOAD_FAILS_THRESHOLD = 3;

			private static Environment instance;
			public const string ENVIRONMENT_JSON_PATH = "Data/Environment";
			
			public JSONObject environmentJson;
	
			// We set this to true for a bundle version change
			private bool clientUpdated = false;
	

			public const string ENABLE_SESSION_PROFILE = "enable_session_profile";
			/// <summary>
			/// Awake this instance.
			/// </summary>		
			void Awake()
			{
				bool wasFailedBootLastTime = false;

				if (PlayerPrefs.HasKey(LOAD_FAILED_COUNT_KEY))
				{
					// count consecutive failed loads
					int loadsFailed = PlayerPrefs.GetInt(LOAD_FAILED_COUNT_KEY) + 1;
					// The raised count is saved at once, so a launch that never reaches
					// ResetFailedLoadCount leaves it for the next launch to raise again.
					PlayerPrefs.SetInt(LOAD_FAILED_COUNT_KEY, loadsFailed);

					// Only the exact threshold enables profiling here; later launches do not,
					// though the count keeps rising.
					if (loadsFailed == LOAD_FAILS_THRESHOLD)
						wasFailedBootLastTime = true;
				}
				else
				{
					// set it to 0 for the first time
					PlayerPrefs.SetInt(LOAD_FAILED_COUNT_KEY, 0);
				}

				instance = this;
				if (System.IO.File.Exists(System.IO.Path.Combine(Application.persistentDataPath, ENABLE_SESSION_PROFILE)))
				  wasFailedBootLastTime = true;

				// Enabled follows the outcome above, but Start runs either way with file info,
				// console logging and tracing switched on.
				Core.Profiling.SessionProfiler.Enabled = wasFailedBootLastTime;
 				Core.Profiling.SessionProfiler.GetFileTrackingInfo = true;
				Core.Profiling.SessionProfiler.ConsoleLogEnabled = true;
				Core.Profiling.SessionProfiler.TraceEnabled = true;
				Core.Profiling.SessionProfiler.Start();

				// The load test reads assetsToLoad.json from persistentDataPath and expects a
				// files array of Resources paths. Each path gets a start and an end sample, plus a
				// failure sample between them when Resources.Load returns null.
				if (wasFailedBootLastTime)
				{
					string assetsJsonFileName = System.IO.Path.Combine(Application.persistentDataPath, "assetsToLoad.json");
					if (System.IO.File.Exists(assetsJsonFileName))
					{
						JSONObject filesJson = new JSONObject(System.IO.File.ReadAllText(assetsJsonFileName));
						foreach (JSONObject fileItem in filesJson["files"].list)
						{
							string fileName = fileItem.str;
							Core.Profiling.SessionProfiler.RecordSample(string.Format("Environment load test start {0}", fileName));
							Object loadedAsset = Resources.Load(fileName);
							if (loadedAsset == null)
							{
								Core.Profiling.SessionProfiler.RecordSample(string.Format("Environment load failed {0}", fileName));
							}
							Core.Profiling.SessionProfiler.RecordSample(string.Format("Environment load test end {0}", fileName));

						}
					}

				}
				
				// A missing resource leaves environmentJson null, and every getter then returns
				// its default.
				TextAsset environmentConfig = Resources.Load<TextAsset> (ENVIRONMENT_JSON_PATH);
				if (environmentConfig != null)
				{
					environmentJson = new JSONObject(environmentConfig.text);
				}
				
				// ClientUpdated becomes true only when an earlier version was stored and differs,
				// so a first install stays false. BundleVersion reads the JSON loaded just above,
				// so this check must follow that load.
				if(PlayerPrefs.HasKey(LAST_BUNDLE_VERSION) && PlayerPrefs.GetString(LAST_BUNDLE_VERSION) != BundleVersion)
					clientUpdated = true;
				
				PlayerPrefs.SetString(LAST_BUNDLE_VERSION, BundleVersion);
			}

			/// <summary>
			/// Resets the failed load count.
			/// </summary>
			public void ResetFailedLoadCount()
			{	
				// reset number of retries to load the game on startup
				if (PlayerPrefs.HasKey(LOAD_FAILED_COUNT_KEY))
					PlayerPrefs.DeleteKey(LOAD_FAILED_COUNT_KEY);
			}
			
			/// <summary>
			/// Tries to report failed load.
			/// </summary>
			public void TryReportFailedLoad(bool reportTail)
			{
				// Without the key, either no launch has counted yet or the count was already
				// reset, so nothing is reported.
				if (!PlayerPrefs.HasKey(LOAD_FAILED_COUNT_KEY))
					return;

				int loadsFailed = PlayerPrefs.GetInt(LOAD_FAILED_COUNT_KEY);
				// With reportTail false the count is still cleared, so that data is dropped rather
				// than kept for later.
				if (loadsFailed > LOAD_FAILS_THRESHOLD)
				{
					// reset so as to not send the data twice
					ResetFailedLoadCount();

					//just enough so we know where to look
					if (reportTail)
					{
						Core.Profiling.SessionProfiler.ReportTail(20);
					}
				}
			}
			
			/// <summary>
			/// All three getters share one pattern: without parsed JSON the default is returned
			/// directly; otherwise the lookup goes to Core.JSONUtils with the same default.
			/// </summary>
			public string GetEnvironmentString(string path, string defaultValue)
			{
				if (environmentJson == null) return defaultValue;
				
				string ret = Core.JSONUtils.String(environmentJson, path, defaultValue);
				return ret;
			}

			public int GetEnvironmentInt(string path, int defaultValue)
			{
				if (environmentJson == null) return defaultValue;
				
				int ret = Core.JSONUtils.Integer(environmentJson, path, defaultValue);
				return ret;
			}

			public bool GetEnvironmentBool(string path, bool defaultValue)
			{
				if (environmentJson == null) return defaultValue;

				bool ret = Core.JSONUtils.Boolean(environmentJson, path, defaultValue);
				return ret;
			}

			#region System Info
			/// <summary>
			/// Gets the instance of the environment singleton.
			/// </summary>
			/// <value>The instance.</value>
			public static Environment Instance
			{
				// When Awake has not run yet, or the stored object was destroyed, this finds
				// System/Environment instead. It returns null if that object or its component is
				// absent.
				get
				{
					if(instance == null)
					{
						GameObject environment = GameObject.Find("System/Environment");
						if(environment != null)
						{
							instance = environment.GetComponent<Environment>();
						}
					}
					return instance;
				}
			}
			
			public bool AnalyticsTrackingEnabled
			{
				get
				{	
					return GetEnvironmentBool(ANALYTICS_TRACKING_ENABLED_KEY, false);
				}
			}
			
			public string ClientAppId
			{
				get
				{
					return GetEnvironmentString(CLIENT_APP_ID_KEY, "YOUR_CLIENT_APP_ID");
				}
			}
			
			public string Locale
			{
				get
				{
					return GetEnvironmentString(LOCALE_KEY, "en-US");
				}
			}

			public string ServerURL
			{
				get
				{
					// ServerURL, ChatServerURL and DLCCDNRoot default to an empty string when
					// unset.
					return GetEnvironmentString(SERVER_URL_KEY, string.Empty);
				}
			}

			public string ChatServerURL
			{
				get
				{
					return GetEnvironmentString(CLAN_CHAT_SERVER_URL_KEY, string.Empty);
				}
			}

			public string CrmURL
			{
				get
				{
					return GetEnvironmentString(CRM_URL_KEY, "http://crm.offline.example/gs/");
				}
			}

			public string BundleVersion
			{
				get
				{
					return GetEnvironmentString(BUNDLE_VERSION, "1.0.0-unknown");
				}
			}
			public string AdjustEnvironment
			{
				get
				{
					return GetEnvironmentString(ADJUST_ENVIRONMENT, "sandbox");
				}
			}
			public string AdjustAppId
			{
				get
				{
					return GetEnvironmentString(ADJUST_APP_ID, "YOUR_ADJUST_APP_TOKEN");
				}
			}
			/// <summary>
			/// Set only in Awake, so the value stays fixed for the rest of the run.
			/// </summary>
			public bool ClientUpdated
			{
				get
				{
					return clientUpdated;
				}
			}

			public string DLCCDNRoot
			{
				get
				{
					return GetEnvironmentString(DLC_CDN_ROOT, string.Empty);
				}
			}

			public string GCMSenderId
			{
				get
				{
					return GetEnvironmentString(GCM_SENDER_ID, "YOUR_GCM_SENDER_ID");
				}
			}

			public string OtaManifest
			{
				get
				{
					// Unlike the other strings, this defaults to null, so callers can tell an
					// absent manifest from an empty one.
					return GetEnvironmentString(OTA_MANIFEST_FALLBACK, null);
				}
			}

			#endregion
		}
	}
}
