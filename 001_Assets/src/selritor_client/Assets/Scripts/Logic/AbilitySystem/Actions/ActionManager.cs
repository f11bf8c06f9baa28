/*
 * Holds the long-lived actions of one owner and updates them each frame. RunAction performs
 * instant actions on the spot; other actions are attached and added to a set. During Tick, new
 * actions are queued instead and added at the start of the next Tick. Tick updates running
 * actions, then detaches and drops any that are no longer running.
 */
using System.Collections.Generic;
using selritor.sync.controllers.game.actors.role;
using DALRITRO.AbilitySystem.Base;
using DALRITRO.Basic.FixNum;

namespace DALRITRO.AbilitySystem.Actions
{
    /// <summary>
    /// 用于管理Ability的行为
    /// </summary>
    public class ActionManager
    {
        public delegate bool PredicateAction(AbilityAction action);

        /// <summary>
        /// True only while Tick iterates mActions, so RunAction never changes the set during that
        /// enumeration.
        /// </summary>
        private bool mIsAddLocked;


        private HashSet<AbilityAction> mActions =
            new HashSet<AbilityAction>();

        private Queue<AbilityAction> mDelayAddQueue =
            new Queue<AbilityAction>();

        /// <summary>
        /// Stopped actions are collected here during iteration and removed afterwards, for the same
        /// reason.
        /// </summary>
        private HashSet<AbilityAction> mDelayRemove =
            new HashSet<AbilityAction>();

        public ActionManager(LogicRole owner)
        {
            Owner = owner;
        }
        public LogicRole Owner
        {
            get; private set;
        }

        public int Count
        {
            get
            {
                return mActions.Count;
            }
        }
        protected void onActionRemoved(AbilityAction action)
        {
            action.Dettach();
            action.Owner = Owner;
        }

        protected void onActionAdded(AbilityAction action)
        {
            action.Owner = Owner;
            action.Attach();
        }

        /// <summary>
        /// 执行某个行为
        /// </summary>
        /// <param name="action"></param>
        internal T RunAction<T>(T action) where T : AbilityAction
        {
            // Instant actions never enter the set: Owner is set only around Attach and Dettach, so
            // their onPerform runs during this call.
            if (action is InstantAbilityAction)
            {
                action.Owner = Owner;
                action.Attach();
                action.Dettach();
                action.Owner = null;
                return action;
            }
            if (mIsAddLocked)
            {
                //这个时候执行新增操作;
                mDelayAddQueue.Enqueue(action);
            }
            else if (!mActions.Contains(action))
            {
                // Adding an action already in the set does nothing, so an action held here is
                // attached at most once.
                mActions.Add(action);
                onActionAdded(action);
            }
            return action;
        }

        /// <summary>
        /// 在帧update阶段更新所有的ability action
        /// </summary>
        /// <param name="delta"></param>
        internal void Tick(FixNum.Fix delta)
        {
            //首先处理一下新增加的action
            while (mDelayAddQueue.Count > 0)
            {
                // The queue is drained before the lock is set, so RunAction adds these actions
                // directly and they are ticked in this same Tick.
                var action = mDelayAddQueue.Dequeue();
                RunAction(action);
            }

            //加载了一个锁，避免过程中过新增操作导致循环异常
            mIsAddLocked = true;

            //对所有行为进行tick更新操作
            foreach (var action in mActions)
            {
                // An action that stops during its own tick, or had already stopped, is removed in
                // the same Tick.
                if (action.IsRunning)
                {
                    action.Tick(delta);
                }
                //处理完成后对已经执行完成的aciton添加标志，以便后续清理
                if (!action.IsRunning)
                {
                    mDelayRemove.Add(action);
                }
            }

            //对已经执行完成的action进行清理，并且调用结束清理的方法
            foreach (var onetask in mDelayRemove)
            {
                // Removal calls Dettach even on actions that already stopped, so onDettach runs on
                // every removal.
                onActionRemoved(onetask);
                mActions.Remove(onetask);
            }

            mDelayRemove.Clear();

            mIsAddLocked = false;
        }

        /// <summary>
        /// Returns the first match in HashSet order, which is unspecified. Returns null when
        /// nothing matches or the predicate is null, and queued actions are not searched.
        /// </summary>
        public AbilityAction Filter(PredicateAction predicate)
        {
            foreach (var action in mActions)
            {
                if (predicate != null)
                {
                    if (predicate(action))
                    {
                        return action;
                    }
                }
            }
            return null;
        }
    }
}
