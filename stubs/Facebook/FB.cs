// Stand-in for the Facebook SDK for Unity (Facebook.Unity): FB initialises, but the player is never logged in; a login or an app invite comes back
// cancelled and a Graph API call comes back with the Graph API's "access token required" error. Callbacks arrive on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    /// <summary>
    /// Each result is built in memory as a ResultBase subclass with a fixed dictionary and raw
    /// JSON. It is then queued through NextFrame, whose single persistent object runs the queue on
    /// its next Update.
    /// </summary>
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>Always false: there is no Facebook account here.</summary>
        public static bool IsLoggedIn { get { return false; } }

        public static string AppId { get; private set; }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            // The authResponse argument is ignored and the app id stays empty, whereas the real
            // SDK reads the app id from its settings.
            Init(string.Empty, onInitComplete, onHideUnity);
        }

        public static void Init(string appId, InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
        {
            AppId = appId;
            IsInitialized = true;
            if (onInitComplete != null)
            {
                NextFrame.Call(() => onInitComplete());
            }
        }

        /// <summary>
        /// Does nothing here; the real SDK logs an app activation event.
        /// </summary>
        public static void ActivateApp()
        {
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            LogIn(callback);
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            LogIn(callback);
        }

        public static void LogOut()
        {
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            // The query, method and form data are ignored, and no request is sent.
            if (callback == null)
            {
                return;
            }
            var error = new Dictionary<string, object>
            {
                { "message", "An access token is required to request this resource." },
                { "type", "OAuthException" },
                { "code", 104L }
            };
            var result = new GraphResult
            {
                Error = (string)error["message"],
                ResultDictionary = new Dictionary<string, object> { { "error", error } },
                RawResult = "{\"error\":{\"message\":\"An access token is required to request this resource.\",\"type\":\"OAuthException\",\"code\":104}}"
            };
            NextFrame.Call(() => callback(result));
        }

        /// <summary>The mobile-only calls.</summary>
        public static class Mobile
        {
            /// <summary>The invite dialog is dismissed (nobody is logged in): the result is cancelled.</summary>
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
            {
                if (callback == null)
                {
                    return;
                }
                var result = new AppInviteResult
                {
                    Cancelled = true,
                    ResultDictionary = new Dictionary<string, object> { { "cancelled", true } },
                    RawResult = "{\"cancelled\":true}"
                };
                NextFrame.Call(() => callback(result));
            }
        }

        /// <summary>The login dialog is dismissed: the result is cancelled and carries no access token.</summary>
        private static void LogIn(FacebookDelegate<ILoginResult> callback)
        {
            // Only logs an error and carries on, whereas the real SDK throws when FB.Init has not
            // been called.
            if (!IsInitialized)
            {
                Debug.LogError("Facebook: FB.Init() has not been called.");
            }
            if (callback == null)
            {
                return;
            }
            var result = new LoginResult
            {
                Cancelled = true,
                ResultDictionary = new Dictionary<string, object> { { "cancelled", true } },
                RawResult = "{\"cancelled\":true}"
            };
            NextFrame.Call(() => callback(result));
        }
    }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface IGraphResult : IResult
    {
        IList<object> ResultList { get; }
    }

    public interface IAppInviteResult : IResult
    {
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public class AccessToken
    {
        /// <summary>Null: nobody is logged in.</summary>
        public static AccessToken CurrentAccessToken { get { return null; } }

        public string TokenString { get; private set; }
        public string UserId { get; private set; }
        public DateTime ExpirationTime { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }
    }

    internal class ResultBase : IResult
    {
        public string Error { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; }
        public string RawResult { get; set; }
        public bool Cancelled { get; set; }

        public override string ToString()
        {
            return string.Format("{0}: Error={1}, Cancelled={2}, RawResult={3}", GetType().Name, Error.ToStringNullOk(), Cancelled, RawResult.ToStringNullOk());
        }
    }

    internal class GraphResult : ResultBase, IGraphResult
    {
        public IList<object> ResultList { get; set; }
    }

    internal class AppInviteResult : ResultBase, IAppInviteResult
    {
    }

    internal class LoginResult : ResultBase, ILoginResult
    {
        public AccessToken AccessToken { get; set; }
    }

    public static class Utilities
    {
        /// <summary>ToString that writes "null" for a null object.</summary>
        public static string ToStringNullOk(this object obj)
        {
            return obj == null ? "null" : obj.ToString();
        }

        /// <summary>The value under key if the dictionary holds one of type T.</summary>
        public static bool TryGetValue<T>(this IDictionary<string, object> dictionary, string key, out T value)
        {
            object found;
            if (dictionary != null && dictionary.TryGetValue(key, out found) && found is T)
            {
                value = (T)found;
                return true;
            }
            value = default(T);
            return false;
        }
    }

    /// <summary>Runs SDK callbacks on the next frame, as the native SDK answers asynchronously.</summary>
    internal class NextFrame : MonoBehaviour
    {
        private static NextFrame instance;
        private readonly List<Action> pending = new List<Action>();

        public static void Call(Action action)
        {
            if (instance == null)
            {
                var host = new GameObject("FacebookCallbacks");
                DontDestroyOnLoad(host);
                instance = host.AddComponent<NextFrame>();
            }
            instance.pending.Add(action);
        }

        private void Update()
        {
            Action[] due = pending.ToArray();
            pending.Clear();
            foreach (Action action in due)
            {
                action();
            }
        }
    }
}
