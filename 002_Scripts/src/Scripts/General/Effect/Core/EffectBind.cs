/*
 * Places a particle and animation effect relative to a target, then runs it through a delay phase
 * followed by a duration phase. Play resets the state, starts the delay timer, and either snaps
 * the effect onto the target or looks up a named bone under it. Refesh must be called repeatedly:
 * after the delay it starts the duration timer and plays the cached children, and while that timer
 * runs it copies the bone's pose for follow binding. Stop, or the duration ending, sets a flag
 * that makes later Refesh calls return at once until the next Play.
 */
using UnityEngine;

namespace CyneTra
{
    public class EffectBind:MonoBehaviour
    {
        //特效绑定的类型
        public BindType bindType;
        //绑定的骨骼
        public Transform bone;
        public string boneName = string.Empty;
        //贴地
        public bool applyTerrain;
        //高度的偏移量
        public float heightOffset;
        //特效的位移量
        public Vector3 positionOffset = UnityEngine.Vector3.zero;

        //追踪的速度
        public float trackSpeed;
        //旋转的偏移量
        public Vector3 rotateOffset = UnityEngine.Vector3.zero;
        public float delay;
        public float duration;
        /// <summary>
        /// These timers only report state through isRunning and isEnd; Play and Refesh start them,
        /// and Stop resets the duration timer.
        /// </summary>
        FiniteTime m_delay = new FiniteTime();
        FiniteTime m_duration = new FiniteTime();
        ParticleSystem[] m_particleSystems;
        Animation[] m_animations;
        bool m_isComplete;
        /// <summary>
        /// Needs both flags of the duration timer, so a finished delay alone never makes this true.
        /// </summary>
        public bool isEnd
        {
            get
            {
                return m_duration.isRunning && m_duration.isEnd;
            }
        }
        /// <summary>
        /// The child components are cached once here, so SetColor and Refesh only reach children
        /// that exist when Awake runs.
        /// </summary>
        void Awake()
        {
            m_particleSystems = GetComponentsInChildren<ParticleSystem>();
            m_animations = GetComponentsInChildren<Animation>();
        }

        /// <summary>
        /// Stopping the duration timer lets Refesh start a fresh duration once the new delay ends.
        /// </summary>
        public void Play(Transform target)
        {
            m_isComplete = false;
            m_duration.Stop();
            m_delay.Start(delay, 0, false);
            if (target != null)
            {
                if (bindType == BindType.master)
                {
                    transform.position = target.position + positionOffset;
                    // Master binding is applied only here, once; the offsets are added to the
                    // target's world position and Euler angles.
                    transform.eulerAngles = target.eulerAngles + rotateOffset;
                }
                else
                {
                    // Returns null when no match is found, and a null bone makes follow binding
                    // leave the effect where it is.
                    bone = GetChildByName(target, boneName);
                }
            }
        }

        /// <summary>
        /// Particles get both a renderer material colour and a start colour; trail renderers are
        /// looked up again on each call rather than cached.
        /// </summary>
        public void SetColor(Color color)
        {
            foreach (ParticleSystem particle in m_particleSystems)
            {
                Renderer render = particle.GetComponent<Renderer>();
                if (render != null)
                {
                    render.material.color = color;
                }
                var main = particle.main;
                main.startColor = color;
            }

            TrailRenderer[] trailRenders = GetComponentsInChildren<TrailRenderer>();
            foreach(TrailRenderer renderer in trailRenders)
            {
                renderer.startColor = color;
                renderer.endColor = color;
            }
        }

        public void Stop()
        {
            if (m_particleSystems != null)
            {
                foreach (ParticleSystem particle in m_particleSystems)
                {
                    particle.Stop();
                }
            }
            if (m_animations != null)
            {
                foreach (Animation ani in m_animations)
                {
                    ani.Stop();
                }
            }
            m_duration.Stop();
            m_isComplete = true;
        }


        public void Refesh()
        {
            if (m_isComplete)
            {
                return;
            }
            if (this.isEnd)
            {
                m_duration.Stop();
                m_isComplete = true;
                return;
            }
            // The running check starts the duration only once per Play, so the children are played
            // a single time.
            if (m_delay.isEnd && !m_duration.isRunning)
            {
                m_duration.Start(duration, 0, false);
                foreach (ParticleSystem particle in m_particleSystems)
                {
                    particle.Play();
                }
                foreach (Animation ani in m_animations)
                {
                    ani.Play();
                }
            }

            // Master binding is excluded because Play already placed it.
            if (m_duration.isRunning && !m_duration.isEnd && bindType != BindType.master)
            {
                if (bindType == BindType.follow)
                {
                    if (bone != null)
                    {
                        transform.position = bone.position + positionOffset;
                        transform.eulerAngles = bone.eulerAngles + rotateOffset;
                    }
                }
                else
                {
                    Debug.Log("<color=#ff0000>跟踪尚未支持,马上支持...</color>");
                }
            }
        }

        /// <summary>
        /// Depth-first search that compares names case-insensitively, tests the root first, and
        /// returns the first match in child order.
        /// </summary>
        Transform GetChildByName(Transform root, string name)
        {
            if (root == null)
            {
                return null;
            }
            if (root.name.ToLower() == name.ToLower())
            {
                return root;
            }
            Transform result;
            foreach (Transform child in root)
            {
                result = GetChildByName(child, name);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }
    }

}
