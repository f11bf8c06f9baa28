/*
 * Holds two static values for the whole process; until they are set, Model is 0 and PlayerName is
 * null.
 */
namespace CyneTra
{
    /// <summary>
    /// 测试登录时输入的房间模式与玩家名
    /// </summary>
    public static class RoomManager
    {
        public static int Model { get; set; }

        public static string PlayerName { get; set; }
    }
}
