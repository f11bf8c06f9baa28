/*
 * Keeps a fixed-point tile grid of paint marks, decides per tile which faction owns it and whether
 * a new brush stroke may override it, draws accepted strokes through PaintController.Singleton and
 * reports them through OnPaintEvent. World positions (x, with world Z carried as y) are turned
 * into fractional tile coordinates. The painting entry points PaintOnWorldPos and PaintCircle
 * pre-check the affected tiles, then doPaint applies the override rules of checkOverrideMark and
 * writes marks into PaintMarkMap, which keeps per-faction tile counts. Load and InitMap must run
 * before painting; Clear empties the grid, the color and brush managers and the event subscribers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using behaviac;
using selritor.sync.controllers.game.actors;
using com.selritor.moba.entitys;
using Es.InkPainter;
using JetBrains.Annotations;
using DALRITRO.Basic;
using DALRITRO.Basic.BundleResource;
using DALRITRO.Basic.Collections;
using DALRITRO.Basic.FixNum;
using DALRITRO.Basic.Logging;
using DALRITRO.UnityExtention;
using CyneTra;
using Assets.Target.App.Game.Modules;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = System.Object;
using Random = System.Random;
using Task = System.Threading.Tasks.Task;

namespace Assets.Target.App.Game.Managers
{
    public class PaintMarkManager
    {
        /// <summary>
        /// Receives the painted tile position divided by the grid width and height, so tiles inside
        /// the grid fall between 0 and 1, plus the brush actually drawn, which may be a different
        /// level than the one requested.
        /// </summary>
        public delegate void PaintEventHandler(FixVec2 normalizedPos, Brush brush);

        /// <summary>
        /// Timestamp gap that a same-brush centre tile must exceed before checkOverrideMark lets it
        /// be repainted and grown; a gap exactly equal to this value is still locked.
        /// </summary>
        protected static readonly Fix FRAME_LOCK_DURATION = Fix.One;

        /// <summary>
        /// Constant switch for Log; while it is false no format string is ever built.
        /// </summary>
        protected static readonly bool ENABLED_OVERRIDE_PAINT_LOG = false;

        public static readonly float BrushCountScale = 0.06f;

        /// <summary>
        /// Corner offsets of one tile in walk order, used by DrawMapQuad to emit its four vertices.
        /// </summary>
        protected static readonly Vector2[] QuadOffsetArray = new Vector2[]
        {
            new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1),
        };

        /// <summary>
        /// Created by InitMap; every paint, query and Clear path dereferences it, so all of them
        /// require InitMap to have run.
        /// </summary>
        protected PaintMarkMap mPaintMarkMap;
        protected PaintFactionColorManager mFactionColorManager = new PaintFactionColorManager();
        protected PaintBrushManager mBrushManager = new PaintBrushManager();
        protected FixVec2 mSizeInWorld = default; // 世界中的大小
        protected FixVec2 mOffsetInWorld = default; // 世界中的起始坐标偏移
        /// <summary>
        /// Tile edge in world units on both axes, Fix.Ratio(5, 10), half a unit; every map/world
        /// conversion divides or multiplies by it.
        /// </summary>
        protected FixVec2 mTileSizeInWorld = new FixVec2(Fix.Ratio(5, 10), Fix.Ratio(5, 10)); // 单格的大小
        protected FixVec2 mHalfTileSizeInWorld = default;
        protected Fix mMinMapY;

        /// <summary>
        /// 地图高度最大非阻挡值
        /// </summary>
        public Fix mMaxMapY;

        protected Fix mMinMapX;

        /// <summary>
        /// 地图宽度最大非阻挡值
        /// </summary>
        public Fix mMaxMapX;

        /// <summary>
        /// The grid spans world X from mMinWorldX to mMaxWorldX and world Z from mMinWorldZ to
        /// mMaxWorldZ; world Z travels in the y component of every FixVec2 in this class.
        /// </summary>
        protected Fix mMinWorldZ = FixHelper.Float2Fix(8); // 地图起始格子
        protected Fix mMaxWorldZ = FixHelper.Float2Fix(77.5f); // 地图结束格子

        protected Fix mMinWorldX = FixHelper.Float2Fix(7.5f); // 地图起始格子
        protected Fix mMaxWorldX = FixHelper.Float2Fix(42); // 地图结束格子
        public FixVec2 TileSizeInWorld => mTileSizeInWorld;

        public bool IsMapped { get; protected set; }
        public PaintMarkManager.PaintEventHandler OnPaintEvent { get; set; }

        /// <summary>
        /// Loads the faction colors and brush definitions that getPaintBrush and the color getters
        /// read later.
        /// </summary>
        public void Load()
        {
            mFactionColorManager.Load();
            mBrushManager.Load();
        }


        /// <summary>
        /// Builds the grid from the mMin/mMax world bounds: with half-unit tiles the width is (42 -
        /// 7.5) / 0.5 = 69 tiles and the height (77.5 - 8) / 0.5 = 139 tiles. The map-space bounds
        /// become (0, 0) and (69, 139), which isTileBlocked treats as exclusive limits.
        /// </summary>
        public void InitMap(FixVec2 offset, FixVec2 size)
        {
            mOffsetInWorld.x = mMinWorldX;
            mOffsetInWorld.y = mMinWorldZ;
            mSizeInWorld.x = mMaxWorldX;
            mSizeInWorld.y = mMaxWorldZ;
            mHalfTileSizeInWorld.X = mTileSizeInWorld.X * Fix.Half;
            mHalfTileSizeInWorld.Y = mTileSizeInWorld.Y * Fix.Half;
            IsMapped = true;
            mPaintMarkMap = new PaintMarkMap((int) ((mMaxWorldX - mOffsetInWorld.X) / TileSizeInWorld.x),
                (int) ((mMaxWorldZ - mOffsetInWorld.y) / TileSizeInWorld.y));

            var min = WorldPos2MapPosition(new FixVec2(mMinWorldX, mMinWorldZ));
            var max = WorldPos2MapPosition(new FixVec2(mMaxWorldX, mMaxWorldZ));
            mMinMapX = min.x;
            mMinMapY = min.y;

            mMaxMapX = max.x;
            mMaxMapY = max.y;

            PaintController.Singleton.Init("paint", Vector3.down, 2f, true);
        }

        /// <summary>
        /// Clears the grid without a null check, so InitMap must have run first; subscribers to
        /// OnPaintEvent have to register again afterwards.
        /// </summary>
        public void Clear()
        {
            mFactionColorManager.Clear();
            mBrushManager.Clear();
            mPaintMarkMap.Clear();
            OnPaintEvent = null;
            PaintController.Singleton.Clear();
        }

        public FixVec2 WorldPos2MapPosition(FixVec2 worldPos)
        {
            return WorldPos2MapPosition(worldPos.X, worldPos.Y);
        }

        /// <summary>
        /// Converts a world length into tiles using only the X tile size, which equals Y here: 1.25
        /// world units become 2.5 tiles.
        /// </summary>
        public Fix WorldLength2MapLength(Fix length)
        {
            return length / TileSizeInWorld.X;
        }

        /// <summary>
        /// Returns fractional tile coordinates; callers cast to int to pick a tile. Example: world
        /// (10, 9) gives ((10 - 7.5) / 0.5, (9 - 8) / 0.5) = (5, 2).
        /// </summary>
        public FixVec2 WorldPos2MapPosition(Fix x, Fix y)
        {
            var xx = (x - mOffsetInWorld.X) / TileSizeInWorld.x;
            var yy = (y - mOffsetInWorld.Y) / TileSizeInWorld.y;
            return new FixVec2(xx, yy);
        }

        public FixVec2 MapPosition2WorldPosition(FixVec2 mapPos)
        {
            return MapPosition2WorldPosition(mapPos.X, mapPos.Y);
        }

        /// <summary>
        /// Inverse of WorldPos2MapPosition: tile (5, 2) maps back to world (10, 9), the tile's
        /// minimum corner rather than its centre.
        /// </summary>
        public FixVec2 MapPosition2WorldPosition(Fix x, Fix y)
        {
            var xx = mOffsetInWorld.X;
            var yy = mOffsetInWorld.Y;
            xx += x * TileSizeInWorld.x;
            yy += y * TileSizeInWorld.y;

            return new FixVec2(xx, yy);
        }

        /// <summary>
        /// Per-tile state. A non-zero CenterBrushLevel marks a tile that was the centre of a stroke
        /// and is subject to lock and growth rules; zero marks an edge tile. Framestamp holds the
        /// timestamp of the last accepted override.
        /// </summary>
        public struct PaintMark
        {
            public byte BrushID { get; set; }
            public byte BrushLevel { get; set; }
            public byte Faction { get; set; }
            public byte CenterBrushLevel { get; set; }
            public Fix Framestamp { get; set; }

            /// <summary>
            /// Default value with every field zero; used as a scratch value before TryGetMark fills
            /// it.
            /// </summary>
            public static readonly PaintMark Empty;

            public PaintMark(PaintMark mark)
            {
                BrushID = mark.BrushID;
                BrushLevel = mark.BrushLevel;
                Faction = mark.Faction;
                CenterBrushLevel = mark.CenterBrushLevel;
                Framestamp = mark.Framestamp;
            }
        }


        /// <summary>
        /// Grid of marks that also counts tiles per faction; the counts start with every tile under
        /// Faction.None and zero for Red and Blue.
        /// </summary>
        public class PaintMarkMap : MarkMap<PaintMark>
        {
            public Dictionary<byte, int> mFactionTilesDict;

            public PaintMarkMap(int width, int height) : base(width, height)
            {
                mFactionTilesDict = new Dictionary<byte, int>();
                mFactionTilesDict.Add((byte)Faction.None, Count);
                mFactionTilesDict.Add((byte)Faction.Red, 0);
                mFactionTilesDict.Add((byte)Faction.Blue, 0);
            }

            /// <summary>
            /// Moves one tile from the old mark's faction count to the new mark's before storing
            /// it. Faction bytes other than None, Red and Blue make the dictionary indexer throw,
            /// since only those three keys exist. Out-of-range positions change nothing and return
            /// false.
            /// </summary>
            public override bool TrySetMark(int x, int y, ref PaintMark mark)
            {
                var index = getIndexByPos(x, y);
                if (index >= 0 && index < Count)
                {
                    PaintMark oldMark = mMapData[index];
                    mFactionTilesDict[oldMark.Faction] -= 1;
                    mMapData[index] = mark;
                    mFactionTilesDict[mark.Faction] += 1;
                    return true;
                }

                return false;
            }
        }


        protected enum TileProperty : Byte
        {
            None = 0,
            Block = 1,
            ALL = 0XFF
        }


        /// <summary>
        /// Emits the four corner vertices of tile (x, y), each raised 0.1 above the terrain height
        /// sampled at that corner.
        /// </summary>
        protected void DrawMapQuad(float x, float y)
        {
            foreach (var offset in QuadOffsetArray)
            {
                var worldPosB = MapPosition2WorldPosition((int) (x + offset.x), (int) (y + offset.y));
                GL.Vertex3((float) worldPosB.x, GamePlayExtension.GetHeight("ground", (float) worldPosB.x, (float) worldPosB.y) + 0.1f, (float) worldPosB.y);
            }
        }

        /// <summary>
        /// Draws in GL.LINES mode, so vertices pair into segments: Height + 1 horizontal and Width
        /// + 1 vertical grid lines, then for each owned tile two diagonals forming an X, Blue in
        /// green and any other faction in red, more opaque on centre tiles.
        /// </summary>
        public void DrawDebug()
        {
            if (mPaintMarkMap == null)
                return;
            GL.Begin(GL.LINES);
            GL.Color(Color.gray);
            for (int j = 0; j <= mPaintMarkMap.Height; ++j)
            {
                var i = 0;
                var lineLengthX = mPaintMarkMap.Width;

                var pointPosA = MapPosition2WorldPosition((Fix) i, (Fix) j);
                var pointPosB = MapPosition2WorldPosition((Fix) lineLengthX, (Fix) j);
                GL.Vertex3((float) pointPosA.x, 0.1f, (float) pointPosA.y);
                GL.Vertex3((float) pointPosB.x, 0.1f, (float) pointPosB.y);
            }
            
            for (int i = 0; i <= mPaintMarkMap.Width; ++i)
            {
                var j = 0;
                var lineLengthY = mPaintMarkMap.Height;

                var pointPosA = MapPosition2WorldPosition((Fix) i, (Fix) j);
                var pointPosB = MapPosition2WorldPosition((Fix) i, (Fix) lineLengthY);
                GL.Vertex3((float) pointPosA.x, 0.1f, (float) pointPosA.y);
                GL.Vertex3((float) pointPosB.x, 0.1f, (float) pointPosB.y);
            }

            // Here column indexes y and row indexes x, and the TryGetMark call uses them in that
            // order.
            for (int column = 0; column < mPaintMarkMap.Height; column += 1)
            {
                for (int row = 0; row < mPaintMarkMap.Width; row += 1)
                {
                    PaintMark mark = PaintMark.Empty;
                    if (mPaintMarkMap.TryGetMark(row, column, ref mark) && mark.Faction != (byte) Faction.None)
                    {
                        Color color = mark.Faction != (byte) Faction.Blue ? Color.red : Color.green;
                        if (mark.CenterBrushLevel == 0)
                        {
                            color.a = 0.3f;
                        }
                        else
                        {
                            color.a = 0.7f;
                        }

                        GL.Color(color);

                        var worldPos = MapPosition2WorldPosition(FixHelper.Float2Fix(row + 0.2f), FixHelper.Float2Fix(column + 0.2f));
                        GL.Vertex3((float) worldPos.x, 0.1f, (float) worldPos.y);

                        worldPos = MapPosition2WorldPosition(FixHelper.Float2Fix(row + 0.8f), FixHelper.Float2Fix(column + 0.8f));
                        GL.Vertex3((float) worldPos.x, 0.1f, (float) worldPos.y);

                        worldPos = MapPosition2WorldPosition(FixHelper.Float2Fix(row + 0.8f), FixHelper.Float2Fix(column + 0.2f));
                        GL.Vertex3((float) worldPos.x, 0.1f, (float) worldPos.y);

                        worldPos = MapPosition2WorldPosition(FixHelper.Float2Fix(row + 0.2f), FixHelper.Float2Fix(column + 0.8f));
                        GL.Vertex3((float) worldPos.x, 0.1f, (float) worldPos.y);
                    }
                }
            }

            GL.End();
        }


        /// <summary>
        /// A tile with no existing mark starts as a centre tile whose brush level and centre level
        /// both equal the brush's TileSize.
        /// </summary>
        protected PaintMark onCreateNewPaintMark(Fix timestamp, TiledBrush brush, byte faction)
        {
            var mark = new PaintMark()
            {
                BrushID = brush.ID,
                BrushLevel = brush.TileSize,
                CenterBrushLevel = brush.TileSize,
                Faction = faction,
                Framestamp = timestamp,
            };

            return mark;
        }

        /// <summary>
        /// Adds one level, capped at the brush's maximum: level 2 with a maximum of 3 gives 3, and
        /// level 3 stays 3. The += changes only the local copy.
        /// </summary>
        protected byte getLargerBrushLevel(TiledBrush brush, byte brushLevel)
        {
            return (byte) Math.Min(brushLevel += 1, brush.GetMaxBrushLevel());
        }

        protected void Log(string format, params Object[] param)
        {
            if (ENABLED_OVERRIDE_PAINT_LOG)
            {
                SCLogger.Log(String.Format(format, param));
            }
        }

        /// <summary>
        /// 检测是否能覆盖自己以外已经被占的地
        /// </summary>
        /// <param name="timestamp">当前一帧的时间戳</param>
        /// <param name="mark">要检测的地图块，如果检测能覆盖会修改为覆盖阵营的标记*白话会返回一个修改过之后的地图标记信息</param>
        /// <param name="brush">笔刷</param>
        /// <param name="faction">阵营</param>
        /// <returns>返回是否能覆盖</returns>
        protected bool checkOverrideMark(Fix timestamp, ref PaintMark mark, TiledBrush brush, byte faction)
        {
            // doPaint keeps the edited mark only when this returns true; on false the BrushID and
            // levels changed in a branch below are thrown away along with the mark.
            bool result = true;

            // 判定逻辑:
            //     阵营不一样直接覆盖
            //     阵营一样的话:
            //         是中心点块: 笔刷ID一样且中心笔刷等级小于等于当前笔刷大小，锁定时间过后才能覆盖，并放大中心笔刷等级；否则不能覆盖
            //         不是中心点块，直接覆盖
            if (mark.Faction != faction)
            {
                Log("PaintReson.FactionOverride[brush={0}, level={1}]", brush.ID, brush.TileSize);
                mark.BrushID = brush.ID;
                mark.BrushLevel = brush.TileSize;
                mark.CenterBrushLevel = brush.TileSize;
                result = true;
            }
            else if (mark.CenterBrushLevel != 0) //中心点块
            {
                if (mark.BrushID == brush.ID && mark.CenterBrushLevel <= brush.TileSize)
                {
                    // Example: same faction and brush, centre level 2, TileSize 3, Framestamp 4
                    // and timestamp 5.5 give a gap of 1.5 > 1, so the level grows to min(3, max
                    // level); at timestamp 5 the gap is exactly 1 and the tile stays locked.
                    var lockDuration = timestamp - mark.Framestamp;
                    if (lockDuration > FRAME_LOCK_DURATION)
                    {
                        Log("PaintReson.FrameExpired[brushID={0}, mark={1}, new={2}]", brush.ID, mark.CenterBrushLevel, brush.TileSize);
                        mark.BrushID = brush.ID;
                        mark.CenterBrushLevel =
                            getLargerBrushLevel(brush, mark.CenterBrushLevel); //在原有笔刷等级上+1覆盖，笔刷Level会发生变化
                        mark.BrushLevel = mark.CenterBrushLevel;
                        result = true;
                    }
                    else
                    {
                        Log("PaintReson.CancelInLockDuration[brushID={0}, mark={1}, new={2}]", brush.ID,
                            mark.CenterBrushLevel, brush.TileSize);
                        result = false;
                    }
                }
                else
                {
                    Log("PaintReson.PaintWithDiffBrushAndLvl[brushID={0}, mark={1}, new={2}]", brush.ID,
                        mark.CenterBrushLevel, brush.TileSize);
                    // 之前已经是中心点
                    mark.BrushID = brush.ID;
                    mark.CenterBrushLevel = brush.TileSize;
                    mark.BrushLevel = mark.CenterBrushLevel;
                    result = false;
                }
            }
            else
            {
                Log("PaintReson.DirectOverride[brush={0}, level={1}]", brush.ID, brush.TileSize);
                mark.BrushID = brush.ID;
                mark.CenterBrushLevel = brush.TileSize;
                mark.BrushLevel = mark.CenterBrushLevel;
                result = true;
            }

            if (result == true) // 如果判定成功可刷新标记信息
            {
                mark.Faction = faction;
                mark.Framestamp = timestamp;
            }

            return result;
        }

        /// <summary>
        /// Packs the faction into the high byte and the brush ID into the low byte: faction 2 and
        /// brush 5 give 0x0205 = 517. Factions of 128 or more make the short negative.
        /// </summary>
        protected short makePaintBrushCacheKey(byte factionId, byte brushId)
        {
            short key = factionId;
            key <<= 8;
            key |= brushId;
            return key;
        }

        /// <summary>
        /// Snaps the stroke before converting to world space: X is rounded relative to 2 and Y to
        /// the nearest half tile, so map (5.3, 7.9) becomes (3 + 2, 7 + 0.5) = (5, 7.5). The stroke
        /// is handed to PaintController at world height 1.
        /// </summary>
        protected void onPaint(FixVec2 mapPos, PaintMark currentPaintMark, TiledBrush brush)
        {
            var worldPos = MapPosition2WorldPosition(FixMath.Round(mapPos.X - Fix.Ratio(2, 1)) + Fix.Ratio(2, 1),
                FixMath.Round(mapPos.y - Fix.Half) + Fix.Half);
            Log("onPaint world pos[{0},{1}]", worldPos.X, worldPos.Y);

            PaintController.Singleton.Paint(brush, new[]
            {
                new Vector3((float) worldPos.X, 1, (float) worldPos.Y)
            });
        }

        protected bool isTileBlocked(FixVec2 mapPos, bool checkAStartMap = false)
        {
            return isTileBlocked((int) mapPos.X, (int) mapPos.Y, checkAStartMap);
        }

        /// <summary>
        /// Tiles on or outside the map-space bounds are always blocked; with bounds (0, 0) to (69,
        /// 139) only x 1..68 and y 1..138 are open. Inside, a tile is open unless checkAStartMap
        /// asks Map.Instance about the tile's world corner.
        /// </summary>
        protected bool isTileBlocked(int mapPosX, int mapPosY, bool checkAStartMap = false)
        {
            if (mMinMapY < mapPosY && mapPosY < mMaxMapY && mMinMapX < mapPosX && mapPosX < mMaxMapX)
            {
                if (checkAStartMap)
                {
                    var worldPos = MapPosition2WorldPosition(mapPosX, mapPosY);
                    return Map.Instance.IsBlocked(worldPos);
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the brush for this ID and level, tinted with the faction's color.
        /// </summary>
        protected TiledBrush getPaintBrush(byte brushId, byte brushLevel, byte faction)
        {
            var factionColor = mFactionColorManager.GetFactionColor(faction);
            var brush = mBrushManager.GetBrushWithColor(brushId, brushLevel, faction, factionColor);


            return brush;
        }

        /// <summary>
        /// Looks up the base-level brush only so it can pick a level around brushBaseLevel within
        /// brushLevelRangeOffset, then fetches the brush for that chosen level.
        /// </summary>
        protected TiledBrush getPaintRandomLevelBrush(byte brushId, byte brushBaseLevel, byte brushLevelRangeOffset,
            byte faction)
        {
            var brush = getPaintBrush(brushId, brushBaseLevel, faction);
            var level = brush.GetRandomBrushLevel(brushBaseLevel, brushLevelRangeOffset);
            brush = getPaintBrush(brushId, level, faction);

            return brush;
        }

        /// <summary>
        /// Tallies how the tiles at mapPos plus each offset stand against the painting faction,
        /// changing nothing. A tile can land in both out-of-bounds counters, and the bounds check
        /// here skips the pathfinding map, so NotInAstarMapTileount counts only tiles on or outside
        /// the map-space bounds.
        /// </summary>
        protected MapPaintCheckResult checkMapTilesAround(FixVec2 mapPos, List<TVector2<Fix>> offsets, byte faction)
        {
            var result = new MapPaintCheckResult();
            result.AllTileCount = offsets.Count;
            var tempMapPos = default(FixVec2);
            var tempMark = PaintMark.Empty;
            foreach (var o in offsets)

            {
                tempMapPos.x = mapPos.x + o.x;
                tempMapPos.y = mapPos.y + o.y;
                if (isTileBlocked(tempMapPos))
                {
                    ++result.NotInAstarMapTileount;
                }

                // 如果笔刷超出可画范围
                if (!mPaintMarkMap.TryGetMark((int) tempMapPos.X, (int) tempMapPos.Y, ref tempMark))
                {
                    ++result.NotInMarkMapTileount;
                }

                if (tempMark.Faction == (byte) Faction.None)
                {
                    ++result.NoneFactionTileCount;
                }
                else if (tempMark.Faction != faction)
                {
                    if (tempMark.CenterBrushLevel != 0)
                    {
                        ++result.OtherFactionAndCenterMarkTileCount;
                    }

                    ++result.OtherFactionTileCount;
                }
                else
                {
                    if (tempMark.CenterBrushLevel != 0)
                    {
                        ++result.SameFactionAndCenterMarkTileCount;
                    }

                    ++result.SameFactionTileCount;
                }
            }

            return result;
        }

        /// <summary>
        /// Checks only the tiles brushLevel rows below and above mapPos on the y axis; either one
        /// lying on or outside the bounds rejects the position. X is not tested.
        /// </summary>
        protected bool isBrushTwoSidesBlocked(FixVec2 mapPos, byte brushLevel)
        {
            var tempMapPos = mapPos;
            tempMapPos.Y -= brushLevel;
            if (isTileBlocked(tempMapPos))
            {
                return true;
            }

            tempMapPos = mapPos;
            tempMapPos.y += brushLevel;
            if (isTileBlocked(tempMapPos))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Pre-checks the brush footprint, then paints it with only the hit tile as centre. The
        /// order of the tests matters: with no footprint tile in bounds, getCanOverideTilePercent
        /// falls back to 1, so HasOverrideTile passes and the second test reports Blocked. A
        /// footprint made only of same-faction centre tiles has zero affected tiles and is Ignored.
        /// </summary>
        protected MapPaintResult paintOnMapPos(Fix timestamp, FixVec2 mapPos, byte brushId, byte brushLevel,
            byte faction)
        {
            var result = new MapPaintResult();

            var brush = getPaintBrush(brushId, brushLevel, faction);
            result.Context = checkMapTilesAround(mapPos, brush.AllTiles, faction);

            if (result.Context.HasOverrideTile() == false)
            {
                Log("paintOnMapPos not other faction center cell");
                result.State = PaintResultState.Ignored;
            }
            else if (result.Context.getTotalTileCount() <= 0)
            {
                Log("paintOnMapPos all blocked");
                result.State = PaintResultState.Blocked;
            }
            else if (doPaint(timestamp, mapPos, brush, faction, false))
            {
                Log("paintOnMapPos paint succ");
                result.State = PaintResultState.Succeed;
            }
            else
            {
                Log("paintOnMapPos paint failed");
                result.State = PaintResultState.Ignored;
            }

            return result;
        }


        /// <summary>
        /// Applies one stroke at the tile under mapPos. An existing mark goes through
        /// checkOverrideMark; a position with no mark still gets a fresh centre mark and is drawn.
        /// On success the mark goes to the brush's CenterSurrounds tiles and, unless
        /// markAllTileAsCenter is set, the Surrounds tiles get an edge copy.
        /// </summary>
        protected bool doPaint(Fix timestamp, FixVec2 mapPos, TiledBrush brush, byte faction, bool markAllTileAsCenter)
        {
            var canDrawOrOverride = false;
            var currentMark = PaintMark.Empty;

            Log("doPaint.begin[{0},{1}]", mapPos.X, mapPos.Y);

            if (mPaintMarkMap.TryGetMark((int) mapPos.X, (int) mapPos.Y, ref currentMark))
            {
                canDrawOrOverride = checkOverrideMark(timestamp, ref currentMark, brush, faction);
            }
            else
            {
                currentMark = onCreateNewPaintMark(timestamp, brush, faction);
                Log("PaintReson.New[brush={0}]", brush.ID);
                canDrawOrOverride = true;
            }

            if (canDrawOrOverride)
            {
                // A centre tile grown by checkOverrideMark no longer matches the requested brush
                // size, so the brush for the mark's BrushLevel is fetched to draw the larger
                // stroke.
                if (currentMark.CenterBrushLevel != brush.TileSize)
                {
                    brush = getPaintBrush(brush.ID, currentMark.BrushLevel, faction);
                }


                onPaint(mapPos, currentMark, brush);
                if (markAllTileAsCenter)
                {
                    mPaintMarkMap.BatchSetMarks((int) mapPos.X, (int) mapPos.Y, brush.CenterSurrounds, ref currentMark);
                }
                else
                {
                    // The copy carries the new faction, brush and timestamp to the surround tiles,
                    // while its CenterBrushLevel is set afresh for each tile below. Centre tiles
                    // are written first, so a position listed in both sets ends with the surround
                    // result.
                    var copyMark = new PaintMark(currentMark);
                    mPaintMarkMap.BatchSetMarks((int) mapPos.x, (int) mapPos.y, brush.CenterSurrounds, ref currentMark);
                    var surroundMark = PaintMark.Empty;
                    var sourceLevel = copyMark.CenterBrushLevel;
                    foreach (var o in brush.Surrounds)
                    {
                        int surroundPosX = (int) (o.x + mapPos.x);
                        int surroundPosY = (int) (o.y + mapPos.y);
                        // Surround tiles already of the painting faction keep their centre status
                        // (a former centre takes the new centre level, an edge stays 0); tiles
                        // taken from another faction become edges. Positions off the grid are
                        // skipped.
                        if (mPaintMarkMap.TryGetMark(surroundPosX, surroundPosY, ref surroundMark))
                        {
                            if (surroundMark.Faction == copyMark.Faction)
                            {
                                if (surroundMark.CenterBrushLevel != 0)
                                {
                                    copyMark.CenterBrushLevel = sourceLevel;
                                }
                                else
                                {
                                    copyMark.CenterBrushLevel = surroundMark.CenterBrushLevel;
                                }
                            }
                            else
                            {
                                copyMark.CenterBrushLevel = 0;
                            }

                            mPaintMarkMap.TrySetMark(surroundPosX, surroundPosY, ref copyMark);
                        }
                    }
                }

                // Normalised by grid size: mapPos (34.5, 69.5) on the 69 x 139 grid gives (0.5,
                // 0.5). Fired only when the stroke was accepted.
                if (OnPaintEvent != null)
                {
                    var normalizedPos = mapPos;
                    normalizedPos.x /= Fix.Ratio(mPaintMarkMap.Width, 1);
                    normalizedPos.y /= Fix.Ratio(mPaintMarkMap.Height, 1);

                    OnPaintEvent.Invoke(normalizedPos, brush);
                }
            }

            Log("doPaint.end[{0},{1}]", mapPos.x, mapPos.y);

            return canDrawOrOverride;
        }

        /// <summary>
        /// Scales the brush's radius in tiles by the length of the tile-size vector, a tile
        /// diagonal: with 0.5 x 0.5 tiles a radius of 2 becomes about 1.414 world units. An unknown
        /// brush gives zero.
        /// </summary>
        public Fix GetBrushCollidarRadius(byte burshID, byte brushLevel)
        {
            var brush = mBrushManager.getBaseBursh(burshID, brushLevel);
            if (brush != null)
            {
                return (Fix)brush.CollidarRadius*TileSizeInWorld.GetMagnitude();
            }
            return Fix.Zero;
        }

        /// <summary>
        /// Returns the affected-tile count from the pre-check, not a count taken after painting,
        /// and 0 when the stroke was blocked or ignored.
        /// </summary>
        public Fix PaintOnWorldPos(Fix timestamp, Fix x, Fix y, byte brushID, byte brushLevel, byte faction)
        {
            var mapPos = WorldPos2MapPosition(x, y);
            var result = paintOnMapPos(timestamp, mapPos, brushID, brushLevel, faction);
            switch (result.State)
            {
                case PaintResultState.Succeed:
                    return result.Context.getEffectedTileCount();
            }

            return 0;
        }

        /// <summary>
        /// Paints a filled disc of tiles, each as a full centre stroke. Example: radius 1.25 world
        /// units is 2.5 tiles, so offsets -2..2 are scanned and those with x² + y² ≤ 6.25 are kept;
        /// the four (±2, ±2) corners (8) drop out, leaving 21 offsets before the side-blocking
        /// filter.
        /// </summary>
        public Fix PaintCircle(Fix timestamp, FixVec2 centerWorldPos, Fix radius, byte brushId, byte pBrushLevel,
            Faction faction)
        {
            // Every tile in the disc is drawn at the level GetLargerBrushLevel(2) returns for the
            // base brush, and the same level sets how far isBrushTwoSidesBlocked looks.
            var tempBrush = mBrushManager.getBaseBursh(brushId, pBrushLevel);
            var borderBrushLevel = tempBrush.GetLargerBrushLevel(2);

            var mapPos = WorldPos2MapPosition(centerWorldPos);
            var mapRadius = WorldLength2MapLength(radius);
            var floorRadius = FixMath.Floor(mapRadius);
            var radiusSquare = mapRadius * mapRadius;

            var offsetPosList = new List<TVector2<Fix>>();
            var offsetPos = default(FixVec2);
            for (var offsetY = -floorRadius; offsetY <= floorRadius; offsetY += Fix.One)
            {
                for (var offsetX = -floorRadius; offsetX <= floorRadius; offsetX += Fix.One)
                {
                    var offsetSquare = offsetX * offsetX + offsetY * offsetY;
                    if (offsetSquare > radiusSquare)
                    {
                        continue;
                    }

                    offsetPos.x = mapPos.x + offsetX;
                    offsetPos.y = mapPos.y + offsetY;
                    if (isBrushTwoSidesBlocked(offsetPos, borderBrushLevel))
                    {
                        continue;
                    }

                    offsetPosList.Add(new TVector2<Fix>(offsetX, offsetY));
                }
            }

            // Nearest offsets come first, so the centre is painted before the rim; offsets are
            // whole numbers, so the difference cast to int is exact. List.Sort is unstable, so
            // offsets at equal distance have no fixed order.
            offsetPosList.Sort((left, right) =>
                (int) (left.x * left.x + left.y * left.y - (right.x * right.x + right.y * right.y)));

            var result = new MapPaintResult();

            result.Context = checkMapTilesAround(mapPos, offsetPosList, (byte) faction);
            // The total is tested before HasOverrideTile here because its fallback of 1 would
            // otherwise let a disc lying wholly out of bounds through.
            if (result.Context.getTotalTileCount() <= 0)
            {
                return 0;
            }

            if (result.Context.HasOverrideTile() == false)
            {
                return 0;
            }

            var paintCount = 0;
            var currentOffsetPos = default(FixVec2);
            foreach (var o in offsetPosList)
            {
                currentOffsetPos.x = mapPos.x + o.x;
                currentOffsetPos.y = mapPos.y + o.y;
                var brush = getPaintBrush(brushId, borderBrushLevel, (byte) faction);
                if (doPaint(timestamp, currentOffsetPos, brush, (byte) faction, true))
                {
                    ++paintCount;
                }
            }

            Log("PaintCircle.paintCount={0}", paintCount);
            Log("PaintCircle{0}", result.Context.Dump());

            // The return value is the pre-check's affected-tile count; paintCount only feeds the
            // log.
            return result.Context.getEffectedTileCount();
        }

        public int TotalTileCount
        {
            get { return mPaintMarkMap.Count; }
        }

        /// <summary>
        /// Returns the live counting dictionary that TrySetMark keeps up to date, not a copy;
        /// changing it changes the counts.
        /// </summary>
        public Dictionary<byte, int> GetPaintResultQuick()
        {
            return mPaintMarkMap.mFactionTilesDict;
        }

        /// <summary>
        /// Recounts by scanning all Width x Height tiles; only factions actually present get a key,
        /// so a grid with no Red tiles has no Red entry.
        /// </summary>
        public Dictionary<byte, int> GetPaintResult()
        {
            var result = new Dictionary<byte, int>();
            for (int row = 0; row < mPaintMarkMap.Height; ++row)
            {
                for (int column = 0; column < mPaintMarkMap.Width; ++column)
                {
                    var mark = PaintMark.Empty;
                    if (mPaintMarkMap.TryGetMark(column, row, ref mark) == true)
                    {
                        if (result.ContainsKey(mark.Faction) == true)
                        {
                            result[mark.Faction] += 1;
                        }
                        else
                        {
                            result.Add(mark.Faction, 1);
                        }
                    }
                }
            }

            return result;
        }

        public Color GetFactionColor(byte faction)
        {
            return mFactionColorManager.GetFactionColor(faction);
        }

        public Color GetEffectColor(byte faction)
        {
            return mFactionColorManager.GetEffectColor(faction);
        }

        public DisplayColorSchema GetColorSchema(byte faction)
        {
            return mFactionColorManager.GetColorSchema(faction);
        }

        /// <summary>
        /// Returns Faction.None when the position has no mark, as for positions off the grid.
        /// </summary>
        public byte GetFactionOnWorldPos(Fix x, Fix y)
        {
            var mapPos = WorldPos2MapPosition(x, y);
            var currentMark = PaintMark.Empty;
            if (mPaintMarkMap.TryGetMark(mapPos, ref currentMark))
            {
                return currentMark.Faction;
            }

            return (byte) Faction.None;
        }

        /// <summary>
        /// False for tiles off the grid; otherwise the filter decides on the tile's faction byte.
        /// </summary>
        public bool IsMapTileFactionMatch(int mapPosX, int mapPosY, FactionFilter factionFilter)
        {
            var mark = PaintMark.Empty;

            return mPaintMarkMap.TryGetMark(mapPosX, mapPosY, ref mark) && factionFilter.Invoke(mark.Faction);
        }

        /// <summary>
        /// Lazily yields tile positions around a centre, ring by ring. The rotation state is static
        /// and split only into Red and every other faction, so it is shared by all instances and
        /// all managers.
        /// </summary>
        public struct TileAroundEnumeratable : IEnumerable
        {
            static List<Vector2> startPool = new List<Vector2>()
            {
                new Vector2(-1, -1),
                new Vector2(1, 1),
                new Vector2(1, -1),
                new Vector2(-1, 1),
            };

            private static int startPoolIndexRedFaction = 0;
            private static int startPoolIndexBlueFaction = 0;
            private static bool clockWiseRedFaction = true;
            private static bool clockWiseBlueFaction = true;

            private PaintMarkManager mMgr;
            private int mMapPosX;
            private int mMapPosY;
            private int mMin;
            private int mMax;
            private bool mIgnoreAStarState;
            private Faction mFaction;

            public TileAroundEnumeratable(PaintMarkManager mgr, Faction faction, int mapPosX, int mapPosY, int min,
                int max, bool ignoreAStarState)
            {
                mMgr = mgr;
                mFaction = faction;
                mMapPosX = mapPosX;
                mMapPosY = mapPosY;
                mMin = min;
                mMax = max;
                mIgnoreAStarState = ignoreAStarState;
            }

            /// <summary>
            /// Each enumeration, not each construction, takes the next diagonal corner from
            /// startPool for its faction, wrapping after four, and flips the walking direction, so
            /// repeated enumerations for one faction start from rotating corners and alternate
            /// direction.
            /// </summary>
            public IEnumerator GetEnumerator()
            {
                var mark = PaintMark.Empty;

                Vector2 randomStart;
                bool randomClockWise;
                if (mFaction == Faction.Red)
                {
                    randomStart = startPool[startPoolIndexRedFaction++];
                    if (startPoolIndexRedFaction == startPool.Count)
                    {
                        startPoolIndexRedFaction = 0;
                    }

                    randomClockWise = clockWiseRedFaction;
                    clockWiseRedFaction = !clockWiseRedFaction;
                }
                else
                {
                    randomStart = startPool[startPoolIndexBlueFaction++];
                    if (startPoolIndexBlueFaction == startPool.Count)
                    {
                        startPoolIndexBlueFaction = 0;
                    }

                    randomClockWise = clockWiseBlueFaction;
                    clockWiseBlueFaction = !clockWiseBlueFaction;
                }


                // The walk starts on ring mMin at that corner; each return to a ring's start moves
                // the start one more step out diagonally and bumps currentLength, and the loop
                // ends when it reaches mMax. min must be at least 1: from a zero start the walk
                // circles ring 1 without reaching (0, 0) again, so the counter never grows.
                var startPosX = mMin * (int) randomStart.x;
                var startPosY = mMin * (int) randomStart.y;
                var currentPosX = startPosX;
                var currentPosY = startPosY;
                var currentLength = mMin;
                if (randomClockWise)
                {
                    // Example with min 1 and corner (-1, -1): the path runs (-1, 0), (-1, 1), (0,
                    // 1), (1, 1), (1, 0), (1, -1), (0, -1), then reaches (-1, -1) again, which
                    // jumps to (-2, -2) and ring 2.
                    while (currentLength < mMax)
                    {
                        if (currentPosX + currentPosY > 0)
                        {
                            if (currentPosX - currentPosY < 0)
                            {
                                ++currentPosX;
                            }
                            else
                            {
                                --currentPosY;
                            }
                        }
                        else if (currentPosX + currentPosY < 0)
                        {
                            if (currentPosX - currentPosY <= 0)
                            {
                                ++currentPosY;
                            }
                            else
                            {
                                --currentPosX;
                            }
                        }
                        else if (currentPosX < 0)
                        {
                            ++currentPosX;
                        }
                        else
                        {
                            --currentPosX;
                        }

                        if (currentPosX == startPosX
                            && currentPosY == startPosY)
                        {
                            startPosX += (int) randomStart.x;
                            startPosY += (int) randomStart.y;
                            currentPosX = startPosX;
                            currentPosY = startPosY;
                            ++currentLength;
                        }

                        var tempX = currentPosX + mMapPosX;
                        var tempY = currentPosY + mMapPosY;

                        // Positions on or outside the bounds, or blocked on the pathfinding map
                        // unless ignoreAStarState is set, are skipped; the rest are yielded as
                        // whole-number map positions when the grid holds a mark there.
                        if (mMgr.isTileBlocked(tempX, tempY, !mIgnoreAStarState))
                        {
                            continue;
                        }

                        if (mMgr.mPaintMarkMap.TryGetMark(tempX, tempY, ref mark))
                        {
                            yield return new FixVec2(Fix.Ratio(tempX, 1), Fix.Ratio(tempY, 1));
                        }
                    }
                }
                else
                {
                    // Walks each ring the opposite way: from (-1, -1) it goes (0, -1), (1, -1),
                    // (1, 0), (1, 1), (0, 1), (-1, 1), (-1, 0) and back to the start.
                    while (currentLength < mMax)
                    {
                        if (currentPosX >= 0 && currentPosY > 0)
                        {
                            if (currentPosX <= currentPosY)
                            {
                                --currentPosX;
                            }
                            else
                            {
                                ++currentPosY;
                            }
                        }
                        else if (currentPosX < 0 && currentPosY >= 0)
                        {
                            if (-currentPosX < currentPosY)
                            {
                                --currentPosX;
                            }
                            else
                            {
                                --currentPosY;
                            }
                        }
                        else if (currentPosY <= 0 && currentPosX < 0)
                        {
                            if (currentPosX < currentPosY)
                            {
                                --currentPosY;
                            }
                            else
                            {
                                ++currentPosX;
                            }
                        }
                        else if (currentPosX < -currentPosY)
                        {
                            ++currentPosX;
                        }
                        else
                        {
                            ++currentPosY;
                        }

                        if (currentPosX == startPosX
                            && currentPosY == startPosY)
                        {
                            startPosX += (int) randomStart.x;
                            startPosY += (int) randomStart.y;
                            currentPosX = startPosX;
                            currentPosY = startPosY;
                            ++currentLength;
                        }

                        var tempX = currentPosX + mMapPosX;
                        var tempY = currentPosY + mMapPosY;

                        if (mMgr.isTileBlocked(tempX, tempY, !mIgnoreAStarState))
                        {
                            continue;
                        }

                        if (mMgr.mPaintMarkMap.TryGetMark(tempX, tempY, ref mark))
                        {
                            yield return new FixVec2(Fix.Ratio(tempX, 1), Fix.Ratio(tempY, 1));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only builds the enumerable; the shared start rotation advances when it is iterated.
        /// </summary>
        public TileAroundEnumeratable GetTileAround(Faction faction, int mapPosX, int mapPosY, int min, int max,
            bool ignoreAStarState)
        {
            var it = new TileAroundEnumeratable(
                this,
                faction,
                mapPosX,
                mapPosY,
                min,
                max,
                ignoreAStarState);

            return it;
        }


        /// <summary>
        /// Outcome of paintOnMapPos; only Succeed lets PaintOnWorldPos return a non-zero count.
        /// </summary>
        public enum PaintResultState : byte
        {
            Succeed = 0,
            Blocked = 1,
            Ignored = 2,
        }

        protected class MapPaintCheckResult
        {
            public int AllTileCount { get; set; }
            public int NotInMarkMapTileount { get; set; }
            public int NotInAstarMapTileount { get; set; }
            public int NoneFactionTileCount { get; set; }
            public int OtherFactionTileCount { get; set; }
            public int OtherFactionAndCenterMarkTileCount { get; set; }
            public int SameFactionTileCount { get; set; }
            public int SameFactionAndCenterMarkTileCount { get; set; }

            /// <summary>
            /// Tiles a stroke can change: unowned, enemy, and own-faction edge tiles. Example: 21
            /// tiles with 10 unowned, 4 enemy and 7 own, 3 of them centres, give 10 + 4 + 4 = 18.
            /// </summary>
            public int getEffectedTileCount()
            {
                return NoneFactionTileCount + OtherFactionTileCount +
                       (SameFactionTileCount - SameFactionAndCenterMarkTileCount);
            }

            /// <summary>
            /// Subtracts both out-of-bounds counters; a tile counted in both is subtracted twice,
            /// so the result can reach zero or below.
            /// </summary>
            public int getTotalTileCount()
            {
                return AllTileCount - NotInMarkMapTileount - NotInAstarMapTileount;
            }

            /// <summary>
            /// Affected share of the in-bounds tiles; with no such tiles it returns 1, which
            /// paintOnMapPos relies on to reach its Blocked case.
            /// </summary>
            protected Fix getCanOverideTilePercent()
            {
                var total = getTotalTileCount();

                if (total > 0)
                {
                    return Fix.Ratio(getEffectedTileCount(), total);
                }

                return Fix.Ratio(1, 1);
            }

            public bool HasOverrideTile()
            {
                return getCanOverideTilePercent() > Fix.Zero;
            }

            public string Dump()
            {
                return string.Format(
                    "AllTileCount:{0},NotInMarkMapTileount:{1},NotInAstarMapTileount:{2},NoneFactionTileCount:{3},OtherFactionTileCount:{4},SameFactionTileCount:{5}",
                    AllTileCount, NotInMarkMapTileount, NotInAstarMapTileount, NoneFactionTileCount,
                    OtherFactionTileCount, SameFactionTileCount);
            }
        }

        /// <summary>
        /// Pairs the outcome with the pre-check tallies that PaintOnWorldPos reads its count from.
        /// </summary>
        protected class MapPaintResult
        {
            public PaintResultState State { get; set; }

            public MapPaintCheckResult Context { get; set; }
        }
    }
}
