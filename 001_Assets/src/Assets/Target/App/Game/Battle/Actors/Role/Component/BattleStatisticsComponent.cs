/*
 * Keeps per-role battle tallies: deaths, kills split by the cost property of the killing ability,
 * and per-type counts of input state changes. Deaths and kills arrive through the OnUnitDead
 * event. They land on the Statistician of the dead unit and of the killer, which need not be
 * Owner. Only the three kill and death counts enter GetContentHashCode.
 */
using selritor.sync.controllers.game.actors.role;
using DALRITRO.AbilitySystem.Events;
using DALRITRO.Sync.Controllers;
using DALRITRO.Sync.Controllers.Logic;
using DALRITRO.Sync.Data;
using System.Collections.Generic;
using System.Text;

namespace selritor.sync.controllers.game.actors.role
{
    public class BattleStatisticsComponent : ILogicComponent, IContentVarifiable, ISyncLogicProcessor
    {
        public BattleStatisticsComponent(LogicRole owner)
        {
            Owner = owner;
            // The subscription happens here, so Owner.AbilitySystem must already exist when this
            // component is built.
            Owner.AbilitySystem.Events.OnUnitDead += Events_OnUnitDead;
        }

        public LogicRole Owner { get; private set; }

        /// <summary>
        /// 死亡次数
        /// </summary>
        public int DeathCount { get; private set; }

        /// <summary>
        /// 用 攻 击 杀死的敌人的数量
        /// </summary>
        public int AttKillCount { get; private set; }

        /// <summary>
        /// 用 技 能 杀死的敌人的数量
        /// </summary>
        public int SkillKillCount { get; private set; }
        /// <summary>
        /// 操作计数字典
        /// </summary>
        private SortedDictionary<int, int> mOperationCounters = new SortedDictionary<int, int>();
        /// <summary>
        /// SortedDictionary.Add throws on a key already present, so each operation type can be
        /// registered only once. Types never registered are later ignored by
        /// RecordUserOperationIncrease.
        /// </summary>
        public void RegisterUserOperation(int opType)
        {
            mOperationCounters.Add(opType, 0);
        }

        public void RecordUserOperationIncrease(int type)
        {
            if (mOperationCounters.ContainsKey(type))
                mOperationCounters[type]++;
        }

        private void Events_OnUnitDead(LogicRole unit)
        {
            if (unit == null)
                return;
            unit.Statistician.DeathCount++;

            // Without a last hitter ability, only the death is counted and no kill is credited.
            if (unit.AbilitySystem.LastHitterAbility == null)
                return;
            var cfg = unit.AbilitySystem.LastHitterAbility.Config;
            // A Mana cost credits the caster's AttKillCount, a Power cost credits its
            // SkillKillCount, and any other property credits no kill.
            switch (cfg.CostTargetPropery)
            {
                case DALRITRO.AbilitySystem.Properties.PropertyKey.Mana:
                    unit.AbilitySystem.LastHitterAbility.Caster.Statistician.AttKillCount++;
                    break;
                case DALRITRO.AbilitySystem.Properties.PropertyKey.Power:
                    unit.AbilitySystem.LastHitterAbility.Caster.Statistician.SkillKillCount++;
                    break;
                default:
                    break;
            }
        }

        public void TickLogicFrame(SyncLogicContext context)
        {
        }

        public string KDShortDump()
        {
            // Order is attack kills, skill kills, deaths, so counts 2, 1 and 3 give "2.1.3".
            return string.Format("{0}.{1}.{2}", AttKillCount, SkillKillCount, DeathCount);
        }

        public string OperationShortDump()
        {
            bool first = true;
            var builder = new StringBuilder();
            // SortedDictionary enumerates in ascending key order. Counters {2:3, 4:0, 8:1} give
            // "3.0.1", and no registered types give an empty string.
            foreach (var item in mOperationCounters)
            {
                if (first)
                {
                    builder.Append(item.Value);
                    first = false;
                }
                else
                {
                    builder.AppendFormat(".{0}", item.Value);
                }
            }
            return builder.ToString();
        }

        public int GetContentHashCode()
        {
            // int.GetHashCode returns the value itself, so this is a plain XOR of the counts. For
            // example, 1, 2 and 3 give 0.
            int result = 0;
            result ^= DeathCount.GetHashCode();
            result ^= AttKillCount.GetHashCode();
            result ^= SkillKillCount.GetHashCode();
            return result;
        }
    }
}
