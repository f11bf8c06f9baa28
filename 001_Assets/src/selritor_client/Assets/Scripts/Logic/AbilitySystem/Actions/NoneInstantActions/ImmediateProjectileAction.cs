/*
 * Resolves an area hit in a single tick. It stops itself, then collects every LogicRole that is
 * strictly closer than the radius to the fixed location and also passes the filter. It notifies
 * the ability once per role, using that location.
 */
using System;
using System.Collections.Generic;
using selritor.sync.controllers.game.actors.role;
using DALRITRO.AbilitySystem.Abilities;
using DALRITRO.Basic.FixNum;

namespace DALRITRO.AbilitySystem.Actions.NoneInstantActions
{
    /// <summary>
    /// 无飞行时间的范围弹道: 第一帧即命中位置半径内所有符合条件的单位, 逐个通知OnProjectileHit后结束
    /// </summary>
    public class ImmediateProjectileAction : AbilityAction
    {
        private Ability mAbility;
        private FixNum.FixVec2 mLocation;
        private FixNum.Fix mRadius;
        private Predicate<LogicRole> mFilter;

        public ImmediateProjectileAction(Ability ability, FixNum.FixVec2 location, FixNum.Fix radius, Predicate<LogicRole> filter)
        {
            mAbility = ability;
            mLocation = location;
            mRadius = radius;
            mFilter = filter;
        }

        protected override void onTick(FixNum.Fix delta)
        {
            base.onTick(delta);
            IsRunning = false;

            List<LogicRole> targets = new List<LogicRole>();
            mAbility.Caster.context.LogicObjectMgr.Filter<LogicRole>((role) =>
            {
                // Distance is checked first, so the filter only runs for roles inside the radius.
                return FixNum.FixHelper.Distance(role.Position, mLocation) < mRadius && mFilter(role);
            }, targets);
            // With no roles found nothing is notified, unlike the linear projectile's empty hit.
            foreach (var target in targets)
            {
                mAbility.NotifyProjectileHit(target, mLocation);
            }
        }
    }
}
