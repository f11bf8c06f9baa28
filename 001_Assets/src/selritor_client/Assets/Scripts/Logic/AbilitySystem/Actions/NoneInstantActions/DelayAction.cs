using DALRITRO.Basic.FixNum;

namespace DALRITRO.AbilitySystem.Actions.NoneInstantActions
{
    /// <summary>
    /// 延时一段时间后, 在自己的ActionManager上执行给定的行为
    /// </summary>
    public class DelayAction : AbilityAction
    {
        private FixNum.Fix mDelay;
        private AbilityAction mAction;

        public DelayAction(FixNum.Fix delay, AbilityAction action)
        {
            mDelay = delay;
            mAction = action;
        }

        protected override void onTick(FixNum.Fix delta)
        {
            base.onTick(delta);
            if (RunningTime >= mDelay)
            {
                IsRunning = false;
                Owner.AbilitySystem.Actions.RunAction(mAction);
            }
        }
    }
}
