/*
 * Lazily creates one shared agent that starts a Facebook login asking only for the public_profile
 * read permission, and writes the outcome to the log.
 */
using System.Collections.Generic;
using DALRITRO.Basic.Logging;
using Facebook.Unity;

namespace Assets.Target.App.Game.Network
{
    /// <summary>
    /// Facebook 登录.
    /// </summary>
    public class FacebookAgent
    {
        private static FacebookAgent sSingleton;

        public static FacebookAgent singleton
        {
            get
            {
                if (sSingleton == null)
                {
                    sSingleton = new FacebookAgent();
                }
                return sSingleton;
            }
        }

        public void Login()
        {
            FB.LogInWithReadPermissions(new List<string> { "public_profile" }, onLoginResult);
        }

        private void onLoginResult(ILoginResult result)
        {
            // Success is judged from FB.IsLoggedIn, not from the result object, which is read only
            // for the cancel flag and error on failure; no token is kept.
            if (FB.IsLoggedIn)
            {
                SCLogger.Log("FacebookAgent.Login: logged in");
            }
            else
            {
                SCLogger.LogWarning("FacebookAgent.Login: not logged in, cancelled:{0} error:{1}", result.Cancelled, result.Error);
            }
        }
    }
}
