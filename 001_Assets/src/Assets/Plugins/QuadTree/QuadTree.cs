/*
 * Spatial index over fixed-point rectangles. Insert pushes each rectangle down to the deepest node
 * whose quadrant fully contains it, and Query descends only into quadrants that overlap the search
 * area. A leaf becomes four quadrant children once it holds more than MAX_ITEMS entries and is
 * shallower than MAX_DEPTH. Rectangles that straddle a quadrant edge stay in the parent. Nothing
 * can be removed, so the tree only grows.
 */
using System.Collections.Generic;
using Assets.Plugins.SC.Basic.FixNum;
using DALRITRO.Basic.FixNum;

namespace Assets.Plugins.QuadTree
{
    /// <summary>
    /// 存放静态矩形(如墙体格子)的四叉树, 按区域查询相交的矩形
    /// </summary>
    public class QuadTree
    {
        private const int MAX_ITEMS = 8;
        private const int MAX_DEPTH = 8;

        private readonly FixRect mBounds;
        private readonly int mDepth;
        private readonly List<FixRect> mItems = new List<FixRect>();
        /// <summary>
        /// Null while the node is a leaf; after split, four children that together cover mBounds.
        /// </summary>
        private QuadTree[] mChildren;

        public QuadTree(FixRect bounds) : this(bounds, 0)
        {
        }

        private QuadTree(FixRect bounds, int depth)
        {
            mBounds = bounds;
            mDepth = depth;
        }

        public void Insert(FixRect rect)
        {
            if (mChildren != null)
            {
                var child = findChildContaining(rect);
                if (child != null)
                {
                    child.Insert(rect);
                    return;
                }
            }

            // Reached when the node is a leaf or no child fully contains rect, so a node that has
            // already split can still collect any number of straddling items.
            mItems.Add(rect);

            if (mChildren == null && mItems.Count > MAX_ITEMS && mDepth < MAX_DEPTH)
            {
                split();
            }
        }

        /// <summary>
        /// 与area相交的所有矩形
        /// </summary>
        public List<FixRect> Query(FixRect area)
        {
            var result = new List<FixRect>();
            query(area, result);
            return result;
        }

        private void query(FixRect area, List<FixRect> result)
        {
            foreach (var item in mItems)
            {
                if (item.Overlaps(area))
                {
                    result.Add(item);
                }
            }

            if (mChildren != null)
            {
                foreach (var child in mChildren)
                {
                    // Every item in a child lies inside that child's bounds, so a child whose
                    // bounds miss the area can be skipped whole.
                    if (child.mBounds.Overlaps(area))
                    {
                        child.query(area, result);
                    }
                }
            }
        }

        private void split()
        {
            // Halving rounds down in raw units, so the right and top children take the remainder:
            // a width of 3 raw units splits into 1 and 2, and the four quadrants still tile
            // mBounds.
            var halfWidth = mBounds.width * Fix.Half;
            var halfHeight = mBounds.height * Fix.Half;
            var midX = mBounds.x + halfWidth;
            var midY = mBounds.y + halfHeight;
            mChildren = new QuadTree[]
            {
                new QuadTree(new FixRect(mBounds.x, mBounds.y, halfWidth, halfHeight), mDepth + 1),
                new QuadTree(new FixRect(midX, mBounds.y, mBounds.xMax - midX, halfHeight), mDepth + 1),
                new QuadTree(new FixRect(mBounds.x, midY, halfWidth, mBounds.yMax - midY), mDepth + 1),
                new QuadTree(new FixRect(midX, midY, mBounds.xMax - midX, mBounds.yMax - midY), mDepth + 1),
            };

            // Items are copied out and re-inserted so each one moves into a quadrant that fully
            // contains it; a child may split again in turn.
            var items = new List<FixRect>(mItems);
            mItems.Clear();
            foreach (var item in items)
            {
                var child = findChildContaining(item);
                if (child != null)
                {
                    child.Insert(item);
                }
                else
                {
                    mItems.Add(item);
                }
            }
        }

        private QuadTree findChildContaining(FixRect rect)
        {
            foreach (var child in mChildren)
            {
                // Contains is closed on all sides, so a rectangle lying exactly on a shared edge
                // goes to the first matching child in array order.
                if (child.mBounds.Contains(rect))
                {
                    return child;
                }
            }
            return null;
        }
    }
}
