/*
 * The action is built up front, so every run of the delay hands over this same instance.
 */
namespace DALRITRO.AbilitySystem.Actions.NoneInstantActions
{
    /// <summary>
    /// 延时一段时间后, 在自己的ActionManager上执行给定的行为
    /// </summary>
    public class DelayAction : DelayCreateAction
    {
        public DelayAction(FixNum.Fix delay, AbilityAction action)
            : base(delay, () => action)
        {
        }
    }
}
