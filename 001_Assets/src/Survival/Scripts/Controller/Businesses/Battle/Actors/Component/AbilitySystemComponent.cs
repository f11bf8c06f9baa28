/*
 * Holds one role's ability-system state and advances it each logic frame. The constructor builds
 * six managers bound to the owning LogicRole. TickLogicFrame ticks abilities, modifiers and
 * actions in that order, then runs gamePlayerPostTick. That step turns the paint faction under the
 * role into move-speed scaling and into mana, health and power regeneration. Abilities are cast or
 * stopped by trigger type: the name comes first from a per-component override map, then from the
 * hero config that QueryHeroConfig loads. Negative health regeneration that leaves Health at or
 * below MinHealth applies a death modifier and raises the unit-dead event.
 */
using Assets.Target.App.Game.Battle.Configs;
using Assets.Target.App.Game.Battle.Configs.Defines;
using Assets.Target.App.Game.Battle.Configs.Defines.Heros;
using Assets.Target.App.Game.Modules;
using selritor.sync.controllers.game.actors.role;
using com.selritor.moba.entitys;
using DALRITRO.AbilitySystem.Abilities;
using DALRITRO.AbilitySystem.Actions;
using DALRITRO.AbilitySystem.Actions.InstantActions;
using DALRITRO.AbilitySystem.Events;
using DALRITRO.AbilitySystem.Modifiers;
using DALRITRO.AbilitySystem.Properties;
using DALRITRO.AbilitySystem.States;
using DALRITRO.AbilitySystem.Targets;
using DALRITRO.Basic.FixNum;
using DALRITRO.Basic.Logging;
using DALRITRO.Sync.Controllers;
using DALRITRO.Sync.Controllers.Logic;
using DALRITRO.Sync.Data;
using System.Collections.Generic;

namespace Assets.Target.App.Game.Battle.Actors.Component
{
    public class AbilitySystemComponent : ILogicComponent, IContentVarifiable, ISyncLogicProcessor
    {
        /// <summary>
        /// Input slots that resolve to an ability name; None is the zero default.
        /// </summary>
        public enum AbilityTiggerType
        {
            None = 0,

            Attack,
            Sneak,
            Trick,
        }

        public LogicRole Owner { get; private set; }

        public AbilityManager Abilities { get; private set; }
        public ModifierManager Modifiers { get; private set; }
        public PropertyManager Properties { get; private set; }
        public StateManager States { get; private set; }
        public ActionManager Actions { get; private set; }

        public EventManager Events { get; private set; }
        public BattleHeroConfig HeroConfig { get; private set; }
        public RoleAnimState? AnimStateOverride { get; set; }
        /// <summary>
        /// Each getter returns the same queue instance for the component's whole lifetime, so
        /// callers share these queues and enqueue into or drain them directly.
        /// </summary>
        public Queue<string> PendingPlaySoundNames { get { return mPendingPlaySoundNames; } }
        public Queue<string> PendingStopSoundNames { get { return mPendingStopSoundNames; } }
        public Queue<string> PendingShowEffectNames { get { return mPendingShowEffectNames; } }
        public Queue<string> PendingHideEffectNames { get { return mPendingHideEffectNames; } }
        /// <summary>
        /// True while the Dead state is present; both the LastHitterAbility setter and
        /// gamePlayerPostTick branch on it.
        /// </summary>
        public bool IsOwnerDead
        {
            get
            {
                return States.HasState(StateType.Dead);
            }
        }

        private Ability mLastHitterAbility;
        private PaintManagerModule mPaintModule;
        /// <summary>
        /// While the owner is alive, a non-null ability stamps LastHurtTime with its caster's
        /// current logic time, and null is stored without touching the time. While dead, any
        /// assigned value is dropped: the field becomes null and LastHurtTime is reset to zero.
        /// </summary>
        public Ability LastHitterAbility
        {
            get
            {
                return mLastHitterAbility;
            }
            set
            {
                if (!IsOwnerDead)
                {
                    if (value != null)
                    {
                        Properties[PropertyKey.LastHurtTime].Value = value.Caster.context.LogicTime;
                    }
                    mLastHitterAbility = value;
                }
                else
                {
                    mLastHitterAbility = null;
                    Properties[PropertyKey.LastHurtTime].Value = Fix.Zero;
                }

            }
        }

        public FixVec2 InitForward { get; set; }

        public FixVec2 InitPosition { get; set; }

        /// <summary>
        /// Per-trigger ability names that take precedence over the hero config;
        /// ApplyAbilityOverride replaces an entry and ClearAbilityOverride makes that trigger fall
        /// back to the config.
        /// </summary>
        private Dictionary<AbilityTiggerType, string> mAbilityTiggerOverrideMapping
            = new Dictionary<AbilityTiggerType, string>();

