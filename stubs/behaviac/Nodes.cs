// Stand-in for the behaviac runtime: the behaviour tree nodes the generated trees are built from, and the
// tasks that run them. A node is shared by every agent that loads the tree; each agent runs its own task
// tree, which keeps the running state (active child, loop count) between ticks.
using System.Collections.Generic;

namespace behaviac
{
    public enum EBTStatus
    {
        BT_INVALID,
        BT_SUCCESS,
        BT_FAILURE,
        BT_RUNNING
    }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class GeneratedTypeMetaInfoAttribute : System.Attribute
    {
    }

    public abstract class BehaviorNode
    {
        readonly List<BehaviorNode> m_children = new List<BehaviorNode>();
        string m_className = "";
        int m_id;
        bool m_bHasEvents;

        public void SetClassNameString(string className)
        {
            m_className = className;
        }

        public void SetId(int id)
        {
            m_id = id;
        }

        public virtual void AddChild(BehaviorNode pChild)
        {
            m_children.Add(pChild);
        }

        public bool HasEvents()
        {
            return m_bHasEvents;
        }

        public void SetHasEvents(bool hasEvents)
        {
            m_bHasEvents = hasEvents;
        }

        public override string ToString()
        {
            return m_className + "#" + m_id;
        }

        internal List<BehaviorNode> Children
        {
            get { return m_children; }
        }

        /// <summary>What a leaf node does in one tick (the generated nodes override it).</summary>
        protected virtual EBTStatus update_impl(Agent pAgent, EBTStatus childStatus)
        {
            return EBTStatus.BT_FAILURE;
        }

        internal EBTStatus UpdateLeaf(Agent pAgent, EBTStatus childStatus)
        {
            return update_impl(pAgent, childStatus);
        }

        internal abstract BehaviorTask CreateTask();
    }

    public class BehaviorTree : BehaviorNode
    {
        string m_name = "";

        public bool IsFSM { get; set; }

        public void SetName(string name)
        {
            m_name = name;
        }

        public override string ToString()
        {
            return m_name;
        }

        internal override BehaviorTask CreateTask()
        {
            return new BehaviorTreeTask(this);
        }
    }

    /// <summary>Runs its children in order while they succeed: fails at the first failure, resumes a running child.</summary>
    public class Sequence : BehaviorNode
    {
        internal override BehaviorTask CreateTask()
        {
            return new CompositeTask(this, EBTStatus.BT_SUCCESS);
        }
    }

    /// <summary>Runs its children in order while they fail: succeeds at the first success, resumes a running child.</summary>
    public class Selector : BehaviorNode
    {
        internal override BehaviorTask CreateTask()
        {
            return new CompositeTask(this, EBTStatus.BT_FAILURE);
        }
    }

    /// <summary>A leaf that tests something: success or failure.</summary>
    public class Condition : BehaviorNode
    {
        internal override BehaviorTask CreateTask()
        {
            return new LeafTask(this);
        }
    }

    /// <summary>A leaf that calls a method; with no method, its result is m_resultOption.</summary>
    public class Action : BehaviorNode
    {
        protected EBTStatus m_resultOption = EBTStatus.BT_INVALID;

        protected override EBTStatus update_impl(Agent pAgent, EBTStatus childStatus)
        {
            return m_resultOption;
        }

        internal override BehaviorTask CreateTask()
        {
            return new LeafTask(this);
        }
    }

    /// <summary>A leaf that sets a property of the agent.</summary>
    public class Assignment : BehaviorNode
    {
        internal override BehaviorTask CreateTask()
        {
            return new LeafTask(this);
        }
    }

    /// <summary>A node with one child whose result it changes. With m_bDecorateWhenChildEnds, a running child
    /// makes the decorator run too, and the decorator acts only once the child ends.</summary>
    public abstract class DecoratorNode : BehaviorNode
    {
        protected bool m_bDecorateWhenChildEnds;

        internal bool DecorateWhenChildEnds
        {
            get { return m_bDecorateWhenChildEnds; }
        }
    }

    /// <summary>Runs its child again and again: GetCount times (then succeeds), or for ever when the count is
    /// negative. With m_bDoneWithinFrame the runs of a positive count all happen in one tick.</summary>
    public abstract class DecoratorLoop : DecoratorNode
    {
        protected bool m_bDoneWithinFrame;

        protected abstract int GetCount(Agent pAgent);

        internal int Count(Agent pAgent)
        {
            return GetCount(pAgent);
        }

        internal bool DoneWithinFrame
        {
            get { return m_bDoneWithinFrame; }
        }

        internal override BehaviorTask CreateTask()
        {
            return new DecoratorLoopTask(this);
        }
    }

    /// <summary>Runs its child and is itself always running.</summary>
    public class DecoratorAlwaysRunning : DecoratorNode
    {
        internal override BehaviorTask CreateTask()
        {
            return new DecoratorAlwaysRunningTask(this);
        }
    }

