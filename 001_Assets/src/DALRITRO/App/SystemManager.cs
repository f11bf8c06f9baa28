/*
 * Owns at most one instance per exact BaseSystem type, creating it on the first Acquire and
 * loading it right after it joins the list. Update runs over a snapshot, so systems may dismiss
 * themselves mid-loop. Release unloads a system only if it was still held, so a second Dismiss
 * does nothing.
 */
using System;
using System.Collections.Generic;

namespace DALRITRO.App
{
    /// <summary>
    /// 系统管理: 每种系统一个实例, 首次获取时创建
    /// </summary>
    public class SystemManager
    {
        readonly List<BaseSystem> m_systems = new List<BaseSystem>();

        public SystemManager(AppBase app)
        {
        }

        public T Acquire<T>() where T : BaseSystem
        {
            foreach (BaseSystem system in m_systems)
            {
                if (system.GetType() == typeof(T))
                {
                    return (T)system;
                }
            }

            // Activator binds to a public constructor that takes a SystemManager; a system type
            // without one throws here.
            T created = (T)Activator.CreateInstance(typeof(T), this);
            m_systems.Add(created);
            created.Load();
            return created;
        }

        public void Update(float deltaTime)
        {
            foreach (BaseSystem system in m_systems.ToArray())
            {
                if (m_systems.Contains(system))
                {
                    system.Update(deltaTime);
                }
            }
        }

        internal void Release(BaseSystem system)
        {
            if (m_systems.Remove(system))
            {
                system.Unload();
            }
        }
    }
}
