/*
 * Represents one battle role in the synchronized logic. The constructor builds its ability system,
 * mover, statistics and auto-attack parts, SessionInited adds a field of view once the session is
 * known, and each logic frame ticks them in a fixed order. Input arrives through SetInput from the
 * turn data handler made in Reset. The property and battle-state hashes come from the ability
 * system.
 */
using UnityEngine;
using DALRITRO.Basic;
using DALRITRO.AbilitySystem.Properties;
using DALRITRO.AbilitySystem.Configs;
using DALRITRO.AbilitySystem;
using DALRITRO.AbilitySystem.Events;
using Assets.Target.App.Game.Battle.Actors.Component;
using Assets.Target.App.Game.Battle.Actors.Role.Logic.Component;
using DALRITRO.Sync.Controllers;
using DALRITRO.Sync.Data;
using Assets.Target.Common.Controllers;
using DALRITRO.Sync.Controllers.Logic;
using DALRITRO.Basic.FixNum;
using Assets.Target.App.Game.Battle.Actors.Logic.Skill.Enum;
using Assets.Plugins.QuadTree;

namespace selritor.sync.controllers.game.actors.role
{
    public class LogicRole : LogicObject
    {
        private PlayerSession m_Session;

        public LogicRole()
        {
            // AbilitySystem is created first because BattleStatisticsComponent subscribes to its
            // Events in its constructor.
            AbilitySystem = new AbilitySystemComponent(this);
            Mover = new LogicSimple2DMoverComponent(this);
            Statistician = new BattleStatisticsComponent(this);
            LogicAutoAttack = new LogicAutoAttackComponent(this);
        }

        /// <summary>
        /// local player
        /// </summary>
        public static LogicRole Self { get; private set; }

        /// <summary>
        /// 装配会话的时候，预查询各个待用资源
        /// </summary>
        public PlayerSession Session
        {
            get { return m_Session; }
            set
            {
                // Assigning the same session again returns early, so the hero config is not
                // queried twice.
                if (m_Session == value) return;
                m_Session = value;
                if (m_Session == null) return;
                AbilitySystem.QueryHeroConfig();
                if (m_Session.HasFlag(PlayerSession.Flag.Self))
                {
                    // Self is only ever assigned, never cleared, so it holds the last role given a
                    // Self session.
                    Self = this;
                }
            }
        }

        public void SessionInited()
        {
            // Requires Session and context to be set. Local robots also get a field of view,
            // though FieldOfViewComponent builds display objects only for Self and Ally.
            if (m_Session.HasFlag(PlayerSession.Flag.Self) || m_Session.HasFlag(PlayerSession.Flag.Ally) || m_Session.HasFlag(PlayerSession.Flag.LocalRobot))
            {
                FieldOfView = new FieldOfViewComponent(this);
            }
            // 若为敌方，向管理器注册自身
            if (m_Session.HasFlag(PlayerSession.Flag.Enemy))
            {
                // Each call adds again, so calling this twice lists the role twice.
                context.LogicObjectMgr.mEnemies.Add(this);
            }
        }

        public string HeroName { get; set; }

        public bool MoveActived { get; private set; }

        public LogicSimple2DMoverComponent Mover { get; set; }

        public BattleStatisticsComponent Statistician { get; set; }

        public FieldOfViewComponent FieldOfView { get; set; }

        public bool isInFieldOfView {
            get;set;
        }
        public LogicAutoAttackComponent LogicAutoAttack { get; set; }


        public override void Reset()
        {
            base.Reset();
            // A new handler is built on every reset. Its constructor registers operation types
            // with Statistician, which throws if they are already registered.
            TurnDataHandler = new LogicRoleTurnDataHandler(this);
            Position = AbilitySystem.InitPosition;
            MoveForward = AbilitySystem.InitForward;
            FaceForward = AbilitySystem.InitForward;
        }

        protected override void OnTickLogicFrame(SyncLogicContext context)
        {
            // Order matters: the mover updates Position before the field of view measures from it,
            // and the field of view rebuilds its list before auto-attack reads it.
            base.OnTickLogicFrame(context);
            AbilitySystem?.TickLogicFrame(context);
            Mover?.TickLogicFrame(context);
            FieldOfView?.TickLogicFrame(context);
            LogicAutoAttack?.TickLogicFrame(context);
        }


        public override int GetTransformHashCode()
        {
            var result = base.GetTransformHashCode();
            return result;
        }

        public override int GetPropertyHashCode()
        {
            int result = 0;
            if (AbilitySystem != null)
            {
                // Zero when there is no ability system; otherwise only its properties' hash.
                result = AbilitySystem.Properties.GetContentHashCode();
            }
            return result;
        }

        public override int GetBattleStateHashCode()
        {
            int result = 0;
            if (AbilitySystem != null)
            {
                result ^=  AbilitySystem.GetContentHashCode();
            }
            return result;
        }

        /// <summary>
        /// 摇杆移动
        /// </summary>
        public void SetInput(bool moveIsActive, FixVec2 moveForward, FixVec2 faceForward)
        {
            // Ignore zero vec.
            if (FixHelper.ToNoneFix(moveForward) == Vector2.zero && FixHelper.ToNoneFix(faceForward) == Vector2.zero) return;

            // Reached only when at least one vector is non-zero. All-zero input has already
            // returned, leaving MoveActived and both directions as they were.
            bool disabled = false;

            // Owner is dead, don't respond.
            if (AbilitySystem.IsOwnerDead)
            {
                disabled = true;
            }

            // Channelling, don't respond.
            if (AbilitySystem.States.HasState(DALRITRO.AbilitySystem.States.StateType.ChannelLock))
            {
                disabled = true;
            }

            if (disabled)
            {
                // Dead or channel-locked roles stop moving but keep their last MoveForward and
                // FaceForward.
                MoveActived = false;
                return;
            }

            MoveActived = moveIsActive;
            if(MoveActived)
            {
                // MoveForward changes only while moving, so it keeps the last movement direction
                // once the stick is released. FaceForward is taken on every accepted call.
                MoveForward = moveForward;
            }
            FaceForward = faceForward;
        }
    }
}
