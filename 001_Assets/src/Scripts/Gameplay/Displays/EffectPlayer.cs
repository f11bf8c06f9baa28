/*
 * Owns the effects spawned for one role, creating a new EffectDisplay for each Play call and
 * ticking them every render frame. The play mode decides whether a same-named effect is replaced,
 * skipped or stacked. Stopped effects are released and dropped during the next tick. Init must run
 * before any other call, because it creates the list and the queue.
 */
using Assets.Plugins.MobaEditor.Scripts.Config;
using System.Collections.Generic;
using UnityEngine;
using CyneTra;

namespace selritor.sync.controllers.game.actors
{
    public class EffectPlayer
    {
        private List<EffectDisplay> m_effectList;
        private Queue<EffectDisplay> m_removeQueue;
        private Transform m_parent;
        private role.LogicRole m_owner;
        public void Init(Transform parent, role.LogicRole owner)
        {
            m_parent = parent;
            m_owner = owner;
            m_effectList = new List<EffectDisplay>();
            m_removeQueue = new Queue<EffectDisplay>();
        }
        public void Release()
        {
            if (m_removeQueue != null)
            {
                m_removeQueue.Clear();
                m_removeQueue = null;
            }
            if (m_effectList != null)
            {
                foreach (var effect in m_effectList)
                {
                    effect.Stop();
                    effect.Relese();
                }
                m_effectList.Clear();
                m_effectList = null;
            }
            m_parent = null;
            m_owner = null;
        }
        public void Play(EffectConfig config)
        {
            if (config == null)
            {
                return;
            }
            switch (config.PlayMode)
            {
                // Replace stops every same-named effect first; those effects remain in the list
                // until the next tick removes them.
                case EffectPlayMode.Replace:
                    Stop(config.Name);
                    break;
                // Ignore skips creation while any tracked effect has this name, including one that
                // has stopped but has not yet been removed.
                case EffectPlayMode.Ignore:
                    foreach (var effect in m_effectList)
                    {
                        if (effect.Config.Name == config.Name)
                        {
                            return;
                        }
                    }
                    break;
            }
            //创建新的
            var newEffect = new EffectDisplay();
            newEffect.Init(m_parent, m_owner, config);
            newEffect.Play();
            m_effectList.Add(newEffect);
        }
        public void Stop(string configName)
        {
            if (string.IsNullOrEmpty(configName))
            {
                return;
            }
            // Stops every tracked effect with this name, not just the first one found.
            foreach (var effect in m_effectList)
            {
                if (effect.Config.Name == configName)
                {
                    effect.Stop();
                }
            }
        }
        public void OnTickRenderFrame(float deltaTime)
        {
            foreach (var effect in m_effectList)
            {
                // Stopped effects are queued rather than removed here, because the list cannot
                // change while foreach is enumerating it.
                if (effect.IsStop)
                {
                    m_removeQueue.Enqueue(effect);
                }
                else
                {
                    effect.TickRenderFrame(deltaTime);
                }
            }
            // An effect that stops during its own tick is released on the following frame.
            while (m_removeQueue.Count > 0)
            {
                var temp = m_removeQueue.Dequeue();
                temp.Relese();
                m_effectList.Remove(temp);
            }
        }
    }
}
