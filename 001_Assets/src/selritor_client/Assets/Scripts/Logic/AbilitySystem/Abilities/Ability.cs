/*
 * Runs one configured ability for a caster as a fixed-point state machine. A Cast call checks
 * death, cooldown, state, cost and range, then moves from None through Cast, Phase, Channel and
 * Spell back to None, each stage lasting the time the config gives for the current level. Every
 * state change ticks the new state at once with zero time, so stages whose time is zero chain
 * through in a single call. Cost is paid when Channel starts and cooldown counts from Phase entry.
 * Each transition invokes the matching handler in Config.EventHandlers when one is set, and Stop
 * or a recast during Spell divert into interrupt states that settle at once.
 */
using System;
using selritor.sync.controllers.game.actors.role;
using DALRITRO.AbilitySystem.Configs;
using DALRITRO.AbilitySystem.Targets;
using DALRITRO.Basic.FixNum;
using DALRITRO.AbilitySystem.Properties;

namespace DALRITRO.AbilitySystem.Abilities
{
    public class Ability
    {
        /// <summary>
        /// The three interrupted states are transient: changeState ticks them immediately and
        /// tickState replaces each one, so none is left as the state after a call returns.
        /// </summary>
        enum State
        {
            None,               // 啥都不干的状态/闲置状态
            Cast,               // 瞬间进入 下一个状态为 预备或者引导
            Phase,              // 预备状态/起跳状态
            Channel,            // 引导状态/跳跃中状态，引导时长结束后 产生技能行为效果 跳跃技能 到达之后 引爆地雷 产生效果
            Spell,              // 尾摇状态 可以取消
            PhaseInterrupted,   // 中断 瞬间进入 下一个状态为 闲置等待cd
            ChannelInterrupted, // 中断 瞬间进入 下一个状态为 闲置等待cd
            ComboInterrupted,   // 中断 瞬间进入 下一个状态为 预备
        }

        public AbilityCfg Config { get; set; }
        public LogicRole Caster { get; set; }

        /// <summary>
        /// Time spent in the current state; onEnterState resets it to zero and tickState adds each
        /// delta.
        /// </summary>
        private FixNum.Fix mCurStateTime;
        /// <summary>
        /// Logic time at which Phase was last entered; castCheck measures the cooldown from it.
        /// </summary>
        private FixNum.Fix mLastCastTime;
        /// <summary>
        /// Level passed to every Config lookup (cost, stage times, cooldown, range); starts at 1.
        /// </summary>
        private int mLevel = 1;
        /// <summary>
        /// Starts at None, the enum's first value.
        /// </summary>
        private State mState;
        /// <summary>
        /// Single target record, overwritten by each Cast overload after its checks pass, so
        /// handlers read the most recent target.
        /// </summary>
        private RuntimeTarget mTarget = new RuntimeTarget();

        public Ability()
        {
        }

        public int Level
        {
            get
            {
                return mLevel;
            }
            set
            {
                mLevel = value;
            }
        }

        public RuntimeTarget Target
        {
            get
            {
                return mTarget;
            }
        }

        /// <summary>
        /// Cost for the current level plus the caster's ArmorTrickPowerCostBonus, added only when
        /// the cost is paid from Power. A base of 20 with a bonus of 5 gives 25, while a Mana cost
        /// stays 20. castCheck compares this value and OnChannelStart deducts it.
        /// </summary>
        public FixNum.Fix GetCost()
        {
            // 先计算基本消耗
            FixNum.Fix cost = Config.GetCost(Level);

            // 根据消耗属性不同，进行额外的加成
            var abilitySystem = Caster.AbilitySystem;
            FixNum.Fix abilitySystemCostBonus = FixNum.Fix.Zero;
            switch (Config.CostTargetPropery)
            {
                case PropertyKey.Power: 
                    {
                        abilitySystemCostBonus = abilitySystem.Properties[PropertyKey.ArmorTrickPowerCostBonus].Value;
                    }
                    break;
            }
            var finalCost = cost + abilitySystemCostBonus;

            return finalCost;
        }

        /// <summary>
        /// Does nothing when the state is unchanged. Otherwise it exits the old state, enters the
        /// new one and, by default, ticks it with zero delta, which can recurse through further
        /// changeState calls. The interrupt states pass withTick false when they return to None or
        /// Cast, so the chain stops there.
        /// </summary>
        private void changeState(State newState, bool withTick = true)
        {
            // 切换状态
            if (mState != newState)
            {
                onExitState(mState, newState);
                mState = newState;
                onEnterState(mState);
                if (withTick)
                {
                    tickState(FixNum.Fix.Zero);
                }
            }
        }

