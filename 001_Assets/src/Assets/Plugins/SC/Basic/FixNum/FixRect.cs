/*
 * Axis-aligned rectangle in fixed-point units, used by the quad tree. xMax and yMax are recomputed
 * from position and size on every read.
 */
using DALRITRO.Basic.FixNum;

namespace Assets.Plugins.SC.Basic.FixNum
{
    /// <summary>
    /// 定点数矩形: (x, y)为最小角, width/height不小于0
    /// </summary>
    public struct FixRect
    {
        public Fix x;
        public Fix y;
        public Fix width;
        public Fix height;

        public FixRect(Fix x, Fix y, Fix width, Fix height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Fix xMax
        {
            get { return x + width; }
        }

        public Fix yMax
        {
            get { return y + height; }
        }

        /// <summary>
        /// 本矩形按[x, xMax)×[y, yMax)(与格子的取整一致), other按闭区域(可为线段或点), 两者是否有公共点
        /// </summary>
        public bool Overlaps(FixRect other)
        {
            // Worked case: with this rectangle [0,1)×[0,1), a zero-size other at (1, 0.5) does not
            // overlap, while one at (0, 0.5) does.
            return other.x < xMax && x <= other.xMax && other.y < yMax && y <= other.yMax;
        }

        /// <summary>
        /// other是否完全在本矩形内
        /// </summary>
        public bool Contains(FixRect other)
        {
            return x <= other.x && other.xMax <= xMax && y <= other.y && other.yMax <= yMax;
        }
    }
}
