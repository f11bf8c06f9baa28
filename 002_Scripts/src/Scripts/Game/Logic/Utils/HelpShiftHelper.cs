/*
 * Wraps the Helpshift SDK behind one lazily created instance. Init must run first: it installs the
 * SDK with the keys and then logs in the user token, and Teardown logs out. The FAQ and
 * conversation views each get a fresh config whose hs-tags entry is a one-element array holding
 * the given tag, so each call filters by exactly one tag.
 */
using System.Collections.Generic;
using Helpshift;

namespace Assets.Target.App.Game.Utils
{
    /// <summary>
    /// 客服 (Helpshift): FAQ 和反馈会话, 按标签 (模块名) 打开.
    /// </summary>
    public class HelpShiftHelper
    {
        private const string TAGS_KEY = "hs-tags";

        private static HelpShiftHelper sInstance;

        public static HelpShiftHelper Instance
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = new HelpShiftHelper();
                }
                return sInstance;
            }
        }

        public void Init(string apiKey, string domainName, string appId, string userToken)
        {
            HelpshiftSdk sdk = HelpshiftSdk.getInstance();
            sdk.install(apiKey, domainName, appId);
            // Login needs the install above to have run; the other two login arguments are passed
            // as null.
            sdk.login(userToken, null, null);
        }

        public void Teardown()
        {
            HelpshiftSdk.getInstance().logout();
        }

        public void ShowFAQWithTag(string tag)
        {
            HelpshiftSdk.getInstance().showFAQs(makeTagConfig(tag));
        }

        public void ShowConversationWithTag(string tag)
        {
            HelpshiftSdk.getInstance().showConversation(makeTagConfig(tag));
        }

        public void SetNameAndEmail(string name, string email)
        {
            HelpshiftSdk.getInstance().setNameAndEmail(name, email);
        }

        private Dictionary<string, object> makeTagConfig(string tag)
        {
            Dictionary<string, object> config = new Dictionary<string, object>();
            config[TAGS_KEY] = new string[] { tag };
            return config;
        }
    }
}
