/*
 * Checks that the fixed-point maths gives exact, repeatable bits. Two SyncRandom instances stay in
 * step. Property changes and a movement loop reach known raw values. Directions are unit length
 * and survive a round trip through the short wire code. Degree-based trigonometry lands near known
 * values. MarkMap stores a mark per tile. Near compares raw integers within a tolerance where a
 * result is an approximation.
 */
using System.Collections.Generic;
using DALRITRO.AbilitySystem.Properties;
using DALRITRO.Basic.Collections;
using DALRITRO.Basic.FixNum;
using DALRITRO.Sync.Controllers;
using Xunit;

namespace Game.Tests
{
    // Lockstep: every client must compute the same bits from the same inputs.
    public class FixNumTests
    {
        static void Near(Fix expected, Fix actual, int rawTolerance = 4)
        {
            // The raw integer is compared, so the default tolerance of 4 is 4/65536 on 16 fraction
            // bits.
            Assert.InRange(actual.Raw, expected.Raw - rawTolerance, expected.Raw + rawTolerance);
        }

        [Fact]
        public void SyncRandom_same_seed_gives_the_same_forwards_inside_the_cone()
        {
            // Both instances start from the same state and advance together, so every draw must
            // match bit for bit.
            var a = new SyncRandom();
            var b = new SyncRandom();
            // The base direction points from the origin toward (-3, 4).
            var baseForward = FixHelper.CalcForward(FixVec2.Zero, new FixVec2(-3, 4));
            var baseAngle = FixHelper.CalcForwardAngle(baseForward);
            for (int i = 0; i < 50; ++i)
            {
                var fa = a.RandomForward(baseForward, 30);
                var fb = b.RandomForward(baseForward, 30);
                Assert.Equal(fa, fb);
                Assert.Equal(fa.GetHashCode(), fb.GetHashCode());
                Near(Fix.One, fa.GetMagnitude());
                var delta = FixHelper.CalcForwardAngle(fa) - baseAngle;
                // The random forward's angle from the base must stay inside the asserted bounds of
                // the 30-degree cone.
                Assert.InRange((float)delta, -30.01f, 29.01f);
            }
        }

        [Fact]
        public void Property_modifications_and_a_move_step_are_exact()
        {
            var hp = new Property();
            hp.OriginalValue = 100;
            // AddScale of 1/8 on 100 returns the amount it adds, 12.5. ConstantSub 45 then gives
            // 100 + 12.5 - 45 = 67.5, which is 135/2.
            Assert.Equal(Fix.Ratio(25, 2), hp.ApplyModification(Property.ModifiyOperation.AddScale, Fix.Ratio(1, 8)));
            hp.ApplyModification(Property.ModifiyOperation.ConstantSub, Fix.Ratio(45, 1));
            Assert.Equal(Fix.Ratio(135, 2), hp.Value);
            Assert.Equal(hp.Value.Raw, hp.GetContentHashCode());

            // position += forward * (speed * frame duration), 40 frames of 1/40 s at 6 units/s;
            // the expected bits follow from integer maths on 16 fraction bits (0.6 -> 39321, 1/40 -> 1638, ...)
            var frame = Fix.Ratio(1, 40);
            // From (1, 1) to (4, 5) is (3, 4), so forward is (0.6, 0.8). Each step moves by 6 *
            // 1638 = 9828 raw. For x, 39321 * 9828 >> 16 = 5896; for y the step is 7862. Forty
            // steps are added onto 65536, which is 1.0.
            var forward = FixHelper.CalcForward(new FixVec2(1, 1), new FixVec2(4, 5));
            var position = new FixVec2(1, 1);
            for (int i = 0; i < 40; ++i)
            {
                position = position + forward * (Fix.Ratio(6, 1) * frame);
            }
            Assert.Equal(new FixVec2(new Fix(65536 + 40 * 5896), new Fix(65536 + 40 * 7862)), position);
        }

