/*
 * Caches one quad tree of blocked map cells and rebuilds it whenever Map.Instance.MapBlocker is a
 * different reference from the one it was built from. A null blocker gives an empty zero-size
 * tree, which is then kept until a blocker appears.
 */
using Assets.Plugins.SC.Basic.FixNum;
using DALRITRO.Basic.BundleResource;
using DALRITRO.Basic.FixNum;

namespace Assets.Plugins.QuadTree
{
    /// <summary>
    /// 场景的静态墙体四叉树: 由当前地图阻挡数据(BlockerBehavior)的阻挡格子建成, 地图换了就重建
    /// </summary>
    public static class QuadTreeHelper
    {
        private static QuadTree sSceneQuadTree;
        private static BlockerBehavior sBuiltFrom;

        public static QuadTree SceneQuadTree
        {
            get
            {
                var blocker = Map.Instance.MapBlocker;
                if (sSceneQuadTree == null || sBuiltFrom != blocker)
                {
                    sSceneQuadTree = build(blocker);
                    sBuiltFrom = blocker;
                }
                return sSceneQuadTree;
            }
        }

        private static QuadTree build(BlockerBehavior blocker)
        {
            if (blocker == null)
            {
                return new QuadTree(new FixRect(Fix.Zero, Fix.Zero, Fix.Zero, Fix.Zero));
            }

            // 与BlockerBehavior.grid2GlobalFix的格子大小一致
            Fix step = Fix.Ratio((int)(blocker.mapGridSize * 100), 100);
            // The grid size is truncated to hundredths, e.g. 0.5 gives Ratio(50, 100) = 0.5. The
            // root spans mapWidth × mapHeight cells, so every cell rectangle fits inside it.
            var tree = new QuadTree(new FixRect(Fix.Zero, Fix.Zero, step * blocker.mapWidth, step * blocker.mapHeight));
            for (int z = 0; z < blocker.mapHeight; ++z)
            {
                for (int x = 0; x < blocker.mapWidth; ++x)
                {
                    if (blocker.isBlock(x, z))
                    {
                        // Each blocked cell is inserted as its own step-sized square; neighbouring
                        // cells are not merged.
                        tree.Insert(new FixRect(step * x, step * z, step, step));
                    }
                }
            }
            return tree;
        }
    }
}
