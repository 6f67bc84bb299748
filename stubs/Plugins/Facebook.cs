// Stand-in for the Facebook SDK for Unity (namespace Facebook.Unity): sign-in, Graph API and app requests.
// Facebook is not reachable here: Init succeeds, nobody is logged in, a log-in is cancelled by the user,
// and Graph API calls and app requests fail with "not logged in". Every call is recorded in FB.Calls.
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
        /// <summary>Always null here: nobody can log in.</summary>
        public static AccessToken CurrentAccessToken { get; private set; }

        public string TokenString { get; private set; }
    }

    /// <summary>One result type for every answer: either cancelled or failed, never carrying data.</summary>
    internal class Result : IGraphResult, ILoginResult, IAppRequestResult
    {
        public Result(string error, bool cancelled)
        {
            Error = error;
            Cancelled = cancelled;
            ResultDictionary = new Dictionary<string, object>();
            RawResult = cancelled ? "{\"cancelled\":true}" : "{\"error\":\"" + error + "\"}";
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
            if (callback != null)
            {
                callback(new Result(null, true));
            }
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            Record("API " + method + " " + query);
            if (callback != null)
            {
                callback(new Result(NotLoggedIn, false));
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
