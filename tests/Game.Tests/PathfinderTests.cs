/*
 * Builds a small blocker grid by hand and installs it as Map.Instance.MapBlocker. It then checks
 * four things: the A* path round a wall, the straight-line pass test, what the scene's wall tree
 * holds, and a single move step toward the wall.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.QuadTree;
using Assets.Plugins.SC.Basic.FixNum;
using DALRITRO.Basic.BundleResource;
using DALRITRO.Basic.FixNum;
using DALRITRO.Basic.Navigation.AStar;
using UnityEngine;
using selritor.sync.controllers.game.actors.role;
using Xunit;

namespace Game.Tests
{
    // The map's blocker grid as Map.LoadMap hands it to the A* pathfinder and the wall tree.
    // Its objects stand in the shared scene, which the tests that start the game empty: same collection.
    [Collection("Engine")]
    public class PathfinderTests
    {
        // 12 x 8 cells of 0.5; a wall at x = 6 with a gap at z = 6
        static BlockerBehavior LoadBlocker(bool gap)
        {
            // 12 × 8 cells of 0.5 make a 6 × 4 world area; the wall column x = 6 covers world x
            // 3.0 to 3.5.
            var blocker = new GameObject("blocker").AddComponent<BlockerBehavior>();
            blocker.mapWidth = 12;
            blocker.mapHeight = 8;
            blocker.mapGridSize = 0.5f;
            blocker.blocks = new byte[12 * 8];
            for (int z = 0; z < 8; ++z)
            {
                if (!(gap && z == 6))
                {
                    blocker.setBlock(6, z, 1);
                }
            }
            // The wall-tree checks rely on this assignment refreshing
            // QuadTreeHelper.SceneQuadTree.
            Map.Instance.MapBlocker = blocker;
            return blocker;
        }

        static FixVec2 World(float x, float z)
        {
            // World coordinates are turned into the fixed-point values the pathfinder works in.
            return new FixVec2(FixHelper.Float2Fix(x), FixHelper.Float2Fix(z));
        }

        [Fact]
        public void A_star_goes_round_the_wall_through_the_gap_in_steps_of_one_cell()
        {
            var blocker = LoadBlocker(true);
            var finder = new Pathfinder(blocker.mapWidth, blocker.mapHeight);
            var path = new Queue<FixVec2>();

            // At 0.5 per cell, (1.2, 0.7) lies in cell (2, 1) and (5.2, 0.7) in cell (10, 1), on
            // opposite sides of the wall.
            Assert.True(finder.FindPathAsQueue(path, World(1.2f, 0.7f), World(5.2f, 0.7f), true));

            // The queue holds only the steps after the start, so the start cell is added first.
            var cells = new List<FixVec2> { blocker.global2GridFix(World(1.2f, 0.7f)) };
            cells.AddRange(path.Select(p => blocker.global2GridFix(p)));
            Assert.Equal(new FixVec2(10, 1), new FixVec2((int)cells.Last().x, (int)cells.Last().y));
            // The only opening is the gap cell (6, 6), so the path must pass through it.
            Assert.Contains(cells, c => (int)c.x == 6 && (int)c.y == 6);
            for (int i = 1; i < cells.Count; ++i)
            {
                // Every step lands on a free cell and moves at most one cell on each axis, so
                // diagonal steps are allowed.
                Assert.False(blocker.isBlock(cells[i]));
                Assert.InRange(System.Math.Abs((int)cells[i].x - (int)cells[i - 1].x), 0, 1);
                Assert.InRange(System.Math.Abs((int)cells[i].y - (int)cells[i - 1].y), 0, 1);
            }
            // the recorded grid is the path with its start cell
            Assert.Equal(cells.Count, blocker.mCurrentAstarPath.Count);

            // The row at z 0.7 (cell row 1) crosses the wall, while the row at z 3.2 (cell row 6)
            // runs through the gap.
            Assert.False(finder.CanPass(World(1.2f, 0.7f), World(5.2f, 0.7f)));
            Assert.True(finder.CanPass(World(1.2f, 3.2f), World(5.2f, 3.2f)));
        }

        [Fact]
        public void No_path_through_a_closed_wall_and_the_wall_tree_follows_the_loaded_map()
        {
            var blocker = LoadBlocker(false);
            var finder = new Pathfinder(blocker.mapWidth, blocker.mapHeight);
            var path = new Queue<FixVec2>();
            Assert.False(finder.FindPathAsQueue(path, World(1.2f, 0.7f), World(5.2f, 0.7f), false));
            Assert.Empty(path);

            // rows z = 6 and z = 2, from x = 1 to 5 (the wall stands at 3.0 .. 3.5)
            var gapRow = new FixRect(1, Fix.Ratio(32, 10), 4, 0);
            var wallRow = new FixRect(1, Fix.Ratio(12, 10), 4, 0);
            // With the wall closed, each query row meets exactly one entry in the tree.
            Assert.Single(QuadTreeHelper.SceneQuadTree.Query(gapRow));
            Assert.Single(QuadTreeHelper.SceneQuadTree.Query(wallRow));
            LoadBlocker(true);
            // With the gap open, row 6 is clear while row 2 still meets the wall.
            Assert.Empty(QuadTreeHelper.SceneQuadTree.Query(gapRow));
            Assert.Single(QuadTreeHelper.SceneQuadTree.Query(wallRow));
        }

        [Fact]
        public void A_role_walking_straight_at_the_wall_stops_there_and_does_not_slide_along_it()
        {
            LoadBlocker(false);
            var start = World(2.9f, 1.2f);
            FixVec2 end;
            // The start at x 2.9 is 0.1 short of the wall, and the direction is straight along +x.
            LogicSimple2DMoverComponent.MoveStep(start, new FixVec2(1, 0), Fix.Ratio(1, 30), 6, Fix.One, out end);
            // The end equals the start: the role does not step up to the wall and does not drift
            // in z.
            Assert.Equal(start, end);
        }
    }
}