        Queue<string> mPendingPlaySoundNames = new Queue<string>();
        Queue<string> mPendingStopSoundNames = new Queue<string>();
        Queue<string> mPendingShowEffectNames = new Queue<string>();
        Queue<string> mPendingHideEffectNames = new Queue<string>();

        /// <summary>
        /// Every manager is bound to the same owner; HeroConfig stays null until QueryHeroConfig
        /// runs.
        /// </summary>
        public AbilitySystemComponent(LogicRole owner)
        {
            Owner = owner;
            Modifiers = new ModifierManager(Owner);
            Abilities = new AbilityManager(Owner);
            Properties = new PropertyManager(Owner);
            States = new StateManager(Owner);
            Actions = new ActionManager(Owner);
            Events = new EventManager(Owner);
        }

        public void QueryHeroConfig()
        {
            // The session's Profession is cast to PlayerDisplay to pick the config.
            HeroConfig = BattleConfigLoader.Instance.GetHeroConfigByDisplay((PlayerDisplay)Owner.Session.Profession);
        }

        /// <summary>
        /// Adds the state hash to the action and modifier counts shifted into higher bits; only the
        /// counts of actions and modifiers contribute, not their contents. Example: state hash 5, 2
        /// actions and 3 modifiers give 5 + 512 + 196608 = 197125.
        /// </summary>
        public int GetContentHashCode()
        {
            int result = 0;
            result += States.GetContentHashCode();
            result += Actions.Count << 8;
            result += Modifiers.Count << 16;
            return result;
        }

