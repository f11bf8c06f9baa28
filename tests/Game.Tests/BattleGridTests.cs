using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.QuadTree;
using Assets.Plugins.SC.Basic.FixNum;
using Assets.Target.App.Game.Utils;
using DALRITRO.Basic.FixNum;
using Xunit;

namespace Game.Tests
{
    // Lockstep input packing, paint brush tiles and the wall tree the movers query.
    public class BattleGridTests
    {
        [Fact]
        public void Face_direction_and_turn_serial_share_one_int_as_sender_and_receiver_pack_them()
        {
            // The faces include the zero vector and a normalised diagonal, so a code near the top
            // of the encoder's range is packed as well.
            var faces = new[] { FixVec2.Zero, new FixVec2(1, 0), new FixVec2(0, -1), FixHelper.CalcForward(FixVec2.Zero, new FixVec2(-3, 4)) };
            foreach (var face in faces)
            {
                // Serials up to 65535 come back whole, so the left part holds at least 16 bits and
                // the code never spills into it.
                foreach (var serial in new[] { 0, 1, 4095, 32767, 65535 })
                {
                    int code = FixHelper.EncodeNormalizedFixVec2(face);
                    int bit = BitHelper.SetLeft(code, serial);
                    Assert.Equal(serial, BitHelper.GetLeftBit(bit));
                    Assert.Equal(code, BitHelper.GetRightBit(bit));
                }
            }
            // the largest code the encoder gives
            Assert.Equal(23040, BitHelper.GetRightBit(BitHelper.SetLeft(23040, 32767)));
        }

        [Fact]
        public void Brush_tiles_are_a_disc_of_the_brush_size_and_the_rim_is_what_the_centre_leaves()
        {
            // A disc of brush size s: 1, 5, 9, 13 and 21 tiles for sizes 1 to 5.
            Assert.Equal(new[] { 1, 5, 9, 13, 21 }, new byte[] { 1, 2, 3, 4, 5 }.Select(s => TileMath.GetTileSurroundList(s).Count));
            foreach (var t in TileMath.GetTileSurroundList(6))
            {
                // The radius is half the size: (2x)² + (2y)² <= 6². For example, (3, 0) is on the
                // rim, since 4 * 9 = 36.
                Assert.True(4 * ((int)t.x * (int)t.x + (int)t.y * (int)t.y) <= 36);
            }

            var all = TileMath.GetTileSurroundList(3);
            var centre = TileMath.GetTileSurroundList(2);
            var rim = TileMath.TileSlice(all, centre);
            // Size 3 (9 tiles) less size 2 (5 tiles) leaves the 4 diagonal corners.
            Assert.Equal(4, rim.Count);
            Assert.All(rim, t => Assert.True(t.x != 0 && t.y != 0));
            // TileSlice keeps the tiles of the first list that are not in the second, and the
            // centre lies inside the whole.
            Assert.Empty(TileMath.TileSlice(centre, all));
        }

        [Fact]
        public void Wall_tree_finds_the_cells_a_swept_box_crosses()
        {
            // a 40 x 40 grid of 0.5 cells with a wall column at x = 10 (world 5.0 .. 5.5), open at rows 20..21
            Fix step = Fix.Half;
            // 40 cells of 0.5 make the tree 20 by 20 world units.
            var tree = new QuadTree(new FixRect(0, 0, step * 40, step * 40));
            var walls = new List<FixRect>();
            for (int z = 0; z < 40; ++z)
            {
                if (z == 20 || z == 21) continue;
                var cell = new FixRect(step * 10, step * z, step, step);
                walls.Add(cell);
                tree.Insert(cell);
            }

            // moving right into the wall, as LogicSimple2DMoverComponent.MoveStep queries it
            Assert.Single(tree.Query(Swept(new FixVec2(Fix.Ratio(48, 10), 2), new FixVec2(Fix.Ratio(52, 10), 2))));
            // through the gap, along a line of zero height
            Assert.Empty(tree.Query(Swept(new FixVec2(4, Fix.Ratio(105, 10)), new FixVec2(6, Fix.Ratio(105, 10)))));
            // a cell holds its near edge, not its far edge (as grid indices round down)
            Assert.Equal(2, tree.Query(Swept(new FixVec2(4, 1), new FixVec2(5, Fix.Ratio(15, 10)))).Count);
            // x 5.5 is the far edge of column 10, so a box starting there meets no wall.
            Assert.Empty(tree.Query(Swept(new FixVec2(Fix.Ratio(55, 10), 1), new FixVec2(6, 3))));
            // a box over the whole column meets every wall cell once
            var all = tree.Query(new FixRect(Fix.Ratio(49, 10), -1, Fix.Ratio(7, 10), 30));
            Assert.Equal(walls.Count, all.Count);
            // No cell comes back twice.
            Assert.Equal(walls.Count, all.Distinct().Count());
        }

        /// <summary>
        /// This spans the two points in either order. An axis where they agree gets zero size.
        /// </summary>
        static FixRect Swept(FixVec2 from, FixVec2 to)
        {
            return new FixRect(FixMath.Min(from.x, to.x), FixMath.Min(from.y, to.y), FixMath.Abs(from.x - to.x), FixMath.Abs(from.y - to.y));
        }
    }
}
