/*
 * Stores a role's states as a single combined flag value. It can switch individual flags on or off
 * and test them, and the same value serves as its content hash.
 */
using selritor.sync.controllers.game.actors.role;
using DALRITRO.Sync.Data;

namespace DALRITRO.AbilitySystem.States {
    public class StateManager : IContentVarifiable {
        #region Public Properties

        public LogicRole Owner { get; private set; }

        #endregion

        public StateManager(LogicRole owner)
        {
            this.Owner = owner;
        }

        #region Public Methods

        /// <summary>
        /// 判断属性的值是某个状态
        /// </summary>
        public bool HasState(StateType state)
        {
            return mStateValue.HasFlag(state);
        }

        /// <summary>
        /// 设置某个状态为开
        /// </summary>
        public void setStateOn(StateType state) {
            mStateValue |= state;
        }

        /// <summary>
        /// 设置某个状态为关
        /// </summary>
        public void setStateOff(StateType state) {
            // Clears only the given bits, so switching a flag off twice, or switching off one that
            // is unset, leaves the value unchanged.
            mStateValue &= ~state;
        }

        public int GetContentHashCode() {
            return (int)mStateValue;
        }

        #endregion

        #region Nonpublic Members
        StateType mStateValue;
        #endregion
    }
}
