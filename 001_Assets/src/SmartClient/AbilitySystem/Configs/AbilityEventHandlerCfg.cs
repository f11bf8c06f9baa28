/*
 * Holds optional callbacks for the stages of an ability's use: phase start and interruption,
 * channel, spell, finish and projectile events. Each is typed by its own delegate and kept in a
 * settable property that stays null until it is assigned.
 */
using selritor.sync.controllers.game.actors.role;
using DALRITRO.AbilitySystem.Abilities;
using DALRITRO.AbilitySystem.Targets;
using DALRITRO.Basic.FixNum;

namespace DALRITRO.AbilitySystem.Configs {
    public class AbilityEventHandlerCfg {
        // Public types.
        public delegate bool AbilityPhaseStartEventHandler(Ability ability);

        /// <summary>
        /// Every handler receives the Ability; of these, only the phase start handler returns a
        /// value, a bool.
        /// </summary>
        public delegate void AbilityPhaseInterruptedEventHandler(Ability ability);

        public delegate void ChannelStartEventHandler(Ability ability);

        public delegate void ChannelFinishEventHandler(Ability ability, bool interrupted);

        public delegate void SpellStartEventHandler(Ability ability);

        /// <summary>
        /// Spell finish reports a combo interruption flag, while channel finish and ability finish
        /// report a plain interrupted flag.
        /// </summary>
        public delegate void SpellFinishEventHandler(Ability ability, bool isComboInterrupted);

        public delegate void AbilityFinishEventHandler(Ability ability, bool interrupted);

        /// <summary>
        /// Projectile handlers get a location, and the hit handler also gets the role that was hit.
        /// </summary>
        public delegate void ProjectileThinkEventHandler(Ability ability, FixVec2 location);

        public delegate void ProjectileHitEventHandler(Ability ability, LogicRole target, FixVec2 location);

        // Public constructor.

        public AbilityEventHandlerCfg() {
        }

        // Public properties.
        public AbilityPhaseStartEventHandler OnAbilityPhaseStart { get; set; }

        public AbilityPhaseInterruptedEventHandler OnAbilityPhaseInterrupted { get; set; }

        public ChannelStartEventHandler OnChannelStart { get; set; }

        public ChannelFinishEventHandler OnChannelFinish { get; set; }

        public SpellStartEventHandler OnSpellStart { get; set; }

        public SpellFinishEventHandler OnSpellFinish { get; set; }

        public AbilityFinishEventHandler OnAbilityFinish { get; set; }

        public ProjectileThinkEventHandler OnProjectileThink { get; set; }

        public ProjectileHitEventHandler OnProjectileHit { get; set; }
    }
}
