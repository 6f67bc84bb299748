// Stand-in for the Facebook SDK for Unity (namespace Facebook.Unity): sign-in, Graph API and app requests.
// Facebook is not reachable here: Init succeeds, nobody is logged in, a log-in is cancelled by the user,
// and Graph API calls and app requests fail with "not logged in", unless a test's own call has set
// FB.LogInNextAs: then the next log-in succeeds as that id and "/me" answers it. Every call is recorded in FB.Calls.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface IGraphResult : IResult
    {
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IAppRequestResult : IResult
    {
    }

    public class AccessToken
    {
        /// <summary>Null until a log-in a test let through (FB.LogInNextAs); FB.LogOut clears it.</summary>
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; internal set; }

        public string UserId { get; internal set; }
    }

    /// <summary>One result type for every answer: cancelled, failed, or (for a log-in a test let through) carrying the user id.</summary>
    internal class Result : IGraphResult, ILoginResult, IAppRequestResult
    {
        public Result(string error, bool cancelled)
        {
            Error = error;
            Cancelled = cancelled;
            ResultDictionary = new Dictionary<string, object>();
            RawResult = cancelled ? "{\"cancelled\":true}" : "{\"error\":\"" + error + "\"}";
        }

        public Result(string key, string id) : this(null, false)
        {
            ResultDictionary[key] = id;
            RawResult = "{\"" + key + "\":\"" + id + "\"}";
        }

        public string Error { get; private set; }
        public bool Cancelled { get; private set; }
        public string RawResult { get; private set; }
        public IDictionary<string, object> ResultDictionary { get; private set; }
    }

    public static class FB
    {
        private const string NotLoggedIn = "not logged in";

        /// <summary>Every SDK call made, in order ("Init", "ActivateApp", "API /me...", ...).</summary>
        public static readonly List<string> Calls = new List<string>();

        public static bool IsInitialized { get; private set; }

        /// <summary>Set by a test to let the next log-in succeed as this id; it goes back to null as that log-in starts.</summary>
        public static string LogInNextAs;

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            Record("Init");
            IsInitialized = true;
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void ActivateApp()
        {
            Record("ActivateApp");
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            Record("LogInWithReadPermissions " + (permissions == null ? "" : string.Join(",", permissions)));
            string id = LogInNextAs;
            LogInNextAs = null;
            if (id != null)
            {
                AccessToken.CurrentAccessToken = new AccessToken { TokenString = "token-" + id, UserId = id };
            }
            if (callback != null)
            {
                callback(id == null ? new Result(null, true) : new Result("user_id", id));
            }
        }

        public static void LogOut()
        {
            Record("LogOut");
            AccessToken.CurrentAccessToken = null;
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            Record("API " + method + " " + query);
            if (callback != null)
            {
                callback(IsLoggedIn && query.StartsWith("/me?") ? new Result("id", AccessToken.CurrentAccessToken.UserId) : new Result(NotLoggedIn, false));
            }
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            Record("AppRequest " + message + " to " + (to == null ? "" : string.Join(",", to)));
            if (callback != null)
            {
                callback(new Result(NotLoggedIn, false));
            }
        }

        private static void Record(string call)
        {
            Calls.Add(call);
            Console.WriteLine("[FB] " + call);
        }
    }
}
