/*
 * Plain pair of same-typed public fields, used for instance as cell offsets in
 * MarkMap.BatchSetMarks.
 */
namespace DALRITRO.Basic.Collections
{
    /// <summary>
    /// 任意分量类型的二维值
    /// </summary>
    public struct TVector2<T>
    {
        public T x;
        public T y;

        public TVector2(T x, T y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
