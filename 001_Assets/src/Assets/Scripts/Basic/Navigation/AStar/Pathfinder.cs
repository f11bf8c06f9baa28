/*
 * Runs 8-direction A* over the cells of the current map's blocker and tests straight-line
 * passability across the same cells. Both methods convert world positions to cell coordinates
 * through the blocker, and a cell outside the width and height given to the constructor counts as
 * blocked. The cost, parent and closed arrays are allocated once and reset at the start of each
 * search, so an instance reuses its memory but holds only one search's state at a time.
 */
using System.Collections.Generic;
using DALRITRO.Basic.BundleResource;
using DALRITRO.Basic.FixNum;

namespace DALRITRO.Basic.Navigation.AStar
{
    /// <summary>
    /// 地图阻挡格子上的A*寻路(8方向, 斜走不切墙角); 阻挡数据取自当前地图的BlockerBehavior, 坐标为世界坐标
    /// </summary>
    public class Pathfinder
    {
        /// <summary>
        /// 14/10 approximates √2, so integer costs still make a diagonal step dearer than a
        /// straight one.
        /// </summary>
        private const int STRAIGHT_COST = 10;
        private const int DIAGONAL_COST = 14;

        /// <summary>
        /// The two tables are read at the same index: the first four entries are straight steps and
        /// the last four are diagonal.
        /// </summary>
        private static readonly int[] sStepX = { 1, -1, 0, 0, 1, 1, -1, -1 };
        private static readonly int[] sStepY = { 0, 0, 1, -1, 1, -1, 1, -1 };

        private readonly int mWidth;
        private readonly int mHeight;
        /// <summary>
        /// Flat arrays indexed by y * width + x. mCost holds the best cost found so far
        /// (int.MaxValue for unreached cells), and mParent the cell it was reached from (-1 for
        /// none).
        /// </summary>
        private readonly int[] mCost;
        private readonly int[] mParent;
        private readonly bool[] mClosed;

        public Pathfinder(int width, int height)
        {
            mWidth = width;
            mHeight = height;
            mCost = new int[width * height];
            mParent = new int[width * height];
            mClosed = new bool[width * height];
        }

        /// <summary>
        /// 从start到end寻路, 把沿途格子的中心(世界坐标, 不含起点格)依次放进result;
        /// recordGrid为true时把路径格子记到BlockerBehavior.mCurrentAstarPath(显示用)
        /// </summary>
        public bool FindPathAsQueue(Queue<FixVec2> result, FixVec2 start, FixVec2 end, bool recordGrid)
        {
            var blocker = Map.Instance.MapBlocker;
            FixVec2 startGrid = blocker.global2GridFix(start);
            FixVec2 endGrid = blocker.global2GridFix(end);
            int startX = (int)startGrid.x;
            int startY = (int)startGrid.y;
            int endX = (int)endGrid.x;
            int endY = (int)endGrid.y;
            // A blocked or out-of-range start or end fails at once and leaves result untouched.
            if (!isPassable(blocker, startX, startY) || !isPassable(blocker, endX, endY))
            {
                return false;
            }

            int startIndex = startY * mWidth + startX;
            int endIndex = endY * mWidth + endX;
            for (int i = 0; i < mCost.Length; ++i)
            {
                mCost[i] = int.MaxValue;
                mParent[i] = -1;
                mClosed[i] = false;
            }

            var open = new PriorityQueue<int, long>();
            mCost[startIndex] = 0;
            // The open set is never updated in place: a cell can be queued again with a lower
            // cost, and the stale copies are dropped by the closed check when they come out.
            open.Enqueue(startIndex, priority(0, estimate(startX, startY, endX, endY)));
            bool found = false;
            while (open.Count > 0)
            {
                int index = open.Dequeue();
                if (mClosed[index])
                {
                    continue;
                }
                mClosed[index] = true;
                // Testing for the end cell when it is taken out, not when it is first reached,
                // lets a cheaper route found later replace the first one.
                if (index == endIndex)
                {
                    found = true;
                    break;
                }

                int x = index % mWidth;
                int y = index / mWidth;
                for (int dir = 0; dir < sStepX.Length; ++dir)
                {
                    int nextX = x + sStepX[dir];
                    int nextY = y + sStepY[dir];
                    if (!isPassable(blocker, nextX, nextY))
                    {
                        continue;
                    }

                    bool diagonal = sStepX[dir] != 0 && sStepY[dir] != 0;
                    // A diagonal step must not cut a corner: going from (2,2) to (3,3) needs both
                    // (3,2) and (2,3) open.
                    if (diagonal && (!isPassable(blocker, nextX, y) || !isPassable(blocker, x, nextY)))
                    {
                        continue;
                    }

                    int nextIndex = nextY * mWidth + nextX;
                    int cost = mCost[index] + (diagonal ? DIAGONAL_COST : STRAIGHT_COST);
                    // Only a strictly cheaper cost replaces the stored one, so on a tie the first
                    // parent found is kept.
                    if (mClosed[nextIndex] || cost >= mCost[nextIndex])
                    {
                        continue;
                    }
                    mCost[nextIndex] = cost;
                    mParent[nextIndex] = index;
                    open.Enqueue(nextIndex, priority(cost, estimate(nextX, nextY, endX, endY)));
                }
            }

            if (!found)
            {
                return false;
            }

            var path = new List<int>();
            // Walks parents back from the end. The start's parent stays -1 because the start is
            // closed first and never relaxed again, which ends the walk.
            for (int index = endIndex; index != -1; index = mParent[index])
            {
                path.Add(index);
            }
            path.Reverse();

            if (recordGrid)
            {
                // The recorded path holds cell coordinates and includes the start cell, unlike
                // result.
                blocker.mCurrentAstarPath.Clear();
            }
            for (int i = 0; i < path.Count; ++i)
            {
                int x = path[i] % mWidth;
                int y = path[i] / mWidth;
                if (recordGrid)
                {
                    blocker.mCurrentAstarPath.Add(new FixVec2(x, y));
                }
                if (i > 0)
                {
                    // Each queued point is the world position of the cell centre, (x + 0.5, y +
                    // 0.5). Points are appended to whatever the queue already holds, and when
                    // start and end share a cell nothing is added but the call still succeeds.
                    result.Enqueue(blocker.grid2GlobalFix(new FixVec2(x + Fix.Half, y + Fix.Half)));
                }
            }
            return true;
        }

