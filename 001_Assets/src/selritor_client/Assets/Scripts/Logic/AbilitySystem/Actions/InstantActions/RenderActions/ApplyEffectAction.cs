/*
 * Queues each effect name, in order, onto the target unit's pending-show queue when performed; a
 * target without a unit gets nothing, and with no names nothing is queued.
 */
namespace DALRITRO.AbilitySystem.Actions.InstantActions.RenderActions
{
    public class ApplyEffectAction : InstantAbilityAction
    {
        private string[] mEffectNames;

        public ApplyEffectAction(params string[] effectNames)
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
                    // 目标播放特效, 由渲染端取出
                    this.Target.Unit.AbilitySystem.PendingShowEffectNames.Enqueue(name);
                }
            }
        }
    }
}
