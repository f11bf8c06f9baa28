/*
 * Holds a 2D vector with fixed-point Fix components and does its length and normalization on the
 * raw integer values in long arithmetic, so no floating point enters the result. The arithmetic
 * operators apply Fix's own operators to each component in turn. Equality and hashing compare only
 * the two raw component values.
 */
using System;

namespace DALRITRO.Basic.FixNum
{
    /// <summary>
    /// 定点二维向量; x/y与X/Y是同一分量
    /// </summary>
    public struct FixVec2
    {
        /// <summary>
        /// Normalize returns this value for a zero vector instead of dividing by a zero length.
        /// </summary>
        public static readonly FixVec2 Zero = new FixVec2(Fix.Zero, Fix.Zero);

        public Fix x;
        public Fix y;

        public FixVec2(Fix x, Fix y)
        {
            this.x = x;
            this.y = y;
        }

        public Fix X
        {
            get { return x; }
            set { x = value; }
        }

        public Fix Y
        {
            get { return y; }
            set { y = value; }
        }

        /// <summary>
        /// 长度: 平方和在long中计算, 不会溢出
        /// </summary>
        public Fix GetMagnitude()
        {
            // Each square is taken on the raw value widened to long before multiplying, so the
            // product of two int raws cannot wrap.
            long squared = (long)x.Raw * x.Raw + (long)y.Raw * y.Raw;
            return new Fix((int)FixMath.SqrtRaw(squared));
        }

        /// <summary>
        /// 返回单位向量, 零向量返回零向量
        /// </summary>
        public FixVec2 Normalize()
        {
            long vx = x.Raw;
            long vy = y.Raw;
            if (vx == 0 && vy == 0)
            {
                return Zero;
            }

            // 先把分量缩放到[2^29, 2^30)再求长度, 短向量的方向也精确
            long max = Math.Max(Math.Abs(vx), Math.Abs(vy));
            // The two loops scale both components by the same power of two, which leaves the
            // direction unchanged and ends with max in [2^29, 2^30), so vx*vx + vy*vy stays below
            // 2^61 + 2^61 and fits in a long. Shifting right drops low bits only from vectors that
            // are already long.
            while (max >= (1L << 30))
            {
                vx >>= 1;
                vy >>= 1;
                max >>= 1;
            }
            // Example: raw (3, 4) has max 4 = 2^2, so both shift left 27 times to (3·2^27, 2^29).
            // The square root of 25·2^54 is 5·2^27, and the division below gives 0.6 and 0.8 in
            // Fix raw units.
            while (max < (1L << 29))
            {
                vx <<= 1;
                vy <<= 1;
                max <<= 1;
            }
            long magnitude = FixMath.SqrtRaw(vx * vx + vy * vy);
            return new FixVec2(new Fix((int)((vx << Fix.FRACTION_BITS) / magnitude)),
                new Fix((int)((vy << Fix.FRACTION_BITS) / magnitude)));
        }

        public static FixVec2 operator +(FixVec2 a, FixVec2 b)
        {
            return new FixVec2(a.x + b.x, a.y + b.y);
        }

        public static FixVec2 operator -(FixVec2 a, FixVec2 b)
        {
            return new FixVec2(a.x - b.x, a.y - b.y);
        }

        public static FixVec2 operator *(FixVec2 a, Fix b)
        {
            return new FixVec2(a.x * b, a.y * b);
        }

        public static FixVec2 operator /(FixVec2 a, Fix b)
        {
            return new FixVec2(a.x / b, a.y / b);
        }

        public static bool operator ==(FixVec2 a, FixVec2 b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public static bool operator !=(FixVec2 a, FixVec2 b)
        {
            return a.x != b.x || a.y != b.y;
        }

        public override bool Equals(object obj)
        {
            // Any boxed value that is not a FixVec2, null included, compares unequal; otherwise
            // the component-wise == decides.
            return obj is FixVec2 && (FixVec2)obj == this;
        }

        /// <summary>
        /// 由分量原始值算出, 各端相同(用于同步校验)
        /// </summary>
        public override int GetHashCode()
        {
            // The int multiply wraps silently in the default unchecked context. Equal vectors
            // always give equal hashes because only the raw values enter.
            return (x.Raw * 397) ^ y.Raw;
        }
    }
}
