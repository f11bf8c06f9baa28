/*
 * Each tick compares RunningTime with the delay. Once it is reached, the action stops itself and
 * only then calls the creator, passing the new action to the owner's action manager. A delay of
 * zero fires on the first tick.
 */
using DALRITRO.Basic.FixNum;

namespace DALRITRO.AbilitySystem.Actions.NoneInstantActions
{
    /// <summary>
    /// 延时一段时间后才创建行为(取那时的位置等), 在自己的ActionManager上执行
    /// </summary>
    public class DelayCreateAction : AbilityAction
    {
        private FixNum.Fix mDelay;
        private ActionCreator mCreator;

        public DelayCreateAction(FixNum.Fix delay, ActionCreator creator)
        {
            mDelay = delay;
            mCreator = creator;
        }

        protected override void onTick(FixNum.Fix delta)
        {
            base.onTick(delta);
            if (RunningTime >= mDelay)
            {
                IsRunning = false;
                Owner.AbilitySystem.Actions.RunAction(mCreator());
            }
        }
    }
}
