/*
 * Counts down a limit in real seconds from Time.realtimeSinceStartup, with pause and resume.
 * Elapsed time is split between m_runTime, which is stored when pausing, and the span since
 * m_startTime while running. A negative limit means the timer never ends, and a zero limit or a
 * stopped timer counts as ended.
 */
using UnityEngine;
namespace CyneTra
{
    public class FiniteTime
    {
        protected float m_limitTime = 0;
        protected float m_startTime = 0;
        protected float m_runTime = 0;
        protected bool m_isRunning = false;
        protected bool m_isPause = true;

        public float passTime
        {
            get
            {
                // Only meaningful while unpaused, because m_startTime is 0 after a paused Start.
                // With a limit of 4 started at 10 s, at 11 s passTime is 1, restTime is 3 and
                // progress is 0.25.
                return Mathf.Min(m_limitTime, Time.realtimeSinceStartup - m_startTime + m_runTime);
            }
        }
        public float restTime
        {
            get
            {
                if (m_limitTime < 0)
                {
                    return -1;
                }
                return m_isPause ? m_limitTime - m_runTime : m_limitTime - passTime;
            }
        }
        public bool isEnd
        {
            get
            {
                if (m_limitTime < 0)
                {
                    return false;
                }
                if(!m_isRunning || m_limitTime == 0)
                {
                    return true;
                }
                // A paused timer compares its stored run time; a running one uses progress, which
                // reaches 1 once passTime hits the limit.
                return m_isPause ? (m_runTime >= m_limitTime) : (progress >= 1);
            }
        }

        public bool isPause
        {
            get
            {
                return m_isPause;
            }
        }

        public bool isRunning
        {
            get
            {
                return m_isRunning;
            }
        }

        public float duration
        {
            get
            {
                return m_limitTime;
            }
        }

        public float progress
        {
            get
            {
                if (m_limitTime <= 0)
                {
                    return 0;
                }
                else
                {
                    return Mathf.Min((1 - restTime / m_limitTime), 1);
                }

            }

        }

        public virtual void Start(float limitTime, float runTime, bool isPause)
        {
            m_limitTime = limitTime;
            // A starting offset larger than the limit is capped, so the timer can begin already at
            // its end.
            m_runTime = Mathf.Min(limitTime, runTime);
            m_isPause = isPause;
            m_isRunning = true;
            m_startTime = m_isPause ? 0 : Time.realtimeSinceStartup;
        }

        public virtual void Pause()
        {
            if (!m_isPause)
            {
                m_isPause = true;
                // Adds the time since the last resume. Resumed at 10 s with 0 stored and paused at
                // 11 s, m_runTime becomes 1.
                m_runTime = Mathf.Min(m_limitTime, m_runTime + (Time.realtimeSinceStartup - m_startTime));
            }
        }

        public virtual void Resume()
        {
            if (m_isPause)
            {
                m_isPause = false;
                m_startTime = Time.realtimeSinceStartup;
            }
        }

        public virtual void Reset(float runTime, bool isPause)
        {
            Start(m_limitTime, runTime, isPause);
        }

        /// <summary>
        /// Setting the limit to 0 makes duration 0 and isEnd true, so a later Reset restarts with a
        /// zero limit.
        /// </summary>
        public virtual void Stop()
        {
            m_isRunning = false;
            m_limitTime = 0;
        }
    }

}
