/*
 * Queues each effect name, in order, onto the target unit's pending-hide queue when performed;
 * nothing is queued when the target has no unit or no names were given.
 */
namespace DALRITRO.AbilitySystem.Actions.InstantActions.RenderActions
{
    public class ClearEffectAction : InstantAbilityAction
    {
        private string[] mEffectNames;

        public ClearEffectAction(params string[] effectNames)
        {
            mEffectNames = effectNames;
        }

        protected override void onPerform()
        {
            base.onPerform();
            if (this.Target.HasUnitTarget)
            {
                foreach (var name in mEffectNames)
                {
                    // 目标停止特效, 由渲染端取出
                    this.Target.Unit.AbilitySystem.PendingHideEffectNames.Enqueue(name);
                }
            }
        }
    }
}
