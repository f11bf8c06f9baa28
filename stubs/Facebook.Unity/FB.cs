// Stand-in for the Facebook SDK for Unity (Facebook.Unity.FB): the one call the plugin setup makes,
// FB.Init. It keeps the settings it is given, so a test or the launcher can read them, and reaches no
// network.
using System.Collections.Generic;

namespace Facebook.Unity
{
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
