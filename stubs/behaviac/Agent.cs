// Stand-in for the behaviac runtime: Agent, the object a behaviour tree runs on. An agent loads trees from
// the workspace (btload), picks the one to run (btsetcurrent) and runs one tick of it per btexec call; the
// tree's nodes call the agent's own members.
using System.Collections;
using System.Collections.Generic;

namespace behaviac
{
    public class Agent
    {
        readonly Dictionary<string, BehaviorTreeTask> m_behaviorTreeTasks = new Dictionary<string, BehaviorTreeTask>();
        BehaviorTreeTask m_currentBT;
        string m_name = "";

        protected int m_contextId;

        public string GetName()
        {
            return m_name;
        }

        public void SetName(string instanceName)
        {
            m_name = instanceName;
        }

        /// <summary>Loads the tree of that name from the workspace for this agent; false if there is none.</summary>
        public bool btload(string relativePath)
        {
            if (m_behaviorTreeTasks.ContainsKey(relativePath))
            {
                return true;
            }

            Workspace workspace = Workspace.Current;
            BehaviorTree bt = workspace != null ? workspace.Load(relativePath) : null;
            if (bt == null)
            {
                return false;
            }

            m_behaviorTreeTasks[relativePath] = (BehaviorTreeTask)bt.CreateTask();
            return true;
        }

        /// <summary>Makes the tree of that name (loaded if needed) the one btexec runs.</summary>
        public void btsetcurrent(string relativePath)
        {
            if (!btload(relativePath))
            {
                LogMessage(string.Format("btsetcurrent: no behaviour tree '{0}'", relativePath));
                return;
            }

            BehaviorTreeTask task = m_behaviorTreeTasks[relativePath];
            if (m_currentBT != null && m_currentBT != task)
            {
                m_currentBT.Reset();
            }
            m_currentBT = task;
        }

        /// <summary>Runs one tick of the current tree and returns its status.</summary>
        public EBTStatus btexec()
        {
            if (m_currentBT == null)
            {
                return EBTStatus.BT_INVALID;
            }
            return m_currentBT.Exec(this);
        }

        /// <summary>Sets the member property registered under that id (nothing reads other variables back).</summary>
        public void SetVariable<T>(string variableName, uint variableId, T value)
        {
            CMemberProperty<T> property = AgentMeta.FindMemberProperty(variableId, variableName) as CMemberProperty<T>;
            if (property != null)
            {
                property.SetValue(this, value);
            }
        }

        public static void LogMessage(string message)
        {
            UnityEngine.Debug.Log(message);
        }

        public static void VectorAdd(IList vector, object element)
        {
            vector.Add(element);
        }

        public static void VectorClear(IList vector)
        {
            vector.Clear();
        }

        public static bool VectorContains(IList vector, object element)
        {
            return vector.Contains(element);
        }

        public static int VectorLength(IList vector)
        {
            return vector.Count;
        }

        public static void VectorRemove(IList vector, object element)
        {
            vector.Remove(element);
        }

        /// <summary>The trees name no agent instances here: the name is not kept.</summary>
        public static void RegisterInstanceName<T>(string instanceName) where T : Agent
        {
        }

        public static void UnRegisterInstanceName<T>(string instanceName) where T : Agent
        {
        }
    }
}
