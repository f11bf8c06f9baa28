/*
 * Deterministic fixed-point math on Fix. It provides rounding by masking raw bits, an integer
 * square root, and sine, cosine and atan2 in degrees computed by 30 CORDIC iterations on 64-bit
 * integers. Angles inside the CORDIC code are Q32 degrees. Sine and cosine are produced in Q30 and
 * rounded to Q16.
 */
namespace DALRITRO.Basic.FixNum
{
    /// <summary>
    /// 定点数学: 角度单位为度; 三角函数用CORDIC整数迭代, 各端结果相同
    /// </summary>
    public static class FixMath
    {
        private const int CORDIC_ITERATIONS = 30;

        // K = prod(1 / sqrt(1 + 2^-2i)), Q30
        private const long CORDIC_GAIN = 652032874L;

        /// <summary>
        /// Angle limits in the same Q32 degree units as CORDIC_ANGLES.
        /// </summary>
        private const long DEGREE_90 = 90L << 32;
        private const long DEGREE_180 = 180L << 32;
        private const long DEGREE_360 = 360L << 32;

        // atan(2^-i), 单位度, Q32
        private static readonly long[] CORDIC_ANGLES = new long[]
        {
            193273528320L, 114096026022L, 60285206653L, 30601712202L, 15360239180L, 7687607525L,
            3844741810L, 1922488225L, 961258780L, 480631223L, 240315841L, 120157949L,
            60078978L, 30039490L, 15019745L, 7509872L, 3754936L, 1877468L,
            938734L, 469367L, 234684L, 117342L, 58671L, 29335L,
            14668L, 7334L, 3667L, 1833L, 917L, 458L,
        };

        public static Fix Abs(Fix value)
        {
            return value.Raw < 0 ? -value : value;
        }

        public static Fix Min(Fix a, Fix b)
        {
            return a < b ? a : b;
        }

        /// <summary>
        /// 向负无穷取整
        /// </summary>
        public static Fix Floor(Fix value)
        {
            // Clearing the 16 fraction bits floors in two's complement: -1.5 (raw -98304) becomes
            // -2.
            return new Fix(value.Raw & ~(Fix.ONE_RAW - 1));
        }

        /// <summary>
        /// 向正无穷取整
        /// </summary>
        public static Fix Ceiling(Fix value)
        {
            // Example: 1.25 (raw 81920) plus 65535 masks to 131072, which is 2.
            return new Fix((value.Raw + (Fix.ONE_RAW - 1)) & ~(Fix.ONE_RAW - 1));
        }

        /// <summary>
        /// 四舍五入(.5向正无穷)
        /// </summary>
        public static Fix Round(Fix value)
        {
            // Example: -2.5 becomes -2, and 2.5 becomes 3.
            return new Fix((value.Raw + Fix.ONE_RAW / 2) & ~(Fix.ONE_RAW - 1));
        }

        public static Fix Sin(Fix degrees)
        {
            long cos, sin;
            sinCos(degrees, out sin, out cos);
            return new Fix((int)q30ToRaw(sin));
        }

        public static Fix Cos(Fix degrees)
        {
            long cos, sin;
            sinCos(degrees, out sin, out cos);
            return new Fix((int)q30ToRaw(cos));
        }

        /// <summary>
        /// 向量(x, y)的角度, 单位度, 范围[-180, 180]
        /// </summary>
        public static Fix Atan2(Fix y, Fix x)
        {
            if (x.Raw == 0 && y.Raw == 0)
            {
                return Fix.Zero;
            }

            // Widening by 20 bits leaves room for up to 30 right shifts while the rotating vector
            // stays far below the long range.
            long vx = (long)x.Raw << 20;
            long vy = (long)y.Raw << 20;
            long angle = 0;
            if (vx < 0)
            {
                // 先转180度到右半平面
                angle = vy >= 0 ? DEGREE_180 : -DEGREE_180;
                // Negating the vector is a 180-degree turn, offset by the starting angle. Its sign
                // keeps the final result within [-180, 180].
                vx = -vx;
                vy = -vy;
            }

            for (int i = 0; i < CORDIC_ITERATIONS; ++i)
            {
                long dx = vy >> i;
                long dy = vx >> i;
                // Each step rotates the vector toward the x axis by atan(2^-i) and adds that
                // angle, so angle converges to the vector's direction.
                if (vy > 0)
                {
                    vx += dx;
                    vy -= dy;
                    angle += CORDIC_ANGLES[i];
                }
                else
                {
                    vx -= dx;
                    vy += dy;
                    angle -= CORDIC_ANGLES[i];
                }
            }

            // Rounds the Q32 angle to Q16 by adding half a unit before shifting.
            return new Fix((int)((angle + (1L << 15)) >> 16));
        }

        /// <summary>
        /// 整数平方根(向下取整)
        /// </summary>
        internal static long SqrtRaw(long value)
        {
            if (value <= 0)
            {
                return 0;
            }

            ulong rest = (ulong)value;
            ulong result = 0;
            // Starts from the highest power of four not above value, then settles one result bit
            // per pass. Example: for 10, bit starts at 4 and the result is 3.
            ulong bit = 1UL << 62;
            while (bit > rest)
            {
                bit >>= 2;
            }
            while (bit != 0)
            {
                if (rest >= result + bit)
                {
                    rest -= result + bit;
                    result = (result >> 1) + bit;
                }
                else
                {
                    result >>= 1;
                }
                bit >>= 2;
            }
            return (long)result;
        }

        private static long q30ToRaw(long value)
        {
            // Rounds Q30 to Q16 by adding half of the 14 dropped bits.
            return (value + (1L << 13)) >> 14;
        }

        // 结果为Q30
        private static void sinCos(Fix degrees, out long sin, out long cos)
        {
            // Q16 degrees become Q32. The remainder keeps the dividend's sign, and the following
            // branches fold it into [-180, 180). Example: 270 becomes -90.
            long angle = ((long)degrees.Raw << 16) % DEGREE_360;
            if (angle >= DEGREE_180)
            {
                angle -= DEGREE_360;
            }
            else if (angle < -DEGREE_180)
            {
                angle += DEGREE_360;
            }

            // CORDIC只在[-90, 90]内收敛, 其余转180度再取反
            bool negate = false;
            // Turning by 180 degrees flips the signs of both sine and cosine, which negate undoes
            // afterwards.
            if (angle > DEGREE_90)
            {
                angle -= DEGREE_180;
                negate = true;
            }
            else if (angle < -DEGREE_90)
            {
                angle += DEGREE_180;
                negate = true;
            }

            // Starting at the gain constant on the x axis pre-scales for the CORDIC stretch, so x
            // and y end near cos and sin in Q30.
            long x = CORDIC_GAIN;
            long y = 0;
            for (int i = 0; i < CORDIC_ITERATIONS; ++i)
            {
                long dx = y >> i;
                long dy = x >> i;
                if (angle >= 0)
                {
                    x -= dx;
                    y += dy;
                    angle -= CORDIC_ANGLES[i];
                }
                else
                {
                    x += dx;
                    y -= dy;
                    angle += CORDIC_ANGLES[i];
                }
            }

            if (negate)
            {
                x = -x;
                y = -y;
            }
            sin = y;
            cos = x;
        }
    }
}
