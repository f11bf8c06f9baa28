/*
 * Holds a shared session dictionary and a lazily created singleton that registers four plugin
 * invokers and runs each one's Setup with the same context. Callers fill Context.Session, at least
 * UserToken, before calling Setup, because the Helpshift invoker always reads it and the others
 * may.
 */
namespace DALRITRO.PluginSetup
{
    using DALRITRO.PluginSetup.Invokers;
    using System.Collections.Generic;

    public class PlugInContext
    {
        public enum SessionKey
        {
            UserToken
        }

        /// <summary>
        /// The public field and the Session property are the same dictionary instance, so writes
        /// through either are seen by every invoker.
        /// </summary>
        public Dictionary<SessionKey, string> mSession = new Dictionary<SessionKey, string>();

        public PlugInContext()
        {

        }

        public Dictionary<SessionKey, string> Session
        {
            get { return mSession; }
        }
    }

    public class PluginInvoker
    {
        public PluginInvoker()
        {
        }

        /// <summary>
        /// Sets up the plugin that called before.
        /// </summary>
        /// <param name="context"> The environment context 
        /// including target release platform
        /// and other related context </param>
        virtual public void Setup(PlugInContext context)
        { }
    }

    public class PluginManager
    {
        private static PluginManager sInstance;
        public List<PluginInvoker> mInvokers = new List<PluginInvoker>();
        readonly PlugInContext mContext = new PlugInContext();

        public PluginManager()
        {
        }

        public static PluginManager Instance
        {
            get
            {
                // The first access creates the manager and registers its invokers; later accesses
                // return that same instance.
                if (sInstance == null)
                {
                    sInstance = new PluginManager();
                    sInstance.onInitialize();
                }

                return sInstance;
            }
        }

        public PlugInContext Context
        {
            get { return mContext; }
        }

        private void onInitialize()
        {
            // Setup runs the invokers in this order, so Bugly is set up before the other SDKs.
            mInvokers.Add(new PluginInvokerBugly());
            mInvokers.Add(new PluginInvokerFacebook());
            mInvokers.Add(new PluginInvokerAppsFlyer());
            mInvokers.Add(new PluginInvokerHelpshift());
        }

        /// <summary>
        /// Call this function to setup all plugins.
        /// </summary>
        public void Setup()
        {
            // A missing UserToken makes an invoker throw, which stops the loop and leaves later
            // invokers unset; once an invoker's flag is set it ignores repeated calls.
            foreach (PluginInvoker vInvoker in mInvokers)
            {
                vInvoker.Setup(mContext);
            }
        }
    }
}
