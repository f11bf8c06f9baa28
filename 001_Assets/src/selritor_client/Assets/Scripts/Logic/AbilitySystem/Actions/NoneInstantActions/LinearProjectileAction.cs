/*
 * Advances the projectile in fixed-point steps each tick, splitting the tick at think boundaries
 * so think notifications and hit checks happen at the exact positions they are due. Position and
 * Forward are public so a render action can follow the flight. mFlyDistance and mThinkTime carry
 * over between ticks, and a hit on a target always wins over reaching the end of the range in the
 * same step.
 */
using System.Collections.Generic;
using selritor.sync.controllers.game.actors.role;
using DALRITRO.AbilitySystem.Abilities;
using DALRITRO.AbilitySystem.Targets;
using DALRITRO.Basic.FixNum;

namespace DALRITRO.AbilitySystem.Actions.NoneInstantActions
{
    /// <summary>
    /// 直线弹道: 从起点朝终点方向匀速飞行, 最多飞行range距离.
    /// 每隔ThinkIterval秒在所在位置通知技能OnProjectileThink;
    /// 碰撞半径内有活着的敌人时命中最近的一个, 通知OnProjectileHit并结束;
    /// 飞满距离仍未命中时, 以空目标通知OnProjectileHit并结束.
    /// </summary>
    public class LinearProjectileAction : AbilityAction
    {
        private Ability mAbility;
        private FixNum.FixVec2 mForward;
        private FixNum.Fix mSpeed;
        private FixNum.Fix mRange;
        private FixNum.Fix mFlyDistance;
        private FixNum.Fix mThinkTime;
        private List<LogicRole> mHitCandidates = new List<LogicRole>();

        public LinearProjectileAction(Ability ability, FixNum.FixVec2 from, FixNum.FixVec2 to, FixNum.Fix speed, FixNum.Fix range)
        {
            mAbility = ability;
            Position = from;
            // The direction is fixed at construction; the projectile never turns.
            mForward = FixNum.FixHelper.CalcForward(from, to);
            mSpeed = speed;
            mRange = range;
        }

        /// <summary>
        /// 检测间隔(秒), 不大于0时每帧检测一次
        /// </summary>
        public FixNum.Fix ThinkIterval { get; set; }

        /// <summary>
        /// 碰撞半径
        /// </summary>
        public FixNum.Fix Radius { get; set; }

        public FixNum.FixVec2 Position { get; private set; }

        public FixNum.FixVec2 Forward
        {
            get
            {
                return mForward;
            }
        }

        protected override void onTick(FixNum.Fix delta)
        {
            base.onTick(delta);

            // 一帧内按检测间隔分段飞行, 每段结束时检测
            FixNum.Fix remaining = delta;
            // Stops early if a hit or the range end ends the action mid-tick, leaving the rest of
            // the delta unused.
            while (IsRunning && remaining > FixNum.Fix.Zero)
            {
                FixNum.Fix step = remaining;
                // Example: interval 0.1, think time 0.05 and delta 0.12 give a 0.05 step that
                // triggers a think, then a 0.07 step with none.
                if (ThinkIterval > FixNum.Fix.Zero && ThinkIterval - mThinkTime < step)
                {
                    step = ThinkIterval - mThinkTime;
                }
                remaining -= step;
                mThinkTime += step;

                FixNum.Fix distance = mSpeed * step;
                bool reachedEnd = false;
                // Example: with 9 of range 10 flown at speed 20, a 0.1 step would add 2, so it is
                // cut to 1 and marks the end.
                if (mFlyDistance + distance >= mRange)
                {
                    distance = mRange - mFlyDistance;
                    reachedEnd = true;
                }
                mFlyDistance += distance;
                Position += mForward * distance;

                // With ThinkIterval at or below zero this always holds, so a think comes once per
                // tick.
                if (mThinkTime >= ThinkIterval)
                {
                    mThinkTime = FixNum.Fix.Zero;
                    mAbility.NotifyProjectileThink(Position);
                }

                // Hits are checked after every step, not only at think points.
                LogicRole target = findHitTarget();
                if (target != null)
                {
                    IsRunning = false;
                    mAbility.NotifyProjectileHit(target, Position);
                }
                else if (reachedEnd)
                {
                    IsRunning = false;
                    mAbility.NotifyProjectileHit(null, Position);
                }
            }
        }

        private LogicRole findHitTarget()
        {
            LogicRole caster = mAbility.Caster;
            FixNum.FixVec2 position = Position;
            mHitCandidates.Clear();
            caster.context.LogicObjectMgr.Filter<LogicRole>((role) =>
            {
                // Only living enemies of the caster strictly within Radius count.
                return TargetSelectHelper.IsMatch(ExcludeType.Dead, caster, role)
                    && TargetSelectHelper.IsMatch(TeamType.Enemy, caster, role)
                    && FixNum.FixHelper.Distance(role.Position, position) < Radius;
            }, mHitCandidates);

            // 候选按对象ID有序, 距离相同取ID小的, 各端结果一致
            LogicRole nearest = null;
            FixNum.Fix nearestDistance = FixNum.Fix.Zero;
            foreach (var role in mHitCandidates)
            {
                FixNum.Fix distance = FixNum.FixHelper.Distance(role.Position, position);
                // The strict comparison keeps the earlier candidate when distances tie.
                if (nearest == null || distance < nearestDistance)
                {
                    nearest = role;
                    nearestDistance = distance;
                }
            }
            return nearest;
        }
    }
}