    /// <summary>The running state of one node for one agent.</summary>
    internal abstract class BehaviorTask
    {
        protected readonly List<BehaviorTask> m_children = new List<BehaviorTask>();
        EBTStatus m_status = EBTStatus.BT_INVALID;

        protected BehaviorTask(BehaviorNode node)
        {
            foreach (BehaviorNode child in node.Children)
            {
                m_children.Add(child.CreateTask());
            }
        }

        /// <summary>One tick: a node that is not running starts afresh, a running one goes on.</summary>
        public EBTStatus Exec(Agent pAgent)
        {
            if (m_status != EBTStatus.BT_RUNNING)
            {
                OnEnter(pAgent);
            }
            m_status = Update(pAgent);
            return m_status;
        }

        /// <summary>Forgets the running state of this task and its children.</summary>
        public void Reset()
        {
            m_status = EBTStatus.BT_INVALID;
            foreach (BehaviorTask child in m_children)
            {
                child.Reset();
            }
        }

        protected virtual void OnEnter(Agent pAgent)
        {
        }

        protected abstract EBTStatus Update(Agent pAgent);
    }

    internal sealed class LeafTask : BehaviorTask
    {
        readonly BehaviorNode m_node;

        public LeafTask(BehaviorNode node) : base(node)
        {
            m_node = node;
        }

        protected override EBTStatus Update(Agent pAgent)
        {
            return m_node.UpdateLeaf(pAgent, EBTStatus.BT_RUNNING);
        }
    }

    internal sealed class BehaviorTreeTask : BehaviorTask
    {
        public BehaviorTreeTask(BehaviorTree tree) : base(tree)
        {
        }

        protected override EBTStatus Update(Agent pAgent)
        {
            return m_children.Count > 0 ? m_children[0].Exec(pAgent) : EBTStatus.BT_FAILURE;
        }
    }

    /// <summary>Sequence (goes on while children succeed) and Selector (goes on while children fail).</summary>
    internal sealed class CompositeTask : BehaviorTask
    {
        readonly EBTStatus m_continueOn;
        int m_activeChildIndex;

        public CompositeTask(BehaviorNode node, EBTStatus continueOn) : base(node)
        {
            m_continueOn = continueOn;
        }

        protected override void OnEnter(Agent pAgent)
        {
            m_activeChildIndex = 0;
        }

        protected override EBTStatus Update(Agent pAgent)
        {
            for (; m_activeChildIndex < m_children.Count; m_activeChildIndex++)
            {
                EBTStatus status = m_children[m_activeChildIndex].Exec(pAgent);
                if (status != m_continueOn)
                {
                    return status;
                }
            }
            return m_continueOn;
        }
    }

    internal abstract class DecoratorTask : BehaviorTask
    {
        readonly DecoratorNode m_node;

        protected DecoratorTask(DecoratorNode node) : base(node)
        {
            m_node = node;
        }

        protected override EBTStatus Update(Agent pAgent)
        {
            EBTStatus status = m_children[0].Exec(pAgent);
            if (m_node.DecorateWhenChildEnds && status == EBTStatus.BT_RUNNING)
            {
                return EBTStatus.BT_RUNNING;
            }
            return Decorate(status);
        }

        protected abstract EBTStatus Decorate(EBTStatus childStatus);
    }

    internal sealed class DecoratorLoopTask : DecoratorTask
    {
        readonly DecoratorLoop m_loop;
        int m_count;

        public DecoratorLoopTask(DecoratorLoop node) : base(node)
        {
            m_loop = node;
        }

        protected override void OnEnter(Agent pAgent)
        {
            m_count = m_loop.Count(pAgent);
        }

        protected override EBTStatus Update(Agent pAgent)
        {
            if (m_count == 0)
            {
                return EBTStatus.BT_SUCCESS;
            }
            if (m_loop.DoneWithinFrame && m_count > 0)
            {
                for (; m_count > 0; m_count--)
                {
                    m_children[0].Exec(pAgent);
                }
                return EBTStatus.BT_SUCCESS;
            }
            return base.Update(pAgent);
        }

        protected override EBTStatus Decorate(EBTStatus childStatus)
        {
            if (m_count < 0)
            {
                return EBTStatus.BT_RUNNING;
            }
            if (m_count > 0)
            {
                m_count--;
            }
            return m_count > 0 ? EBTStatus.BT_RUNNING : EBTStatus.BT_SUCCESS;
        }
    }

    internal sealed class DecoratorAlwaysRunningTask : DecoratorTask
    {
        public DecoratorAlwaysRunningTask(DecoratorAlwaysRunning node) : base(node)
        {
        }

        protected override EBTStatus Decorate(EBTStatus childStatus)
        {
            return EBTStatus.BT_RUNNING;
        }
    }
}
