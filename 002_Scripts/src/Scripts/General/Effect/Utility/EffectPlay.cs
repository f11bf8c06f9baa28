/*
 * Drives effects tied to animation states. GetAnimation collects the clip names of the child
 * Animator's controller and reserves one effect node per name. The indexer attaches a Transform to
 * a name and caches any EffectBind found under it, and Play crossfades the Animator to that name
 * and starts the matching bind. Update then refreshes whichever bind was started most recently.
 */
using System.Collections.Generic;
using UnityEngine;
using CyneTra;
namespace UT_Utility
{
    public class EffectPlay:MonoBehaviour
    {
        public Animator animator;
        public Dictionary<string, AnimationClip> animationClips = new Dictionary<string, AnimationClip>();
        Dictionary<string, Transform> m_effectNodes = new Dictionary<string, Transform>();
        Dictionary<string, EffectBind> m_effectBinds = new Dictionary<string, EffectBind>();
        private EffectBind m_effectBind;
        public Transform this[string name]
        {
            get
            {
                return m_effectNodes[name];//try to visit unexisted index node will cause an exception
            }
            set
            {
                if (value == null)
                {
                    m_effectBinds.Remove(name);
                }
                else
                {
                    // GetComponentInChildren also checks the node itself. A node without an
                    // EffectBind is still stored but has no bind to play.
                    EffectBind bind = value.GetComponentInChildren<EffectBind>();
                    if (bind == null)
                    {
                        m_effectBinds.Remove(name);
                    }
                    else
                    {
                        m_effectBinds[name] = bind;
                    }
                }

                m_effectNodes[name] = value;//try to write unexisted index node cause a create node operation
            }
        }

        public void Awake()
        {
            GetAnimation();
        }

        void Update()
        {
            if (m_effectBind != null && !m_effectBind.isEnd)
            {
                m_effectBind.Refesh();
            }
        }

        public void GetAnimation()
        {
            animationClips.Clear();
            // m_effectBinds is not cleared here, so binds assigned through the indexer stay
            // registered.
            m_effectNodes.Clear();
            animator = this.gameObject.GetComponentInChildren<Animator>(true);
            if (animator != null && animator.runtimeAnimatorController != null)
            {
                AnimationClip[] clips = animator.runtimeAnimatorController.animationClips;
                for (int i = 0, count = clips.Length; i < count; i++)
                {
                    AnimationClip clip = clips[i];
                    string name = clip.name;
                    // A controller can reference the same clip more than once; only the first
                    // occurrence is kept.
                    if (!animationClips.ContainsKey(name))
                    {
                        animationClips.Add(name, clip);
                        // 为每一个特效文件中的动画创建一个显示特效的节点，特效节点不能存放其他东西
                        m_effectNodes.Add(name, null);
                    }
                }
            }
        }

        public void Play(string name)
        {
            if (animator != null)
            {
                // Uses zero transition time on layer 0 and starts at the beginning of the state.
                animator.CrossFade(name, 0f, 0, 0f);
                // TryGetValue writes null when the name has no bind, which also stops Update from
                // refreshing the previous effect.
                if (m_effectBinds.TryGetValue(name, out m_effectBind))
                {
                    m_effectBind.Play(this.transform);
                }
            }
        }

        public void Stop(string name)
        {
            if (animator != null)
            {
            }
        }

    }
}
