/*
 * Instant action that enqueues each given audio name, in order, onto a unit target's
 * PendingStopSoundNames. A repeated name is enqueued again, and nothing happens without a unit
 * target.
 */
namespace DALRITRO.AbilitySystem.Actions.InstantActions
{
    public class ClearSoundAction : InstantAbilityAction
    {
        public string[] AudioNames { get; set; }

        public ClearSoundAction(params string[] audioNames)
        {
            AudioNames = audioNames;
        }
        protected override void onPerform()
        {
            base.onPerform();
            if (this.Target.HasUnitTarget)
            {
                foreach (var audioName in AudioNames)
                {
                    // 目标停止播放语音
                    this.Target.Unit.AbilitySystem.PendingStopSoundNames.Enqueue(audioName);
                }
            }
        }
    }
}