        /// <summary>
        /// Resets the state timer and fires the entry hooks. Phase stamps the cooldown start,
        /// Channel runs OnChannelStart (which pays the cost) and Spell runs OnSpellStart.
        /// </summary>
        private void onEnterState(State state)
        {
            // 切换状态时，将当前状态的时间清0
            mCurStateTime = FixNum.Fix.Zero;

            switch (state)
            {
                case State.None: break;
                case State.Cast: break;
                case State.Phase: mLastCastTime = Caster.context.LogicTime; break;
                case State.Channel: OnChannelStart(); break;
                case State.Spell: OnSpellStart(); break;
                case State.PhaseInterrupted: break;
                case State.ChannelInterrupted: break;
            }
        }

        /// <summary>
        /// The exit hook depends on both the old and the new state. Leaving Phase fires only when
        /// it is interrupted. Leaving Channel or Spell reports whether it was interrupted, and a
        /// Spell exit counts as interrupted only for a combo recast. Leaving None, Cast or any
        /// interrupt state fires nothing.
        /// </summary>
        private void onExitState(State state, State newState)
        {
            switch (state)
            {
                case State.Phase:
                    {
                        if (newState == State.PhaseInterrupted)
                        {
                            OnAbilityPhaseInterrupted();
                        }
                    }
                    break;
                case State.Channel:
                    {
                        if (newState == State.ChannelInterrupted)
                        {
                            OnChannelFinish(true);
                        }
                        else
                        {
                            OnChannelFinish(false);
                        }
                    }
                    break;
                case State.Spell:
                    {
                        if (newState == State.ComboInterrupted)
                        {
                            OnSpellFinish(true);
                        }
                        else
                        {
                            OnSpellFinish(false);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// 帧Tick方法
        /// </summary>
        /// <param name="delta"></param>
        public void Tick(FixNum.Fix delta)
        {
            tickState(delta);
        }

        /// <summary>
        /// Adds delta to the state timer, then decides whether the current stage is over. With
        /// phase 0.3, channel 0 and spell 0.5: Cast moves to Phase at once. Once the ticks add up
        /// to 0.3, Phase moves to Channel, which pays the cost and passes straight to Spell. 0.5
        /// later Spell returns to None.
        /// </summary>
        private void tickState(FixNum.Fix delta)
        {
            // 第一步，将dTime加到当前技能状态计时器
            mCurStateTime += delta;

            switch (mState)
            {
                case State.None:
                    {
                        // 起始状态，啥都不干
                    }
                    break;
                // When OnAbilityPhaseStart returns false, the ability goes to PhaseInterrupted
                // without ever entering Phase, so no cooldown is stamped, no cost is paid and no
                // finish hook fires.
                case State.Cast:
                    {
                        // 第二步，启动前摇，检查通过下一个状态就是 Precast 状态
                        bool checkResult = OnAbilityPhaseStart();
                        if (checkResult)
                        {
                            changeState(State.Phase);
                        }
                        else
                        {
                            // 中断状态下，立刻设置为无状态，开始计时
                            changeState(State.PhaseInterrupted);
                        }
                    }
                    break;
                case State.Phase:
                    {
                        // 第三步，处理前摇状态，如果前摇状态 超时了 那就说明没有被中断
                        // 如果前摇时间未超时
                        FixNum.Fix precastTime = Config.GetPhaseTime(Level);
                        // A zero time skips the stage within the same tick, and the >= test ends a
                        // stage on the tick that reaches its time exactly; Channel and Spell below
                        // follow the same rule.
                        if (precastTime == FixNum.Fix.Zero || mCurStateTime >= precastTime)
                        {
                            changeState(State.Channel);
                        }
                    }
                    break;
                case State.Channel:
                    {
                        // 处理技能释放，主要目的是处理技能释放的结果
                        FixNum.Fix castTime = Config.GetChannelTime(Level);
                        if (castTime == FixNum.Fix.Zero || mCurStateTime >= castTime)
                        {
                            changeState(State.Spell);
                        }
                    }
                    break;
                case State.Spell:
                    {
                        // 第四步，处理后摇状态
                        FixNum.Fix endTime = Config.GetSpellTime(Level);
                        if (endTime == FixNum.Fix.Zero || mCurStateTime >= endTime)
                        {
                            changeState(State.None);
                        }
                    }
                    break;
                // Interrupt states drop to None without another tick, leaving the ability idle and
                // castable again once cooldown allows.
                case State.PhaseInterrupted:
                    {
                        changeState(State.None, false);
                    }
                    break;
                case State.ChannelInterrupted:
                    {
                        changeState(State.None, false);
                    }
                    break;
                case State.ComboInterrupted:
                    {
                        // A combo recast restarts at Cast without ticking, so Cast is left as the
                        // state and Phase begins on the next Tick instead of inside the Cast call.
                        changeState(State.Cast, false);
                    }
                    break;
            }
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure is returned: dead caster, cooldown,
        /// state, then cost. Cooldown uses &lt;=, so with the last cast at 10 and a cooldown of 3,
        /// a cast at 13 fails and any later one passes. Only None and Spell accept a cast, and
        /// Spell allows a combo recast. Cost is compared with the caster's current value of
        /// Config.CostTargetPropery.
        /// </summary>
        private AbilityCastResult castCheck()
        {
            if (Caster.AbilitySystem.IsOwnerDead)
            {
                return AbilityCastResult.CasterDied;
            }

            FixNum.Fix gametime = Caster.context.LogicTime;
            FixNum.Fix cooldown = Config.GetCooldown(Level);
            if (gametime - mLastCastTime <= cooldown)
            {
                return AbilityCastResult.NotCooldown;
            }

            if (mState != State.None &&
                mState != State.Spell)
            {
                return AbilityCastResult.StateError;
            }

            FixNum.Fix cost = GetCost();
            if (Caster.AbilitySystem.Properties[Config.CostTargetPropery].Value < cost)
            {
                return AbilityCastResult.NoEnoughPoint;
            }

            return AbilityCastResult.OK;
        }

        /// <summary>
        /// Records a unit target; range is checked against that unit's position at this moment.
        /// </summary>
        public AbilityCastResult Cast(LogicRole target)
        {
            var castCheckResult = castCheck();
            if (castCheckResult != AbilityCastResult.OK)
            {
                return castCheckResult;
            }

            Target.Type = RuntimeTargetType.Unit;
            Target.Location = null;
            Target.Unit = target;
            return processCast(target.Position);
        }
        /// <summary>
        /// Records a ground location as the target; range is measured to that point.
        /// </summary>
        public AbilityCastResult Cast(FixNum.FixVec2 targetLocation)
        {
            var castCheckResult = castCheck();
            if (castCheckResult != AbilityCastResult.OK)
            {
                return castCheckResult;
            }

            Target.Type = RuntimeTargetType.Location;
            Target.Location = targetLocation;
            Target.Unit = null;
            return processCast(Target.Location.Value);
        }
        /// <summary>
        /// Untargeted cast with no range check. When checkOnly is true it returns castCheck's
        /// result and changes nothing, not even the stored target.
        /// </summary>
        public AbilityCastResult Cast(bool checkOnly = false)
        {
            var castCheckResult = castCheck();
            if (checkOnly) return castCheckResult;
            if (castCheckResult != AbilityCastResult.OK)
            {
                return castCheckResult;
            }

            Target.Type = RuntimeTargetType.None;
            Target.Location = null;
            Target.Unit = null;
            return processCast(null);
        }

        /// <summary>
        /// 此方法 只能主动调用，被动相关的 内部调用OnSpellStart OnChannelStart OnSpellFinish OnChannelFinish OnAbilityPhaseInterrupted
        /// 主动技能状态的切换
        /// </summary>
        /// <param name="targetLocation"></param>
        private AbilityCastResult processCast(FixNum.FixVec2? targetLocation)
        {
            // Range uses >=, so a target exactly at cast range is rejected: range 5 at distance 5
            // gives OutOfRange.
            if(targetLocation .HasValue)
            {
                FixNum.Fix dis = FixNum.FixHelper.Distance(targetLocation.Value, Caster.Position);
                FixNum.Fix castRange = Config.GetCastRange(Level);

                if (dis >= castRange)
                {
                    return AbilityCastResult.OutOfRange;
                }
            }

            // OK is returned once the state change starts, even if the phase-start handler then
            // turns the cast away inside changeState.
            switch (mState)
            {
                case State.None:
                    {
                        changeState(State.Cast);
                    }
                    break;

                case State.Spell:
                    {
                        // Recasting during Spell ends the spell as a combo (OnSpellFinish with
                        // true) and then restarts at Cast.
                        changeState(State.ComboInterrupted);
                    }
                    break;
                default:
                    {
                        return AbilityCastResult.StateError;
                    }
            }
            return AbilityCastResult.OK;
        }

        /// <summary>
        /// Phase is always interrupted, Channel only when the config has ChannelStopable, and other
        /// states are left alone. Returns true when the state moved; because interrupt states fall
        /// straight to None, a successful stop leaves the ability idle. Stopping in Phase fires the
        /// phase-interrupted and finish(true) hooks before any cost is paid. Stopping in Channel
        /// fires channel finish and finish(true) after the cost was paid.
        /// </summary>
        public bool Stop()
        {
            var mine = mState;

            switch (mState)
            {
                case State.Phase:
                    {
                        // 前摇中打断技能
                        changeState(State.PhaseInterrupted);
                    }
                    break;
                case State.Channel:
                    {
                        if (Config.Behavior.HasFlag(AbilityBehavior.ChannelStopable))
                        {
                            changeState(State.ChannelInterrupted);
                        }
                    }
                    break;
            }
            return mine != mState;
        }
        /// <summary>
        /// These forwarders let projectile code raise this ability's projectile hooks from outside.
        /// </summary>
        public void NotifyProjectileThink(FixNum.FixVec2 location)
        {
            OnProjectileThink(location);
        }
        public void NotifyProjectileHit(LogicRole target, FixNum.FixVec2 location)
        {
            OnProjectileHit(target, location);
        }

        /// <summary>
        /// With no handler configured, the phase start is allowed.
        /// </summary>
        protected virtual bool OnAbilityPhaseStart()
        {
            if (Config.EventHandlers.OnAbilityPhaseStart == null)
            {
                return true;
            }
            else
            {
                return Config.EventHandlers.OnAbilityPhaseStart.Invoke(this);
            }
        }

        /// <summary>
        /// An interrupted Phase also reports the whole ability finished, with interrupted true.
        /// </summary>
        protected virtual void OnAbilityPhaseInterrupted()
        {
            if (Config.EventHandlers.OnAbilityPhaseInterrupted != null)
            {
                Config.EventHandlers.OnAbilityPhaseInterrupted.Invoke(this);
            }

            OnAbilityFinish(true);
        }

        /// <summary>
        /// The cost is paid here, on Channel entry, so an ability stopped during Phase costs
        /// nothing.
        /// </summary>
        protected virtual void OnChannelStart()
        {
            // 技能开始的消耗
            FixNum.Fix cost = GetCost();
            Caster.AbilitySystem.Properties.ApplyModification(Config.CostTargetPropery, Property.ModifiyOperation.ConstantSub, cost);

            if (Config.EventHandlers.OnChannelStart != null)
            {
                Config.EventHandlers.OnChannelStart.Invoke(this);
            }
        }

        /// <summary>
        /// A channel that completes normally does not report the ability finished; that happens
        /// when Spell ends.
        /// </summary>
        protected virtual void OnChannelFinish(bool interrupted)
        {
            if (Config.EventHandlers.OnChannelFinish != null)
            {
                Config.EventHandlers.OnChannelFinish.Invoke(this, interrupted);
            }
            if (interrupted)
            {
                OnAbilityFinish(true);
            }
        }

        protected virtual void OnSpellStart()
        {
            if (Config.EventHandlers.OnSpellStart != null)
            {
                Config.EventHandlers.OnSpellStart.Invoke(this);
            }
        }

        /// <summary>
        /// Every Spell exit, combo or natural, reports the ability finished with interrupted false;
        /// the combo flag reaches only the Spell handler.
        /// </summary>
        protected virtual void OnSpellFinish(bool isComboInterrupted)
        {
            if (Config.EventHandlers.OnSpellFinish != null)
            {
                Config.EventHandlers.OnSpellFinish.Invoke(this, isComboInterrupted);
            }
            OnAbilityFinish(false);
        }

        protected virtual void OnAbilityFinish(bool interrupted)
        {
            if (Config.EventHandlers.OnAbilityFinish != null)
            {
                Config.EventHandlers.OnAbilityFinish.Invoke(this, interrupted);
            }
        }
        protected virtual void OnProjectileThink(FixNum.FixVec2 location)
        {
            if (Config.EventHandlers.OnProjectileThink != null)
            {
                Config.EventHandlers.OnProjectileThink.Invoke(this, location);
            }
        }

        /// <summary>
        /// A hit target records this ability as its last hitter before the handler runs; a null
        /// target skips that step.
        /// </summary>
        protected virtual void OnProjectileHit(LogicRole target, FixNum.FixVec2 location)
        {
            if (target != null)
            {
                target.AbilitySystem.LastHitterAbility = this;
            }
            if (Config.EventHandlers.OnProjectileHit != null)
            {
                Config.EventHandlers.OnProjectileHit.Invoke(this, target, location);
            }
        }
    }
}
