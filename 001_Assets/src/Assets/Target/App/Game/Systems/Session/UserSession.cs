/*
 * Stores the logged-in player's profile. Reactive properties for nickname, points, score and
 * rainbow let other code subscribe to changes, and reactive dictionaries hold per-map progress and
 * owned roles. The nested record types have internal setters, so only code in this assembly fills
 * them.
 */
using System;
using UniRx;

namespace Assets.Target.App.Game.Systems.Session
{
    public class UserSession
    {
        /// <summary>
        /// Each reactive property starts with an initial value (empty nickname, zero for the
        /// numbers), so a subscriber receives a value as soon as it subscribes.
        /// </summary>
        public UniRx.ReactiveProperty<String> Nickname { get; private set; } = new ReactiveProperty<String>(String.Empty); 

        public Int64 UserID { get; set; }
        public UniRx.ReactiveProperty<Int64> Points { get; private set; } = new ReactiveProperty<long>(0);

        public UniRx.ReactiveProperty<Single> Score { get; private set; } = new ReactiveProperty<Single>(0.0f);
        public UniRx.ReactiveProperty<Single> Rainbow { get; private set; } = new ReactiveProperty<Single>(0.0f);
        public Int32 TutorialStage { get; set; }
        public Int64 Regtime { get; set; }

        public UniRx.ReactiveDictionary<int, UserMap> UserMaps { get; private set; } = new UniRx.ReactiveDictionary<int,UserMap>();

        //角色
        public UniRx.ReactiveDictionary<int, UserRole> UserRoles { get; private set; } = new UniRx.ReactiveDictionary<int, UserRole>();

        /// <summary>
        /// Matches on Roleid rather than on the dictionary key, scanning every value; returns the
        /// first match in enumeration order, or null when none matches.
        /// </summary>
        public UserRole GetUserRole(int roleid)
        {
            foreach (var role in UserRoles.Values)
            {
                if (role.Roleid == roleid)
                {
                    return role;
                }
            }
            return null;
        }

        public class UserMap
        {
            public Int32 Uid { get; internal set; }
            public Int16 Pos { get; internal set; }
            public Int32 Mapid { get; internal set; }
            public Double EndTime { get; internal set; }
            public Single MaxScore { get; internal set; }
            public Single Score { get; internal set; }
        }

        public class UserRole
        {

            public int Id { get; internal set; }

            /// <summary>
            /// 玩家id
            /// </summary>
            public Int32 Uid { get; internal set; }

            /// <summary>
            /// 角色id
            /// </summary>
            public Int32 Roleid { get; internal set; }

            /// <summary>
            /// 攻击力等级
            /// </summary>
            public Int32 AttackLevel { get; internal set; }

            /// <summary>
            /// 生命等级
            /// </summary>
            public Int32 LifeLevel { get; internal set; }

            /// <summary>
            /// 功力等级
            /// </summary>
            public Int32 PowerLevel { get; internal set; }

            /// <summary>
            /// 创建时间
            /// </summary>
            public Double CreateTime { get; internal set; }

            /// <summary>
            /// 更新时间
            /// </summary>
            public Double UpdateTime { get; internal set; }
        }

    }
}
