/*
 * Base lifecycle for a timed effect. Attach applies the effect once and marks it running. Tick
 * advances elapsed time, reapplies the effect every ThinkInterval and stops it once Duration
 * passes, and Dettach may undo it. Subclasses supply onApply, and a holder drives Tick and removes
 * stopped modifiers.
 */
using selritor.sync.controllers.game.actors.role;
using DALRITRO.AbilitySystem.Base;
using DALRITRO.AbilitySystem.Configs;
using DALRITRO.Basic.FixNum;

namespace DALRITRO.AbilitySystem.Modifiers {
    public class Modifier : IAbilityRunnable {
        #region Public Properties
        public ModifierCfg Config { get; set; }
        public bool IsRunning { get; protected set; }
        public bool IsAttached { get; private set; } = false;
        public LogicRole Owner { get; set; }

        #endregion

        public void Tick( Fix delta ) {
            mRuningTime += delta;
            if(this.Config.ThinkInterval.HasValue)
            {
                var gapTime = mRuningTime - mLastThinkerTiggerTime;
                if(gapTime >= Config.ThinkInterval.Value)
                {
                    // Advancing by the interval instead of setting the trigger to now keeps thinks
                    // on a fixed grid. With interval 1 and ticks of 0.4, it fires at 1.2 and next
                    // at 2.0. A single 2.5 tick fires once now and once more on the next tick.
                    mLastThinkerTiggerTime += Config.ThinkInterval.Value;
                    this.onThinkInterval();
                }
            }

            // A negative Duration never expires by time, while a zero Duration stops the modifier
            // on its first tick.
            if(Config.Duration >= Fix.Zero && mRuningTime >= Config.Duration)
            {
                this.IsRunning = false;
            }
        }

        public void Attach()
        {
            if(!IsAttached)
            {
                this.onAttached();
                this.IsAttached = true;
                this.IsRunning = true;
            }
        }

        public void Dettach() {
            if(IsAttached)
            {
                this.onDettached();
                this.IsAttached = false;
            }
        }

        protected virtual void onAttached()
        {
            this.onApply();
        }

        protected virtual void onThinkInterval() {
            this.onApply();
        }

        protected virtual void onDettached()
        {
            if(Config.UnapplyWhenRemove)
            {
                this.onApply(true);
            }
        }

        protected virtual void onApply(bool reverse = false) { }

        #region Nonpublic Members
        Fix mRuningTime;
        Fix mLastThinkerTiggerTime = Fix.Zero;
        #endregion
    }
}
