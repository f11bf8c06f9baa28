/*
 * Base for the systems that a SystemManager owns. The manager drives the internal Load, Update and
 * Unload wrappers, and each wrapper forwards to the protected virtual hook that a subclass
 * overrides. A system ends itself through Dismiss, which asks its manager to release it. It
 * creates its own views with itself as the owner argument, unlike modules, which pass null.
 */
using DALRITRO.View;

namespace DALRITRO.App
{
    /// <summary>
    /// 系统: 由SystemManager创建和更新
    /// </summary>
    public abstract class BaseSystem
    {
        public SystemManager Manager { get; private set; }

        protected BaseSystem(SystemManager systemMgr)
        {
            Manager = systemMgr;
        }

        /// <summary>
        /// 创建属于本系统的界面
        /// </summary>
        public T CreateView<T>() where T : UIView, new()
        {
            return UIView.Create<T>(this);
        }

        /// <summary>
        /// 结束本系统
        /// </summary>
        public void Dismiss()
        {
            Manager.Release(this);
        }

        internal void Load()
        {
            OnLoaded();
        }

        internal void Update(float deltaTime)
        {
            OnUpdate(deltaTime);
        }

        internal void Unload()
        {
            OnUnloaded();
        }

        protected virtual void OnLoaded()
        {
        }

        protected virtual void OnUpdate(float deltaTime)
        {
        }

        protected virtual void OnUnloaded()
        {
        }
    }
}
