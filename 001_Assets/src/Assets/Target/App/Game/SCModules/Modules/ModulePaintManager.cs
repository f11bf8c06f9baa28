/*
 * Wraps a paint-mark map that records which faction has painted each tile, and answers game
 * questions from it. OnLoad loads the mark manager, Init sets the map bounds, and OnUnload clears
 * it. Paint, PaintRect and PaintCircle add paint at world positions and return the painted amount.
 * The query methods report the faction under a position, colors for a faction, counts per faction
 * for the battle result, and the nearest tile that matches a faction filter. The searches convert
 * world positions and lengths to map units before scanning tiles and convert the hit back to world
 * space.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Target.App.Game.Controllors;
using DALRITRO.App;
using DALRITRO.View;
using DALRITRO.Basic;
using DALRITRO.Basic.Logging;
using DALRITRO.Sync.Data;
using Target.App.Game.Views;
using Assets.Target.App.Game.Windows;
using Assets.Target.App.Game.Managers;
using Assets.Target.Common.Tools;
using com.selritor.moba.entitys;
using selritor.sync.controllers.game.actors.role;
using Es.InkPainter;
using DALRITRO.Basic.FixNum;
using selritor.sync.controllers.game.actors;

namespace Assets.Target.App.Game.Modules
{
    [Window(typeof (PaintManagerWindow), false)]  
    public class PaintManagerModule : Module
    {


        protected static readonly byte DEFAULT_BRUSH_LEVEL = PaintBrushManager.BRUSH_LEVEL_MIN;
        /// <summary>
        /// The single mark manager that every paint, color and tile query in this module goes
        /// through.
        /// </summary>
        protected PaintMarkManager mMarkMgr = new PaintMarkManager();

        #region log

        /// <summary>
        /// Returns before string.Format runs when paint logging is off, so disabled logging costs
        /// no string formatting.
        /// </summary>
        protected void Log(string format, params object[] para)
        {
            if (!DebugToggles.PaintLogEnabled)
                return;

            SCLogger.Log("<color=#00FFFF>PaintManagerModule:{0}</color>", string.Format(format, para));
        }

        #endregion log

        protected override void OnLoad()
        {
            base.OnLoad();
            mMarkMgr.Load();
        }
		public void Init()
        {
            // Sets the map area from the origin to (64, 96). The world-to-map conversions and the
            // center search below work inside these bounds.
            mMarkMgr.InitMap(FixVec2.Zero, new FixVec2((Fix)64, (Fix)96));
        }

        protected void onPaintEvent(FixVec2 normalizedPos, Brush brush)
        {
        }

        protected override void OnUnload()
        {
            mMarkMgr.Clear();
        }
        public Fix GetBrushColliderRadius(byte burshID, byte brushLevel)
        {
            return mMarkMgr.GetBrushCollidarRadius(burshID, brushLevel);
        }

        /// <summary>
        /// Paints one brush stamp at a world position with the given faction id and brush level,
        /// and returns the amount the mark manager reports as painted.
        /// </summary>
        public Fix Paint(Fix timestamp, FixVec2 pos, Faction faction, byte brushLevel)
        {
            Log("Paint[{0},{1}] faction={2} brushlvl={3}", pos.X, pos.Y, faction.ToString(), brushLevel);
            Fix totalPaint = mMarkMgr.PaintOnWorldPos(timestamp, pos.X, pos.Y, 1, brushLevel, (byte)faction);
            return totalPaint;
        }

        /// <summary>
        /// Builds a grid of stamp centers, rang.x columns by rang.y rows spaced by step, then
        /// paints each one and sums the results. For example, origin (0,0), rang (2,3) and step
        /// (1,2) give six centers: (0,0), (0,2), (0,4), (1,0), (1,2) and (1,4). A fractional rang
        /// rounds up, because 2.5 still lets i reach 2. A zero or negative rang paints nothing and
        /// returns zero.
        /// </summary>
        public Fix PaintRect(Fix timestamp, FixVec2 orgin, FixVec2 rang, FixVec2 step, Faction faction, byte brushLevel)
        {
            List<FixVec2> centerPosArray = new List<FixVec2>();
            for (Fix i = (Fix)0; i < rang.x; i += Fix.One)
            {
                for (Fix j = (Fix)0; j < rang.y; j += Fix.One)
                {
                    var pos = new FixVec2(orgin.x + i * step.x, orgin.y + j * step.y);
                    centerPosArray.Add(pos);
                }
            }
            Fix totalPaint = Fix.Zero;
            for (int i = 0; i < centerPosArray.Count; ++i)
            {
                totalPaint += Paint(timestamp, centerPosArray[i], faction, brushLevel);
            }
            return totalPaint;
        }

        public Fix PaintCircle(Fix timestamp, FixVec2 centerWorldPos, Fix r, byte brushLevel, Faction faction)
        {
            return mMarkMgr.PaintCircle(timestamp, centerWorldPos, r, 1, brushLevel, faction);
        }

        public Color GetFactionColor(byte faction)
        {
            return mMarkMgr.GetFactionColor(faction);
        }

        public Color GetEffectColor(byte faction)
        {
            return mMarkMgr.GetEffectColor(faction);
        }

        public DisplayColorSchema GetColorSchema(byte faction)
        {
            return mMarkMgr.GetColorSchema(faction);
        }

        public byte GetWorldPosFaction(FixVec2 worldPos)
        {
            return mMarkMgr.GetFactionOnWorldPos(worldPos.x, worldPos.y);
        }

        /// <summary>
        /// Returns +1 when the role stands on its own faction's paint, 0 on unpainted ground, and
        /// -1 on any other faction's paint.
        /// </summary>
        public sbyte CalcRoleFactionFactorOnGround(LogicRole role)
        {
            byte posFaction = GetWorldPosFaction(role.Position);
            if (posFaction == role.Session.Faction) return 1;
            if (posFaction == (byte)Faction.None) return 0;
            return -1;
        }

        public void DrawDebugState()
        {
            if (mMarkMgr != null)
            {
                mMarkMgr.DrawDebug();
            }
        }

        /// <summary>
        /// Returns 0 for a null role or when there is no local role. It also returns 0 when neither
        /// side has painted any tiles, because the division is skipped when the total is zero.
        /// </summary>
        public float GetBattleTileRatio(LogicRole role)
        {
            if (role == null)
                return 0.0f;

            float myRate = 0.0f;
            var result = mMarkMgr.GetPaintResultQuick();
            if (LogicRole.Self != null)
            {
                byte mySide = role.Session.Faction;
                int cntMyFraction = 0;
                int cntOtherFraction = 0;
                result.TryGetValue(mySide, out cntMyFraction);
                // Any side other than Blue is matched against Blue, so only the Blue and Red
                // counts take part.
                var otherSide = mySide == (byte)Faction.Blue ? Faction.Red : Faction.Blue;
                result.TryGetValue((byte)otherSide, out cntOtherFraction);
                int totalFraction = cntMyFraction + cntOtherFraction;
                if (totalFraction > 0)
                {
                    myRate = (cntOtherFraction * 100.0f) / totalFraction;
                }
            }

            return myRate;
        }

        /// <summary>
        /// Fills the local player's tile count, the opposing side's count and the map's total tile
        /// count. It returns false, with both side counts set to 0, when there is no local role.
        /// The total is set in both cases.
        /// </summary>
        public bool GetBattleResult(out int mySide, out int otherSide, out int total)
        {
            var result = mMarkMgr.GetPaintResult();
            total = mMarkMgr.TotalTileCount;
            mySide = otherSide = 0;

            if (LogicRole.Self != null)
            {
                int self = LogicRole.Self.Session.Faction;
                result.TryGetValue((byte)self, out mySide);
                Faction other = (Faction)self == Faction.Blue ? Faction.Red : Faction.Blue;
                result.TryGetValue((byte)other, out otherSide);
                return true;
            }
            else
            {
                mySide = otherSide = 0;
                return false;
            }
        }

        /// <summary>
        /// Walks the tiles that GetTileAround yields between the min and max ring indexes and
        /// returns the first tile, in map coordinates, that passes the faction filter. It returns
        /// null when no tile matches. The match depends on the order in which the mark manager
        /// yields tiles.
        /// </summary>
        protected FixVec2? getNearestFactionPositionWithForward(Faction faction,
            int mapPosX, int mapPosY, FactionFilter factionFilter,
            int min, int max)
        {
            var unit = Fix.Half;

            // 向前查正方形
            var towardsPos = FixVec2.Zero;
            int indexOfCircle = min;
            int indexOfCircleEnd = max;

            var mapPos = new FixVec2();
            foreach (FixVec2 mapPosIter in mMarkMgr.GetTileAround(faction, mapPosX, mapPosY, indexOfCircle, indexOfCircleEnd, false))
            {
                mapPos = mapPosIter;
                if (mMarkMgr.IsMapTileFactionMatch((int)mapPos.x, (int)mapPos.y, factionFilter))
                {
                    return mapPos;
                }
            }

            return null;
        }
        public FixVec2? GetNearestFactionPosition(LogicRole role, FactionFilter factionFilter, int min, int max)
        {
            FixVec2 pos = mMarkMgr.WorldPos2MapPosition(role.Position);
            // min is rounded down and max is rounded up, so the ring range covers the whole
            // requested world distance. If the conversion gave 1.5 and 4.2, the search would scan
            // rings 1 through 5.
            int rmin = (int)FixMath.Floor(mMarkMgr.WorldLength2MapLength((Fix)min));
            int rmax = (int)FixMath.Ceiling(mMarkMgr.WorldLength2MapLength((Fix)max));
            var mapPosR = getNearestFactionPositionWithForward((Faction)role.Session.Faction, (int)pos.x, (int)pos.y, factionFilter, rmin, rmax);
            if (mapPosR.HasValue)
            {
                // The search works in map units, so the hit is converted back to world coordinates
                // before it is returned.
                return mMarkMgr.MapPosition2WorldPosition(mapPosR.Value);
            }
            return null;
        }
        public FixVec2? GetNearestFactionPositionFromCenter(LogicRole role, FactionFilter factionFilter, int min, int max)
        {
            // The center comes from the map's maximum extents. For a maximum of 64 by 96 it is
            // (32, 48), which is truncated to integers below.
            var center = new FixVec2(mMarkMgr.mMaxMapX * Fix.Half, mMarkMgr.mMaxMapY * Fix.Half);
            int rmin = (int)FixMath.Floor(mMarkMgr.WorldLength2MapLength((Fix)min));
            int rmax = (int)FixMath.Ceiling(mMarkMgr.WorldLength2MapLength((Fix)max));
            var mapPosR = getNearestFactionPositionWithForward((Faction)role.Session.Faction, (int)center.x, (int)center.y, factionFilter, rmin, rmax);
            if (mapPosR.HasValue)
            {
                return mMarkMgr.MapPosition2WorldPosition(mapPosR.Value);
            }
            return null;
        }
    }
}
