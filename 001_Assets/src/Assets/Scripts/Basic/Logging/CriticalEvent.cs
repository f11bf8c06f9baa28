/*
 * Logs the begin, end or a progress point of an event as "[type.op] message" through SCLogger, and
 * picks the error level only from the Error bit of the type.
 */
namespace DALRITRO.Basic.Logging
{
    /// <summary>
    /// 关键事件: 打印开始/结束/过程, 错误类型的以错误打印
    /// </summary>
    public static class CriticalEvent
    {
        public static void Begin(CriticalEventType type, string message)
        {
            Print(type, CriticalEventOp.Begin, message);
        }

        public static void End(CriticalEventType type, string message)
        {
            Print(type, CriticalEventOp.End, message);
        }

        public static void Trace(CriticalEventType type, string message)
        {
            Print(type, CriticalEventOp.Trace, message);
        }

        static void Print(CriticalEventType type, CriticalEventOp op, string message)
        {
            // This is a bit mask test, so any type value that contains the Error bit, alone or
            // combined with other flags, goes out as an error.
            if ((type & CriticalEventType.Error) != 0)
                SCLogger.LogError("[{0}.{1}] {2}", type, op, message);
            else
                SCLogger.Log("[{0}.{1}] {2}", type, op, message);
        }
    }
}
