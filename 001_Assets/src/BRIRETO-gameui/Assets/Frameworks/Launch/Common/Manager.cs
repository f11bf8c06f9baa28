/*
 * Lazily created, per-type singleton registry of Agents keyed by name. Attach adds an agent and
 * Detach removes it, while Destroy, RemoveRange and Clear go through Agent.Destroy. Lookups reject
 * or skip agents whose isCreated is false. Update first runs Agent's shared game-object update and
 * then updates every created agent.
 */
using System;

using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using DALRITRO.Basic.Config;
using DALRITRO.Basic.Logging;
using DALRITRO.UnityExtention;

namespace DALRITRO.Basic.BundleResource
{
    public class Manager<T> where T : Agent, new()
    {
        protected Dictionary<string, T> m_agentManager = new Dictionary<string, T>();

        private static Manager<T> m_Singleton;
        /// <summary>
        /// Created on first access without a lock. Each closed type T has its own static field and
        /// therefore its own instance.
        /// </summary>
        public static Manager<T> singleton
        {
            get
            {
                if (m_Singleton == null)
                {
                    m_Singleton = new Manager<T>();
                }
                return m_Singleton;
            }
        }

        public T Find(string strName)
        {
            T agent;
            // A missing name and an agent not yet created both yield null; the second case is also
            // logged.
            m_agentManager.TryGetValue(strName, out agent);
            if (null != agent && !agent.isCreated)
            {
                SCLogger.Log("<color=#ff0000>该资源尚未创建,请关注!</color>");
                return null;
            }
            return agent;
        }

        public Y Find<Y>(Predicate<Y> match) where Y : T
        {
            Y result = null;
            // Iterates a snapshot array, so the dictionary can change while match runs without
            // breaking the loop.
            foreach (T value in m_agentManager.Values.ToArray())
            {
                // After the first match, later values are still visited but ignored, so the first
                // match in dictionary order wins. Uncreated agents are logged and skipped.
                if (result == null)
                {
                    Y temp = value as Y;
                    if (temp != null && !temp.isCreated)
                    {
                        SCLogger.Log("<color=#ff0000>该资源尚未创建,请关注!</color>");
                        continue;
                    }
                    if (temp != null && match(temp))
                    {
                        result = temp;
                    }
                }
            }
            return result;
        }

        public List<Y> FindAll<Y>(Predicate<Y> match) where Y : T
        {
            List<Y> result = new List<Y>();
            foreach (T value in m_agentManager.Values.ToArray())
            {
                Y temp = value as Y;
                if (temp != null && !temp.isCreated)
                {
                    SCLogger.Log("<color=#ff0000>该资源尚未创建,请关注!</color>");
                    continue;
                }
                if (temp != null && match(temp))
                {
                    result.Add(temp);
                }
            }
            return result;
        }

        public bool Destroy(T agent)
        {
            if (agent != null)
            {
                // Delegates to Agent.Destroy; this method does not touch the dictionary itself.
                return agent.Destroy();
            }
            return false;
        }

        public bool Detach(T agent)
        {
            if (agent != null && agent.isCreated)
            {
                // Removes by agent.name, while Attach stores by gameObject.name, so the entry is
                // found only when the two names are equal.
                return m_agentManager.Remove(agent.name);
            }
            return false;
        }

        public void Attach(T agent)
        {
            if (agent != null && agent.gameObject != null)
            {
                T temp;
                // An existing entry with the same name is replaced, so each name maps to at most
                // one agent.
                if (m_agentManager.TryGetValue(agent.gameObject.name, out temp))
                {
                    m_agentManager[agent.gameObject.name] = agent;
                }
                else
                {
                    m_agentManager.Add(agent.gameObject.name, agent);
                }
            }
            else
            {
                SCLogger.LogError("当前脚本无效,请检查!");
            }
        }

        public void RemoveRange(params T[] array)
        {
            foreach (T item in array)
            {
                this.Destroy(item);
            }
        }

        public void RemoveRange(params string[] array)
        {
            foreach (string name in array)
            {
                // Missing or uncreated names give null, which Destroy ignores.
                T agent = Find(name);
                this.Destroy(agent);
            }
        }

        public void Clear()
        {
            // collection is a live view of the dictionary, so the while loop ends only once
            // entries have actually left the dictionary.
            var collection = m_agentManager.Values;
            int count = m_agentManager.Count;
            SCLogger.Log("<color=#ffff00>准备清空脚本对象,共[<color=#ff0000>{0}</color>]</color>", count);
            while (collection.Count != 0)
            {
                foreach (var agent in collection)
                {
                    // Breaking right after a successful Destroy leaves the foreach before its next
                    // step, because the dictionary may have changed. A false result instead logs
                    // the remaining count and clears the dictionary without destroying the rest.
                    if (this.Destroy(agent))
                    {
                        break;
                    }
                    SCLogger.Log("<color=#ff0000>还有[<color=#00ff00>{0}</color>]个尚未释放,请检查</color>", collection.Count);
                    m_agentManager.Clear();
                    return;
                }
            }
            SCLogger.Log("<color=#00ff00>已清空脚本对象,共[<color=#ff0000>{0}</color>]</color>", count);
        }

        public void Update(float deltaTime)
        {
            // BeginSample and EndSample use the same category and name, so they have to stay
            // paired around the whole body.
            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.Update, "Manager.Update");
            //先更新gameObject
            Agent.UpdateGameObject(deltaTime);

            // Snapshot, so agents attached or detached during another agent's Update do not break
            // the loop; uncreated agents are skipped.
            foreach (T agent in m_agentManager.Values.ToArray())
            {
                if (agent.isCreated)
                {
                    agent.Update(deltaTime);
                }
            }
            SmartProfiler.Instance.EndSample(SmartProfiler.Category.Update, "Manager.Update");
        }

    }
}
