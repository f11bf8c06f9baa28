/*
 * Checks Helper's angle and ray maths: ClampAngle180 wraps a yaw, YawRadian gives a stick's signed
 * yaw, and Intersection finds where a ray meets a plane.
 */
using DALRITRO.Basic.GameMath;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The joystick move and fire controllers turn the stick by the camera's yaw through these rules.
    public class GameMathTests
    {
        /// <summary>
        /// 270 becomes -90 and -200 becomes 160, while 180 stays 180, so the range includes +180.
        /// </summary>
        [Theory]
        [InlineData(270f, -90f)]
        [InlineData(-200f, 160f)]
        [InlineData(90f, 90f)]
        [InlineData(180f, 180f)]
        public void ClampAngle180_brings_a_yaw_into_the_half_turn_range(float yaw, float expected)
        {
            Assert.Equal(expected, Helper.ClampAngle180(yaw), 3);
        }

        [Fact]
        public void YawRadian_is_signed_by_the_x_side_and_zero_for_a_still_stick()
        {
            // Pushing the stick to +x gives +π/2. Straight ahead and a still stick both give
            // exactly 0.
            Assert.Equal(Mathf.PI / 2f, Helper.YawRadian(1f, 0f), 4);
            Assert.Equal(-Mathf.PI / 2f, Helper.YawRadian(-1f, 0f), 4);
            Assert.Equal(0f, Helper.YawRadian(0f, 1f), 4);
            Assert.Equal(0f, Helper.YawRadian(0f, 0f));
        }

        [Fact]
        public void Intersection_finds_where_a_ray_meets_the_ground_plane()
        {
            // The ray falls one unit for each unit it moves in z, so from height 10 it reaches y 0
            // at z 2 + 10 = 12.
            Vector3 hit = Helper.Intersection(new Vector3(1f, 10f, 2f), new Vector3(0f, -1f, 1f), Vector3.zero, Vector3.up);
            Assert.Equal(new Vector3(1f, 0f, 12f), hit);
        }
    }
}
