// Stand-in for the Unity engine's animation: Animator with its controller, clips and state info, and the
// legacy Animation component. Nothing moves on screen. An animator keeps its current state and the time
// spent in it (advanced with game time and speed); a state whose clip has ended goes on to the state the
// controller names after it, so that code waiting for a state ("done") sees it come.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        /// <summary>Length in seconds (asset data).</summary>
        public float length { get; set; }
    }

    public class AnimatorControllerParameter
    {
    }

    /// <summary>One state of a controller's base layer (asset data of the stand-in): the clip it plays, and the
    /// state it goes on to when the clip has ended (none: it stays).</summary>
    public class AnimatorControllerState
    {
        public string name;
        public AnimationClip clip;
        public string next;

        internal float Length { get { return clip != null ? clip.length : 0f; } }
    }

    public class RuntimeAnimatorController : Object
    {
        /// <summary>The states of the base layer; the first is the default state.</summary>
        public AnimatorControllerState[] states = new AnimatorControllerState[0];
        public AnimatorControllerParameter[] parameters = new AnimatorControllerParameter[0];

        public AnimationClip[] animationClips
        {
            get { return states.Where(s => s.clip != null).Select(s => s.clip).Distinct().ToArray(); }
        }

        internal AnimatorControllerState Find(int nameHash)
        {
            return states.FirstOrDefault(s => Animator.StringToHash(s.name) == nameHash);
        }
    }

    public struct AnimatorStateInfo
    {
        readonly int m_NameHash;

        internal AnimatorStateInfo(int nameHash) { m_NameHash = nameHash; }

        public bool IsName(string name) { return m_NameHash != 0 && Animator.StringToHash(name) == m_NameHash; }
    }

    public class Animator : Behaviour
    {
        RuntimeAnimatorController m_Controller;
        AnimatorControllerState m_State;
        float m_StateTime;
        float m_LastTime;
        Dictionary<string, object> m_Parameters = new Dictionary<string, object>();

        public float speed { get; set; } = 1f;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set
            {
                m_Controller = value;
                Rebind();
            }
        }

        public AnimatorControllerParameter[] parameters
        {
            get { return m_Controller != null ? m_Controller.parameters.ToArray() : new AnimatorControllerParameter[0]; }
        }

        /// <summary>A stable hash of a state or parameter name (FNV-1a).</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name)
                {
                    h = (h ^ c) * 16777619;
                }
                return (int)h;
            }
        }

        public bool HasState(int layerIndex, int stateID)
        {
            return layerIndex == 0 && m_Controller != null && m_Controller.Find(stateID) != null;
        }

        public void Play(string stateName) { Play(StringToHash(stateName), stateName, 0f); }
        public void Play(int stateNameHash) { Play(stateNameHash, null, 0f); }

        /// <summary>Goes to the state at once (no blending), from normalizedTime of its clip.</summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTime)
        {
            Play(StringToHash(stateName), stateName, float.IsInfinity(normalizedTime) ? 0f : normalizedTime);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Advance();
            return new AnimatorStateInfo(layerIndex == 0 && m_State != null ? StringToHash(m_State.name) : 0);
        }

        public void SetBool(string name, bool value) { m_Parameters[name] = value; }
        public void SetFloat(string name, float value) { m_Parameters[name] = value; }

        /// <summary>Back to the controller's default state, with the parameters unset.</summary>
        public void Rebind()
        {
            m_Parameters.Clear();
            m_State = m_Controller != null ? m_Controller.states.FirstOrDefault() : null;
            m_StateTime = 0f;
            m_LastTime = Time.time;
        }

        internal override void OnCloned() { m_Parameters = new Dictionary<string, object>(m_Parameters); }

        void Play(int hash, string stateName, float normalizedTime)
        {
            AnimatorControllerState state = m_Controller != null ? m_Controller.Find(hash) : null;
            if (state == null)
            {
                Debug.LogWarning(m_Controller == null
                    ? "Animator is not playing an AnimatorController"
                    : "Animator.GotoState: State could not be found: " + (stateName ?? hash.ToString()));
                return;
            }
            m_State = state;
            m_StateTime = normalizedTime * state.Length;
            m_LastTime = Time.time;
        }

        void Advance()
        {
            float now = Time.time;
            float delta = now - m_LastTime;
            m_LastTime = now;
            if (m_State == null || !isActiveAndEnabled) return;
            m_StateTime += delta * speed;
            for (int hops = 0; hops <= m_Controller.states.Length && !string.IsNullOrEmpty(m_State.next) && m_StateTime >= m_State.Length; hops++)
            {
                AnimatorControllerState next = m_Controller.Find(StringToHash(m_State.next));
                if (next == null) break;
                m_StateTime -= m_State.Length;
                m_State = next;
            }
        }
    }

    /// <summary>The legacy animation component: keeps whether it is playing.</summary>
    public class Animation : Behaviour
    {
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }
}
