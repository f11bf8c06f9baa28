/*
 * Example: SetLeft(5, 3) gives 3 << 16 | 5 = 196613, and the getters return 3 and 5. Right is
 * masked to 16 bits, and GetLeftBit shifts unsigned, so it never returns a negative value.
 */
namespace Assets.Target.App.Game.Utils
{
    /// <summary>
    /// 把两个16位的值拼进一个int: 高16位为left, 低16位为right
    /// </summary>
    public static class BitHelper
    {
        private const int RIGHT_BITS = 16;
        private const int RIGHT_MASK = (1 << RIGHT_BITS) - 1;

        public static int SetLeft(int right, int left)
        {
            return (left << RIGHT_BITS) | (right & RIGHT_MASK);
        }

        public static int GetLeftBit(int value)
        {
            return (int)((uint)value >> RIGHT_BITS);
        }

        public static int GetRightBit(int value)
        {
            return value & RIGHT_MASK;
        }
    }
}