        /// <summary>
        /// from到to的直线经过的格子是否都不阻挡
        /// </summary>
        public bool CanPass(FixVec2 from, FixVec2 to)
        {
            var blocker = Map.Instance.MapBlocker;
            FixVec2 fromGrid = blocker.global2GridFix(from);
            FixVec2 toGrid = blocker.global2GridFix(to);
            int x = (int)fromGrid.x;
            int y = (int)fromGrid.y;
            int endX = (int)toGrid.x;
            int endY = (int)toGrid.y;
            int countX = System.Math.Abs(endX - x);
            int countY = System.Math.Abs(endY - y);
            int signX = endX > x ? 1 : -1;
            int signY = endY > y ? 1 : -1;

            if (!isPassable(blocker, x, y))
            {
                return false;
            }
            // Steps cell by cell along the line between the two cell centres, visiting every cell
            // the line enters. From (0,0) to (2,1) it visits (1,0), (1,1) and (2,1). When both
            // cells are the same, the loop never runs and only the start cell is checked.
            for (int ix = 0, iy = 0; ix < countX || iy < countY;)
            {
                // Compares where the line next crosses a vertical and a horizontal cell edge,
                // measured from the centre in half-cell units; the long casts keep the products
                // from wrapping. A negative value means the vertical edge comes first, so x
                // advances, and zero means the line passes exactly through a corner.
                long decision = (long)(1 + 2 * ix) * countY - (long)(1 + 2 * iy) * countX;
                if (decision == 0)
                {
                    // 正好穿过格子的角: 两侧的格子都要能走
                    if (!isPassable(blocker, x + signX, y) || !isPassable(blocker, x, y + signY))
                    {
                        return false;
                    }
                    x += signX;
                    y += signY;
                    ++ix;
                    ++iy;
                }
                else if (decision < 0)
                {
                    x += signX;
                    ++ix;
                }
                else
                {
                    y += signY;
                    ++iy;
                }

                if (!isPassable(blocker, x, y))
                {
                    return false;
                }
            }
            return true;
        }

        private bool isPassable(BlockerBehavior blocker, int x, int y)
        {
            return x >= 0 && x < mWidth && y >= 0 && y < mHeight && !blocker.isBlock(x, y);
        }

        private static int estimate(int x, int y, int endX, int endY)
        {
            int dx = System.Math.Abs(endX - x);
            int dy = System.Math.Abs(endY - y);
            int diagonal = System.Math.Min(dx, dy);
            // Octile distance in the same units as the step costs: dx = 5 and dy = 2 give 2·14 +
            // 3·10 = 58.
            return diagonal * DIAGONAL_COST + (dx + dy - 2 * diagonal) * STRAIGHT_COST;
        }

        // f值相同时先取离终点近的
        private static long priority(int cost, int estimate)
        {
            // f = cost + estimate fills the high 32 bits and the estimate fills the low 32, so one
            // long orders by f first and by estimate second: f 58 with h 30 sorts before f 58 with
            // h 40.
            return ((long)(cost + estimate) << 32) | (uint)estimate;
        }
    }
}
