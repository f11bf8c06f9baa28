/*
 * Converts Fix values to and from Unity float vectors and handles direction vectors: normalising,
 * angle, rotation, and a compact integer code built from the angle with FixMath.
 */
using UnityEngine;

namespace DALRITRO.Basic.FixNum
{
    /// <summary>
    /// 定点数与浮点数转换, 方向/角度工具; 角度单位为度
    /// </summary>
    public static class FixHelper
    {
        // 方向编码: 0为零向量, 其余为 1 + 角度 * 64 (0 <= 角度 < 360), 不超过15位
        private const int ENCODE_STEPS_PER_DEGREE_SHIFT = 6;
        private const int ENCODE_FULL_CIRCLE = 360 << ENCODE_STEPS_PER_DEGREE_SHIFT;
        /// <summary>
        /// Shifting a Q16 degree value right by 10 leaves units of 1/64 degree; a full circle is
        /// 23040 steps.
        /// </summary>
        private const int ENCODE_RAW_SHIFT = Fix.FRACTION_BITS - ENCODE_STEPS_PER_DEGREE_SHIFT;

        public static Fix Float2Fix(float value)
        {
            return (Fix)value;
        }

        public static FixVec2 ToFix(this Vector2 value)
        {
            return new FixVec2(Float2Fix(value.x), Float2Fix(value.y));
        }

        public static Vector2 ToNoneFix(this FixVec2 value)
        {
            return new Vector2((float)value.x, (float)value.y);
        }

        public static Fix Distance(FixVec2 a, FixVec2 b)
        {
            return (a - b).GetMagnitude();
        }

        /// <summary>
        /// from指向to的单位方向; 两点重合时为零向量
        /// </summary>
        public static FixVec2 CalcForward(FixVec2 from, FixVec2 to)
        {
            return (to - from).Normalize();
        }

        /// <summary>
        /// 方向与x轴的夹角(度)
        /// </summary>
        public static Fix CalcForwardAngle(FixVec2 forward)
        {
            // Atan2 takes y first and returns degrees in [-180, 180], positive toward +y.
            return FixMath.Atan2(forward.y, forward.x);
        }

        /// <summary>
        /// 逆时针旋转angle度
        /// </summary>
        public static FixVec2 RotateForwardWithAngle(FixVec2 forward, Fix angle)
        {
            var cos = FixMath.Cos(angle);
            var sin = FixMath.Sin(angle);
            // Standard 2D rotation matrix; positive angles turn +x toward +y.
            return new FixVec2(forward.x * cos - forward.y * sin, forward.x * sin + forward.y * cos);
        }

        /// <summary>
        /// 单位方向编码为整数(按角度, 精度1/64度)
        /// </summary>
        public static int EncodeNormalizedFixVec2(FixVec2 forward)
        {
            if (forward == FixVec2.Zero)
            {
                return 0;
            }

            var angle = CalcForwardAngle(forward);
            // Adding half a step before shifting rounds to the nearest step, and the arithmetic
            // shift floors negatives. Example: -90 degrees becomes -5760, then 17280 after
            // wrapping, and is encoded as 17281.
            int steps = (angle.Raw + (1 << (ENCODE_RAW_SHIFT - 1))) >> ENCODE_RAW_SHIFT;
            steps %= ENCODE_FULL_CIRCLE;
            if (steps < 0)
            {
                steps += ENCODE_FULL_CIRCLE;
            }
            // The +1 keeps 0 for the zero vector, so codes run from 1 to 23040.
            return steps + 1;
        }

        public static FixVec2 DecodeNormalizedFixVec2(int code)
        {
            if (code == 0)
            {
                return FixVec2.Zero;
            }

            // Example: code 5761 gives 5760 << 10, which is 90 degrees raw, and decodes to about
            // (0, 1).
            var angle = new Fix((code - 1) << ENCODE_RAW_SHIFT);
            return new FixVec2(FixMath.Cos(angle), FixMath.Sin(angle));
        }
    }
}
