// Stand-in for the Facebook SDK for Unity (Facebook.Unity.FB): the calls the plugin setup and the
// sign-in agent make. FB.Init keeps the settings it is given, so a test or the launcher can read them;
// a login keeps the permissions asked for and answers at once that nobody is logged in. It reaches no
// network.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result);

    /// <summary>The answer to a login: no access token comes back from the stand-in.</summary>
    public interface ILoginResult
    {
        string Error { get; }
        bool Cancelled { get; }
    }

    public static class FB
    {
        /// <summary>The settings of one FB.Init call.</summary>
        public sealed class InitCall
        {
            public string AppId;
            public bool Cookie;
            public bool Logging;
            public bool Status;
            public bool Xfbml;
            public bool FrictionlessRequests;
        }

        /// <summary>Every FB.Init call, in order.</summary>
        public static readonly List<InitCall> InitCalls = new List<InitCall>();

        private sealed class LoginResult : ILoginResult
        {
            public string Error { get; set; }
            public bool Cancelled { get; set; }
        }

        /// <summary>The permissions of every login asked for, in order.</summary>
        public static readonly List<List<string>> LoginRequests = new List<List<string>>();

        /// <summary>Nobody logs in through the stand-in.</summary>
        public static bool IsLoggedIn
        {
            get { return false; }
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            LoginRequests.Add(new List<string>(permissions));
            if (callback != null)
            {
                callback(new LoginResult { Error = "not logged in", Cancelled = false });
            }
        }

        public static void Init(string appId, bool cookie, bool logging, bool status, bool xfbml, bool frictionlessRequests)
        {
            InitCalls.Add(new InitCall
            {
                AppId = appId,
                Cookie = cookie,
                Logging = logging,
                Status = status,
                Xfbml = xfbml,
                FrictionlessRequests = frictionlessRequests
            });
        }
    }
}
