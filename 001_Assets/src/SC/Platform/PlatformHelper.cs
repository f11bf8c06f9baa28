/*
 * Initialises the asset loader with the app, then the cache and the agent on the app's GameObject,
 * so AppBase.Instance must exist first.
 */
using DALRITRO.App;
using DALRITRO.Basic.BundleResource;

namespace SC.Platform
{
    /// <summary>
    /// 平台初始化: 应用启动时(AppBase.Start)建立资源加载、缓存与资源节点(场景、角色、特效、窗体)
    /// </summary>
    public static class PlatformHelper
    {
        public static void Init()
        {
            AppBase app = AppBase.Instance;

            AssetLoader.Init(app);
            TCache.Init(app.gameObject);
            Agent.Init(app.gameObject);
        }
    }
}