        [Fact]
        public void Directions_are_unit_length_and_survive_the_wire()
        {
            // The difference (-7, 24) has length 25, so the unit forward is (-0.28, 0.96).
            var forward = FixHelper.CalcForward(new FixVec2(2, 3), new FixVec2(-5, 27));
            Near(Fix.One, forward.GetMagnitude());
            // Equal points give the zero vector instead of dividing by zero.
            Assert.Equal(FixVec2.Zero, FixHelper.CalcForward(new FixVec2(2, 3), new FixVec2(2, 3)));

            // Code 0 belongs to the zero vector; unit vectors encode between 1 and short.MaxValue,
            // so they fit in a short.
            Assert.Equal(0, FixHelper.EncodeNormalizedFixVec2(FixVec2.Zero));
            Assert.Equal(FixVec2.Zero, FixHelper.DecodeNormalizedFixVec2(0));
            foreach (var v in new[] { forward, new FixVec2(0, -1), new FixVec2(-1, 0), new FixVec2(1, 0) })
            {
                int code = FixHelper.EncodeNormalizedFixVec2(v);
                Assert.InRange(code, 1, short.MaxValue);
                var decoded = FixHelper.DecodeNormalizedFixVec2(code);
                // Decoding loses up to 20 raw units, but re-encoding the decoded vector gives the
                // same code, so repeated trips stay stable.
                Near(v.x, decoded.x, 20);
                Near(v.y, decoded.y, 20);
                Assert.Equal(code, FixHelper.EncodeNormalizedFixVec2(decoded));
            }
        }

        [Fact]
        public void Trigonometry_works_in_degrees()
        {
            // Angles are in degrees: cos 60 = 0.5, sin -90 = -1, and sin 570 = sin 210 = -0.5.
            Near(Fix.Half, FixMath.Cos(60));
            Near(-Fix.One, FixMath.Sin(-90));
            Near(Fix.Ratio(-1, 2), FixMath.Sin(Fix.Ratio(570, 1)));
            // Atan2 takes y first: (1, -1) gives 135 and (-2, 0) gives -90.
            Near(Fix.Ratio(135, 1), FixMath.Atan2(1, -1), 8);
            Near(Fix.Ratio(-90, 1), FixMath.Atan2(-2, 0), 8);
            var turned = FixHelper.RotateForwardWithAngle(new FixVec2(1, 0), 90);
            Near(Fix.Zero, turned.x);
            Near(Fix.One, turned.y);
            // Floor goes toward minus infinity (-2) and Ceiling gives -1. Round takes 2.5 up to 3,
            // not to the even 2. The int cast cuts toward zero, giving -1.
            Assert.Equal(Fix.Ratio(-2, 1), FixMath.Floor(Fix.Ratio(-3, 2)));
            Assert.Equal(Fix.Ratio(-1, 1), FixMath.Ceiling(Fix.Ratio(-3, 2)));
            Assert.Equal(Fix.Ratio(3, 1), FixMath.Round(Fix.Ratio(5, 2)));
            Assert.Equal(-1, (int)Fix.Ratio(-3, 2));
        }

        [Fact]
        public void MarkMap_holds_every_in_range_tile_and_batches_around_a_centre()
        {
            // With width 4 and height 3, valid tiles run from x 0 to 3 and y 0 to 2, and every
            // mark starts at 0.
            var map = new MarkMap<int>(4, 3);
            int mark = -1;
            Assert.True(map.TryGetMark(3, 2, ref mark));
            Assert.Equal(0, mark);
            Assert.False(map.TryGetMark(4, 0, ref mark));
            Assert.False(map.TryGetMark(-1, 1, ref mark));

            int seven = 7;
            var offsets = new List<TVector2<Fix>> { new TVector2<Fix>(0, 0), new TVector2<Fix>(-1, 1), new TVector2<Fix>(3, 0) };
            // Around the centre (1, 1) the offsets hit tiles (1, 1), (0, 2) and (4, 1). The last
            // is outside the map, and the call still completes.
            map.BatchSetMarks(1, 1, offsets, ref seven);
            // The fixed-point position (1.5, 1.5) reads tile (1, 1).
            Assert.True(map.TryGetMark(new FixVec2(Fix.Ratio(3, 2), Fix.Ratio(3, 2)), ref mark));
            Assert.Equal(7, mark);
            map.TryGetMark(0, 2, ref mark);
            Assert.Equal(7, mark);
            // Tile (0, 1) is not covered by any offset, so it keeps 0.
            map.TryGetMark(0, 1, ref mark);
            Assert.Equal(0, mark);
        }
    }
}
