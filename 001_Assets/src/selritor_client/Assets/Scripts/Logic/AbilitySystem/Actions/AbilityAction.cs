/*
 * Base for ability actions. Attach and Dettach toggle a run flag and then call overridable hooks.
 * Tick adds to the running time and forwards to onTick only while running. Owner and Target are
 * filled in by whoever runs the action, such as ActionManager.
 */
using selritor.sync.controllers.game.actors.role;
using DALRITRO.AbilitySystem.Base;
using DALRITRO.AbilitySystem.Targets;
using DALRITRO.Basic.FixNum;

namespace DALRITRO.AbilitySystem.Actions
{
    /// <summary>
    /// 技能行为
    /// </summary>
    public class AbilityAction : IAbilityRunnable
    {
        /// <summary>
        /// Factories that build fresh actions on demand; the target form is called once for each
        /// selected role.
        /// </summary>
        public delegate AbilityAction ActionCreator();
        public delegate AbilityAction ActionCreatorWithTarget(LogicRole target);

        private FixNum.Fix mRunningTime;

        private RuntimeTarget mTarget = new RuntimeTarget();

        public AbilityAction()
        {
        }
        public LogicRole Owner
        {
            get;
            set;
        }

        public RuntimeTarget Target
        {
            get
            {
                return mTarget;
            }
        }

        public bool IsRunning
        {
            get;
            protected set;
        }

        public FixNum.Fix RunningTime
        {
            get
            {
                return mRunningTime;
            }
        }

        /// <summary>
        /// Running time grows on every Tick, even after the action has stopped running.
        /// </summary>
        public void Tick(FixNum.Fix delta)
        {
            mRunningTime += delta;

            if (IsRunning)
            {
                onTick(delta);
            }
        }
        
        public void Attach()
        {
            IsRunning = true;
            onAttach();
        }

        public void Dettach()
        {
            IsRunning = false;
            onDettach();
        }

        protected virtual void onAttach()
        {
        }

        protected virtual void onDettach()
        {
        }


        protected virtual void onTick(FixNum.Fix delta)
        {
        }
    }
}
