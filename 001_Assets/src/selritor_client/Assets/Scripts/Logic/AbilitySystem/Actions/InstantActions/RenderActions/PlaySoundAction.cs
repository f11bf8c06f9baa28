/*
 * Queues each audio name, in order, onto the target unit's pending-sound queue when performed;
 * nothing is queued when the target has no unit or the list is empty.
 */
namespace DALRITRO.AbilitySystem.Actions.InstantActions.RenderActions
{
    public class PlaySoundAction : InstantAbilityAction
    {
        private string[] mAudioNames;

        public PlaySoundAction(params string[] audioNames)
        {
            mAudioNames = audioNames;
        }

        protected override void onPerform()
        {
            base.onPerform();
            if (this.Target.HasUnitTarget)
            {
                foreach (var name in mAudioNames)
                {
                    // 目标播放音频, 由渲染端取出
                    this.Target.Unit.AbilitySystem.PendingPlaySoundNames.Enqueue(name);
                }
            }
        }
    }
}
