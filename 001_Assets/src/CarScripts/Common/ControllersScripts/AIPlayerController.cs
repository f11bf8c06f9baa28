/*
 * Provides AI movement and targeting helpers through a lazily created singleton. When the map tile
 * under a role is blocked, the movement helpers sort the nine offsets in TileAround8 by closeness
 * to the role's facing and return the first offset whose destination tile is open. The range
 * helpers filter logic objects by distance from a role, with optional match and sort delegates.
 * The faction helpers query PaintManagerModule, which is looked up once and cached until Reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using selritor.sync.controllers.game.actors.role;
using DALRITRO.App;
using DALRITRO.Basic.BundleResource;
using DALRITRO.Basic.FixNum;
using DALRITRO.Sync.Data;
using DALRITRO.View;
using Assets.Target.Common.Controllers.Joystick;
using Assets.Target.App.Game.Modules;
using UnityEngine;

namespace Assets.Target.Common.Controllers
{
    public class AIPlayerController
    {
        #region 单例
        /// <summary>
        /// Created on the first read of singleton and kept afterwards.
        /// </summary>
        private static AIPlayerController m_Singleton;
        public static AIPlayerController singleton
        {
            get
            {
                if (m_Singleton == null)
                {
                    m_Singleton = new AIPlayerController();
                }
                return m_Singleton;
            }
        }

        #endregion

        public static readonly int RoleTickID = 99;
        /// <summary>
        /// Cache for the module lookup. Read it through GetPaintManagerModule so that a null cache
        /// triggers a fresh FindModule.
        /// </summary>
        protected PaintManagerModule mPaintMgrModuleDelayGetDoNotUserDirectly;

        public delegate bool RoleMatcher(LogicRole role);
        public delegate float RoleSorter(LogicRole role);

        #region 获取当前tickContext上的组件、初始化

        /// <summary>
        /// Looks the module up only while the cache is null, so a lookup that returns null is
        /// retried on the next call.
        /// </summary>
        public PaintManagerModule GetPaintManagerModule()
        {
            if (null == mPaintMgrModuleDelayGetDoNotUserDirectly)
            {
                mPaintMgrModuleDelayGetDoNotUserDirectly = DALRITRO.App.Module.FindModule<PaintManagerModule>();
            }
            return mPaintMgrModuleDelayGetDoNotUserDirectly;
        }

        /// <summary>
        /// 释放AI上的所有临时组件
        /// </summary>
        public void Reset()
        {
            // Clearing the cache makes the next GetPaintManagerModule call run FindModule again.
            mPaintMgrModuleDelayGetDoNotUserDirectly = null;
        }

        #endregion

        #region AI带跳跃的行走模块

        /// <summary>
        /// 计算当角色朝向节点后行为树决定的下一步移动方向安全
        /// </summary>
        /// <returns></returns>
        public FixVec2 CalcRoleToNoneBlockDirection(LogicRole role, int jump)
        {
            // Falls back to the role's current facing when no open direction is found, which
            // includes every case where the role's own tile is not blocked.
            var safeDirection = GetNoneBlockForward(role, jump);
            return null == safeDirection ? role.FaceForward : safeDirection.Value;
        }

        /// <summary>
        /// 角色当前坐标是否阻挡
        /// </summary>
        /// <param name="role"></param>
        /// <returns></returns>
        public bool IsRoleMapTileBlockOnGround(LogicRole role)
        {
            // Returns false when no Map instance exists, so callers treat a missing map as open
            // ground.
            return null != Map.Instance && Map.Instance.IsBlocked(role.Position);
        }

        /// <summary>
        /// 角色前方的地表是否存在阻挡
        /// </summary>
        /// <param name="role"></param>
        /// <returns></returns>
        public bool IsForwardBlocked(LogicRole role)
        {
            // role当前坐标是否可穿越,然后决定换向
            if (IsRoleMapTileBlockOnGround(role)) return true;
            if (IsRoleMapTileBlockOnGround(role))
            {
                // 根据角色朝向,寻找一个非阻挡的合法移动方向
                Comparison<FixVec2> degreeSorter = delegate (FixVec2 left, FixVec2 right)
                {
                    FixVec2 current = role.FaceForward;
                    return (int)((left - current).GetMagnitude() - (right - current).GetMagnitude());
                };
                TileAround8.Sort(degreeSorter);
                FixVec2 direction = TileAround8[0];
                FixVec2 destination = direction + role.Position;
                if (!Map.Instance.IsBlocked(destination))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 获取带跳跃的行走方向
        /// </summary>
        /// <param name="role"></param>
        /// <param name="jump"></param>
        /// <returns></returns>
        public FixVec2? GetNoneBlockForward(LogicRole role, int jump = 0)
        {
            // role当前坐标是否可穿越,然后决定换向
            if (IsRoleMapTileBlockOnGround(role))
            {
                // 根据角色朝向,寻找一个非阻挡的合法移动方向
                Comparison<FixVec2> degreeSorter = delegate (FixVec2 left, FixVec2 right)
                {
                    // Orders candidates by their distance from the facing vector. With facing
                    // (1,0), the offset (1,0) sorts first at distance 0, then the normalized
                    // diagonals (1,1) and (1,-1) at about 0.77, then (0,0) at 1.
                    FixVec2 current = role.FaceForward;
                    Fix leftDistance = (left - current).GetMagnitude();
                    Fix rightDistance = (right - current).GetMagnitude();
                    return leftDistance < rightDistance ? -1 : (leftDistance > rightDistance ? 1 : 0);
                };
                // Sorts the shared static list in place, so its order stays as the last call left
                // it.
                TileAround8.Sort(degreeSorter);
                // jump skips that many of the closest candidates, and the cap of 8 always leaves
                // the last of the nine to test. For example, with jump 2 the two offsets nearest
                // the facing are passed over.
                jump = Mathf.Min(jump, 8);
                FixVec2 roleCoord = role.Position;
                foreach (FixVec2 direction in TileAround8)
                {
                    if (jump-- > 0)
                    {
                        continue;
                    }
                    // Returns the unit offset, not the destination. The (0,0) entry points at the
                    // role's own tile, which was just found blocked, so it is passed over.
                    FixVec2 destination = direction + roleCoord;
                    if (!Map.Instance.IsBlocked(destination))
                    {
                        return direction;
                    }
                }
            }
            // A null result means the role's tile is open or every remaining candidate is blocked.
            return null;
        }

        /// <summary>
        /// The eight neighbouring offsets plus (0,0). The diagonals are normalized so that every
        /// non-zero entry has length 1.
        /// </summary>
        protected static List<FixVec2> TileAround8 = new List<FixVec2>
        {
            new FixVec2(-1, -1).Normalize(),
            new FixVec2(-1, 0),
            new FixVec2(-1, 1).Normalize(),
            new FixVec2(0, -1),
            new FixVec2(0, 0),
            new FixVec2(0, 1),
            new FixVec2(1, -1).Normalize(),
            new FixVec2(1, 0),
            new FixVec2(1, 1).Normalize()
        };
        #endregion


        #region 注视圆内、根据圈圈id掷骰子

        /// <summary>
        /// Both bounds are inclusive: with min 2 and max 5, distances of exactly 2 or exactly 5
        /// pass.
        /// </summary>
        public static bool IsPosInRange(LogicRole role, Fix min, Fix max, FixVec2 pos)
        {
            Fix distance = (pos - role.Position).GetMagnitude();
            return min <= distance && distance <= max;
        }

        /// <summary>
        /// Keeps the objects in the role's LogicObjectMgr that fall inside the distance band and
        /// pass the optional matcher, then sorts them ascending by sorter when one is given. When
        /// min is 0 the searching role can match itself, because its distance is 0.
        /// </summary>
        public List<LogicRole> FindRolesInRange(LogicRole role, Fix min, Fix max, RoleMatcher matcher, RoleSorter sorter)
        {
            Predicate<LogicRole> honeyPredicate = delegate (LogicRole player)
            {
                return IsPosInRange(role, min, max, player.Position) && (null == matcher || matcher(player));
            };
            var filterResult = new List<LogicRole> { };
            role.context.LogicObjectMgr.Filter(honeyPredicate, filterResult);
            if (null != sorter)
            {
                Comparison<LogicRole> comparer = delegate (LogicRole left, LogicRole right)
                {
                    // sorter runs on both sides of every comparison, so it is called many times
                    // per sort.
                    return sorter(left).CompareTo(sorter(right));
                };
                filterResult.Sort(comparer);
            }
            return filterResult;
        }

        /// <summary>
        /// Returns null when the paint module is missing or finds no position. Otherwise it
        /// converts the fixed-point point to a Unity Vector2.
        /// </summary>
        public Vector2? GetFactionTileInRange(LogicRole role, int min, int max, FactionFilter factionFilter)
        {
            if (null == GetPaintManagerModule()) return null;
            var point = GetPaintManagerModule().GetNearestFactionPosition(role, factionFilter, min, max);
            return point.HasValue ? point.Value.ToNoneFix() : default(Vector2?);
        }

        /// <summary>
        /// Works like GetFactionTileInRange but uses the module's from-center search.
        /// </summary>
        public Vector2? GetFactionTileInRangeFromCenter(LogicRole role, int min, int max, FactionFilter factionFilter)
        {
            if (null == GetPaintManagerModule()) return null;
            var point = GetPaintManagerModule().GetNearestFactionPositionFromCenter(role, factionFilter, min, max);
            return point.HasValue ? point.Value.ToNoneFix() : default(Vector2?);
        }

        /// <summary>
        /// Returns 0 for a missing module or an unpainted tile (faction 0), 1 when the tile's
        /// faction matches the role's session and -1 otherwise.
        /// </summary>
        public int GetFactionFactor(LogicRole role, FixVec2 pos)
        {
            if (null == GetPaintManagerModule()) return 0;
            var roleFaction = GetPaintManagerModule().GetWorldPosFaction(pos);
            if (roleFaction == 0) return 0;
            return role.Session.Faction != roleFaction ? -1 : 1;
        }
        #endregion
    }

}