        /// <summary>
        /// The post-tick step runs last, so it reads states and properties as changed by this
        /// frame's abilities, modifiers and actions. Each BeginSample is closed by an EndSample
        /// with the same label, innermost first.
        /// </summary>
        public void TickLogicFrame(SyncLogicContext context)
        {
            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.AbilitySystem, "OnTickLogicFrame");
            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.AbilitySystem, "Abilities");
            Abilities.Tick(context.LogicFrameDuration);
            SmartProfiler.Instance.EndSample(SmartProfiler.Category.AbilitySystem, "Abilities");
            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.AbilitySystem, "Modifiers");
            Modifiers.Tick(context.LogicFrameDuration);
            SmartProfiler.Instance.EndSample(SmartProfiler.Category.AbilitySystem, "Modifiers");
            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.AbilitySystem, "Actions");
            Actions.Tick(context.LogicFrameDuration);
            SmartProfiler.Instance.EndSample(SmartProfiler.Category.AbilitySystem, "Actions");
            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.AbilitySystem, "gamePlayerPostTick");
            gamePlayerPostTick(context);
            SmartProfiler.Instance.EndSample(SmartProfiler.Category.AbilitySystem, "gamePlayerPostTick");
            SmartProfiler.Instance.EndSample(SmartProfiler.Category.AbilitySystem, "OnTickLogicFrame");
        }

        /// <summary>
        /// Override map first; otherwise the hero config's name for the trigger, or string.Empty
        /// when no config is loaded.
        /// </summary>
        private string getAbilityNameByTigger(AbilityTiggerType abilityTigger)
        {
            string result;
            if (mAbilityTiggerOverrideMapping.TryGetValue(abilityTigger, out result))
            {
                return result;
            }
            result = string.Empty;

            if (HeroConfig != null)
            {
                result = HeroConfig.GetAbilityNameByTrigger(abilityTigger);
            }
            return result;
        }

        public AbilityCastResult CastAbilityByTigger(AbilityTiggerType abilityTigger, bool checkOnly = false)
        {
            var abilityName = getAbilityNameByTigger(abilityTigger);

            return Abilities.CastByName(abilityName, checkOnly);
        }

        /// <summary>
        /// The name is resolved at call time, so an override applied or cleared after a cast
        /// changes which ability this stops.
        /// </summary>
        public void StopAbilityByTigger(AbilityTiggerType abilityTigger)
        {
            var abilityName = getAbilityNameByTigger(abilityTigger);

            Abilities.StopByName(abilityName);
        }

        public void ApplyAbilityOverride(AbilityTiggerType abilityTigger, string newAbility)
        {
            mAbilityTiggerOverrideMapping[abilityTigger] = newAbility;
        }

        public void ClearAbilityOverride(AbilityTiggerType abilityTigger)
        {
            mAbilityTiggerOverrideMapping.Remove(abilityTigger);
        }

        /// <summary>
        /// Returns One when the paint faction at the owner's position equals the owner's faction,
        /// minus One for any other non-zero faction, and Zero for faction 0 or when no
        /// PaintManagerModule is found. The module is cached once found; while missing it is looked
        /// up again on every call.
        /// </summary>
        public Fix GetFactorFactor()
        {
            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.AbilitySystem, "GetFactorFactor");
            if (mPaintModule == null)
            {
                mPaintModule = DALRITRO.App.Module.FindModule<PaintManagerModule>();
            }
            var result = Fix.Zero;
            if (mPaintModule != null)
            {
                var factionAtWorldPos = mPaintModule.GetWorldPosFaction(Owner.Position);
                if (factionAtWorldPos == Owner.Session.Faction)
                {
                    result = Fix.One;
                }
                else if (factionAtWorldPos != 0)
                {
                    result = -Fix.One;
                }
            }
            SmartProfiler.Instance.EndSample(SmartProfiler.Category.AbilitySystem, "GetFactorFactor");
            return result;
        }

        public void ApplyPropertyByValue(PropertyKey keyToApply, Fix val)
        {
            // Sets OriginalValue; the regen code below scales its paint term from the regen
            // properties' OriginalValue but adds their Value as the base term.
            this.Properties[keyToApply].OriginalValue = val;
        }

        public void ApplyPropertyByConfigKey(PropertyKey keyToApply, string configKey, int level = 1)
        {
            // HeroConfig is dereferenced without a check, so QueryHeroConfig must have run first;
            // an unknown key leaves the property unchanged.
            var config = HeroConfig.GetNamedValueCfg(configKey);
            if (config != null)
            {
                // The configured content is read per level, with level defaulting to 1.
                this.Properties[keyToApply].OriginalValue = config.Content.GetByLevel(level);
            }
        }

        /// <summary>
        /// Applies the death_autohold modifier to the owner through an action, then raises the
        /// unit-dead event.
        /// </summary>
        protected void onOwnerDead()
        {
            var act = new ApplyStateModifierAction(BattleHeroConfigDefault.ModifierNames.death_autohold.ToString());
            act.Target.Type = RuntimeTargetType.Unit;
            act.Target.Unit = this.Owner;
            this.Actions.RunAction(act);
            Events.NotifyUnitDead(Owner);
        }

        private void gamePlayerPostTick(SyncLogicContext context)
        {
            // Dead roles get no speed or regen updates; this return happens inside the caller's
            // outer profiler sample, before any inner sample opens.
            if (IsOwnerDead) return;
            var ownerProps = Owner.AbilitySystem.Properties;
            var factMarkFactor = GetFactorFactor();
            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.AbilitySystem, "MoveSpeed");
            // Own paint while sneaking scales speed up, e.g. a bonus scale of 0.2 gives 1.2. Enemy
            // paint scales it down, e.g. a punishment scale of 0.3 gives 0.7. Neutral ground, or
            // own paint without Sneak, resets the scale to One.
            if (factMarkFactor > Fix.Zero && States.HasState(StateType.Sneak))
            {
                var sneakBonus = Fix.One + ownerProps[PropertyKey.MoveSpeedFactionBonusScale].Value;
                ownerProps[PropertyKey.MoveSpeedFactionScale].Value = sneakBonus;
            }
            else if (factMarkFactor < Fix.Zero)
            {
                var sneakPunishMent = Fix.One - ownerProps[PropertyKey.MoveSpeedFactionPunishmentScale].Value;
                ownerProps[PropertyKey.MoveSpeedFactionScale].Value = sneakPunishMent;
            }
            else
            {
                ownerProps[PropertyKey.MoveSpeedFactionScale].Value = Fix.One;
            }
            SmartProfiler.Instance.EndSample(SmartProfiler.Category.AbilitySystem, "MoveSpeed");

            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.AbilitySystem, "Mana");

            // The paint term is factor × scale × ManaRegen's OriginalValue; with factor -1,
            // punishment scale 0.5 and base regen 4 it is -2.
            var manaRegenByPaint = ownerProps[PropertyKey.ManaRegenFaction];
            if (factMarkFactor > Fix.Zero && States.HasState(StateType.Sneak))
            {
                var manaBonus = ownerProps[PropertyKey.ManaRegenFactionBonusScale];
                manaRegenByPaint.Value = factMarkFactor * manaBonus.Value * ownerProps[PropertyKey.ManaRegen].OriginalValue;
            }
            else if (factMarkFactor < Fix.Zero)
            {
                var manaPunishment = ownerProps[PropertyKey.ManaRegenFactionPunishmentScale];
                manaRegenByPaint.Value = factMarkFactor * manaPunishment.Value * ownerProps[PropertyKey.ManaRegen].OriginalValue;
            }
            else
            {
                manaRegenByPaint.Value = Fix.Zero;
            }
            // Per-frame amount is (ManaRegen.Value + paint term) × frame duration, e.g. (4 - 2) ×
            // 0.1 = 0.2, added to Mana with MinMana and MaxMana as the range-protector keys.
            var manaRegenTotal = (ownerProps[PropertyKey.ManaRegen].Value + manaRegenByPaint.Value) * context.LogicFrameDuration;
            Properties.ApplyModificationWithRangeProtectors(
                PropertyKey.Mana,
                Property.ModifiyOperation.ConstantAdd,
                manaRegenTotal,
                PropertyKey.MinMana,
                PropertyKey.MaxMana);
            SmartProfiler.Instance.EndSample(SmartProfiler.Category.AbilitySystem, "Mana");

            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.AbilitySystem, "Health");
            // Unlike mana and power, the own-paint health bonus depends on not being in
            // FightEngaged rather than on Sneak; enemy paint lowers health regen in either state.
            bool recvHealthModifier = States.HasState(StateType.FightEngaged);

            var healthRegenByPaint = ownerProps[PropertyKey.HealthRegenFaction];
            if (factMarkFactor > Fix.Zero && !recvHealthModifier)
            {
                var hplthBonus = ownerProps[PropertyKey.HealthRegenFactionBonusScale];
                healthRegenByPaint.Value = factMarkFactor * hplthBonus.Value * ownerProps[PropertyKey.HealthRegen].OriginalValue;
            }
            else if (factMarkFactor < Fix.Zero)
            {
                var hplthPunishment = ownerProps[PropertyKey.HealthRegenFactionPunishmentScale];
                healthRegenByPaint.Value = factMarkFactor * hplthPunishment.Value * ownerProps[PropertyKey.HealthRegen].OriginalValue;
            }
            else
            {
                healthRegenByPaint.Value = Fix.Zero;
            }

            var healthRegenTotal = (healthRegenByPaint.Value + ownerProps[PropertyKey.HealthRegen].Value) * context.LogicFrameDuration;

            // Health is added to here only when the total is positive. A negative total is not
            // added to Health by this code; it applies the fight_engaged_autohold modifier and
            // then checks for death. A total of exactly zero does nothing.
            if (healthRegenTotal > Fix.Zero)
            {
                ownerProps.ApplyModificationWithRangeProtectors(
                    PropertyKey.Health,
                    Property.ModifiyOperation.ConstantAdd,
                    healthRegenTotal,
                    PropertyKey.MinHealth,
                    PropertyKey.MaxHealth);
            }
            else if (healthRegenTotal < Fix.Zero)
            {
                var act = new ApplyStateModifierAction(BattleHeroConfigDefault.ModifierNames.fight_engaged_autohold.ToString());
                act.Target.Type = RuntimeTargetType.Unit;
                act.Target.Unit = this.Owner;
                this.Actions.RunAction(act);

                // Death fires when Health is at or below MinHealth and the Dead state is not yet
                // set.
                if (ownerProps[PropertyKey.MinHealth].Value >= ownerProps[PropertyKey.Health].Value
                    && !IsOwnerDead)
                {
                    onOwnerDead();
                }
            }
            SmartProfiler.Instance.EndSample(SmartProfiler.Category.AbilitySystem, "Health");

            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.AbilitySystem, "Power");

            // Same scheme as mana: PowerRegen's OriginalValue feeds the paint term, its Value is
            // the base, and MinPower and MaxPower are the range-protector keys.
            var powerRegenByPaint = ownerProps[PropertyKey.PowerRegenFaction];
            var widePowerRegen = ownerProps[PropertyKey.PowerRegen];
            if (factMarkFactor > Fix.Zero && States.HasState(StateType.Sneak))
            {
                var powerBonus = ownerProps[PropertyKey.PowerRegenFactionBonusScale];
                powerRegenByPaint.Value = factMarkFactor * powerBonus.Value * widePowerRegen.OriginalValue;
            }
            else if (factMarkFactor < Fix.Zero)
            {
                var powerPunishment = ownerProps[PropertyKey.PowerRegenFactionPunishmentScale];
                powerRegenByPaint.Value = factMarkFactor * powerPunishment.Value * widePowerRegen.OriginalValue;
            }
            else
            {
                powerRegenByPaint.Value = Fix.Zero;
            }

            var powerRegenTotal = (powerRegenByPaint.Value + widePowerRegen.Value) * context.LogicFrameDuration;
            ownerProps.ApplyModificationWithRangeProtectors(
                PropertyKey.Power,
                Property.ModifiyOperation.ConstantAdd,
                powerRegenTotal,
                PropertyKey.MinPower,
                PropertyKey.MaxPower);
            SmartProfiler.Instance.EndSample(SmartProfiler.Category.AbilitySystem, "Power");
        }
    }
}
