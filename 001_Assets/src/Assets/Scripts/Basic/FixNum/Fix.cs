/*
 * Q16.16 fixed-point number stored in one int. Addition, subtraction and comparisons work on the
 * raw value, while multiplication and division widen to long before shifting back. Conversion from
 * int shifts left, conversion from float rounds, and conversion back to int truncates toward zero.
 */
using System;

namespace DALRITRO.Basic.FixNum
{
    /// <summary>
    /// 定点数(Q16.16): 原始值为int, 低16位为小数; 运算只用整数, 帧同步各端结果逐位相同
    /// </summary>
    public struct Fix : IFormattable
    {
        internal const int FRACTION_BITS = 16;
        /// <summary>
        /// 65536 raw units make 1, so the smallest step is 1/65536.
        /// </summary>
        internal const int ONE_RAW = 1 << FRACTION_BITS;

        public static readonly Fix Zero = new Fix(0);
        public static readonly Fix One = new Fix(ONE_RAW);
        public static readonly Fix Half = new Fix(ONE_RAW / 2);

        private int mRaw;

        /// <summary>
        /// 以原始值构造
        /// </summary>
        public Fix(int raw)
        {
            mRaw = raw;
        }

        /// <summary>
        /// 原始值(用于哈希/序列化)
        /// </summary>
        public int Raw
        {
            get { return mRaw; }
        }

        /// <summary>
        /// numerator / denominator, 向零取整到最小精度
        /// </summary>
        public static Fix Ratio(int numerator, int denominator)
        {
            // Example: Ratio(1, 4) is (1 << 16) / 4 = 16384 raw, i.e. 0.25. A zero denominator
            // throws DivideByZeroException.
            return new Fix((int)(((long)numerator << FRACTION_BITS) / denominator));
        }

        public float ToFloat()
        {
            return (float)this;
        }

        public static implicit operator Fix(int value)
        {
            // Only integers in [-32768, 32767] fit; larger ones lose their high bits in the shift.
            return new Fix(value << FRACTION_BITS);
        }

        public static explicit operator Fix(float value)
        {
            // Math.Round on a double rounds midpoints to the even neighbour.
            return new Fix((int)Math.Round(value * ONE_RAW));
        }

        public static explicit operator int(Fix value)
        {
            // 与(int)float一致: 向零取整
            return value.mRaw / ONE_RAW;
        }

        public static explicit operator float(Fix value)
        {
            return value.mRaw / (float)ONE_RAW;
        }

        public static Fix operator +(Fix a, Fix b)
        {
            return new Fix(a.mRaw + b.mRaw);
        }

        public static Fix operator -(Fix a, Fix b)
        {
            return new Fix(a.mRaw - b.mRaw);
        }

        public static Fix operator -(Fix a)
        {
            return new Fix(-a.mRaw);
        }

        public static Fix operator *(Fix a, Fix b)
        {
            // The product of raw values is Q32 in a long and is shifted back. The arithmetic shift
            // floors, so negative results round toward negative infinity; 1.5 × 1.5 comes out as
            // exactly 2.25.
            return new Fix((int)(((long)a.mRaw * b.mRaw) >> FRACTION_BITS));
        }

        public static Fix operator /(Fix a, Fix b)
        {
            // The dividend is widened to Q32 so the quotient stays Q16. Integer division truncates
            // toward zero, and a zero divisor throws.
            return new Fix((int)(((long)a.mRaw << FRACTION_BITS) / b.mRaw));
        }

        public static bool operator ==(Fix a, Fix b)
        {
            return a.mRaw == b.mRaw;
        }

        public static bool operator !=(Fix a, Fix b)
        {
            return a.mRaw != b.mRaw;
        }

        public static bool operator <(Fix a, Fix b)
        {
            return a.mRaw < b.mRaw;
        }

        public static bool operator >(Fix a, Fix b)
        {
            return a.mRaw > b.mRaw;
        }

        public static bool operator <=(Fix a, Fix b)
        {
            return a.mRaw <= b.mRaw;
        }

        public static bool operator >=(Fix a, Fix b)
        {
            return a.mRaw >= b.mRaw;
        }

        public override bool Equals(object obj)
        {
            return obj is Fix && ((Fix)obj).mRaw == mRaw;
        }

        public override int GetHashCode()
        {
            // Equal values have equal raw values, so hashing the raw value agrees with Equals.
            return mRaw;
        }

        public override string ToString()
        {
            // Printing goes through double, which holds every raw value exactly.
            return ((double)mRaw / ONE_RAW).ToString();
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            return ((double)mRaw / ONE_RAW).ToString(format, formatProvider);
        }
    }
}
