// Stand-in for the Helpshift support-chat SDK for Unity (Helpshift.HelpshiftSdk): the calls the game's
// HelpShiftHelper makes. It keeps every call it is given, in order, so a test or the launcher can read
// them, opens no screen and reaches no network.
using System.Collections.Generic;

namespace Helpshift
{
    public class HelpshiftSdk
    {
        /// <summary>One call: the method name and its arguments.</summary>
        public sealed class Call
        {
            public string Method;
            public object[] Args;
        }

        private static HelpshiftSdk sInstance;

        /// <summary>Every call made on the SDK, in order.</summary>
        public readonly List<Call> Calls = new List<Call>();

        public static HelpshiftSdk getInstance()
        {
            if (sInstance == null)
            {
                sInstance = new HelpshiftSdk();
            }
            return sInstance;
        }

        public void install(string apiKey, string domainName, string appId)
        {
            record("install", apiKey, domainName, appId);
        }

        public void login(string identifier, string name, string email)
        {
            record("login", identifier, name, email);
        }

        public void logout()
        {
            record("logout");
        }

        public void setNameAndEmail(string name, string email)
        {
            record("setNameAndEmail", name, email);
        }

        public void showFAQs(Dictionary<string, object> config)
        {
            record("showFAQs", config);
        }

        public void showConversation(Dictionary<string, object> config)
        {
            record("showConversation", config);
        }

        private void record(string method, params object[] args)
        {
            Calls.Add(new Call { Method = method, Args = args });
        }
    }
}
