/*
 * Snapshots the local position and rotation of this object and every descendant, active or not, in
 * Awake; Reset writes them back index by index.
 */
using UnityEngine;

namespace Target.CarScripts.Logic
{
    /// <summary>
    /// 游戏逻辑: 记录场景中各对象的初始位置, 重置时放回
    /// </summary>
    public class GameLogic : MonoBehaviour
    {
        private Transform[] m_objects;
        private Vector3[] m_startPositions;
        private Quaternion[] m_startRotations;

        void Awake()
        {
            // Includes the object's own Transform; children added after Awake are not tracked and
            // will not be restored.
            m_objects = GetComponentsInChildren<Transform>(true);
            m_startPositions = new Vector3[m_objects.Length];
            m_startRotations = new Quaternion[m_objects.Length];
            for (int i = 0; i < m_objects.Length; i++)
            {
                m_startPositions[i] = m_objects[i].localPosition;
                m_startRotations[i] = m_objects[i].localRotation;
            }
        }

        /// <summary>
        /// 重置游戏逻辑: 对象回到初始位置
        /// </summary>
        public void Reset()
        {
            // Relies on Awake having run, since the arrays are only filled there.
            for (int i = 0; i < m_objects.Length; i++)
            {
                m_objects[i].localPosition = m_startPositions[i];
                m_objects[i].localRotation = m_startRotations[i];
            }
        }
    }
}
