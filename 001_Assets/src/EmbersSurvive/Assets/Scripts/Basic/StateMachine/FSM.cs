/*
 * A finite state machine that creates at most one state object per state type, caches it, and
 * switches only between those cached objects. Switch asks the current state's SwitchCheck for
 * permission, and the State setter then runs the exit and enter callbacks. After that, the
 * post-switch hook raises StateChangedEvent. Subclasses can hook in when a state is created and
 * before and after each switch.
 */
using System;
using System.Collections.Generic;
using DALRITRO.Basic.Logging;

namespace DALRITRO.Basic.StateMachine
{
    public class FSM<BASE_STATE> where BASE_STATE : IFSMState, new()
    {
        public delegate void StateChangedListener(BASE_STATE oldState, BASE_STATE newState);

        public event StateChangedListener StateChangedEvent;

        public FSM(bool switchEvenOnSameState = true)
        {
            mSwitchEvenOnSameState = switchEvenOnSameState;
        }

        #region Public Props
        public BASE_STATE State
        {
            get { return mState; }
            protected set
            {
                // With switchEvenOnSameState false, assigning null or a state equal to the current
                // one is ignored instead of re-running exit and enter.
                if (mSwitchEvenOnSameState || (value != null && !(value.Equals(mState))))
                {
                    // The order matters: first the pre-switch hook, then the old state's OnExit
                    // with the new state, the assignment, the new state's OnEnter with the old
                    // state, and finally the post-switch hook.
                    onPreSwitchState(mState, value);
                    var oldState = mState;
                    // On the very first switch there is no previous state, so OnExit is skipped.
                    if (mState != null)
                    {
                        mState.OnExit(value);
                    }
                    mState = value;
                    mState.OnEnter(oldState);
                    onPostSwitchState(oldState, mState);
                }
            }
        }

        public string StateName
        {
            get { return mState == null ? "NULL" : mState.GetType().Name; }
        }
        #endregion

        #region Protected Virtual Member
        protected virtual void onPostCreateState(BASE_STATE newState) { }
        protected virtual void onPreSwitchState(BASE_STATE oldState, BASE_STATE newState) { }
        /// <summary>
        /// An override that does not call this base method stops StateChangedEvent from firing.
        /// </summary>
        protected virtual void onPostSwitchState(BASE_STATE oldState, BASE_STATE newState)
        {
            if (StateChangedEvent != null)
            {
                StateChangedEvent(oldState, newState);
            }
        }
        #endregion

        #region Switch Methods, Query Methods
        public bool IsCachedState(BASE_STATE state)
        {
            return mCachedState.Contains(state);
        }

        /// <summary>
        /// Creates the state the first time type STATE is requested and returns that same instance
        /// on every later call; onPostCreateState runs before the instance is cached.
        /// </summary>
        public BASE_STATE EnsureGetState<STATE>() where STATE : BASE_STATE, new ()
        {
            var type = typeof(STATE);
            BASE_STATE _val = default(BASE_STATE);
            if (!mCachedTypeStateMapping.TryGetValue(type, out _val))
            {
                _val = new STATE();
                onPostCreateState(_val);
                mCachedTypeStateMapping.Add(type, _val);
                mCachedState.Add(_val);
            }
            return _val;
        }

        public bool Switch<S>() where S : BASE_STATE, new()
        {
            var newGen = EnsureGetState<S>();
            // The first switch bypasses SwitchCheck because there is no current state to ask.
            if(State == null)
            {
                State = newGen;
                return true;
            }
            bool res = State.SwitchCheck(newGen);
            if (res)
            {
                State = newGen;
            }
            return res;
        }

        public bool Switch(BASE_STATE newState)
        {
            // Only instances produced earlier by EnsureGetState are accepted; any other object is
            // logged and refused with false.
            if(!IsCachedState(newState))
            {
                SCLogger.LogError("Switc to [{0}] with not preregistered", newState);
                return false;
            }
            if(State == null)
            {
                State = newState;
                return true;
            }
            bool res = State.SwitchCheck(newState);
            if (res)
            {
                State = newState;
            }
            return res;
        }

        public bool IsState<S>() where S : BASE_STATE, new()
        {
            if (this.State == null)
            {
                return false;
            }
            // Querying a type that was never used still creates and caches its state.
            var querity = EnsureGetState<S>();
            return querity.Equals(State);
        }
        #endregion

        #region private member
        private bool mSwitchEvenOnSameState;
        private BASE_STATE mState;
        private Dictionary<Type, BASE_STATE> mCachedTypeStateMapping = new Dictionary<Type, BASE_STATE>();
        private HashSet<BASE_STATE> mCachedState = new HashSet<BASE_STATE>();
        #endregion
    }
}
