/*
 * Formats messages and forwards them to Unity's Debug log at the matching level; exceptions are
 * either logged directly or appended to a formatted error line.
 */
using System;
using UnityEngine;

namespace DALRITRO.Basic.Logging
{
    /// <summary>
    /// 日志输出: 格式化后写入Unity的Debug日志
    /// </summary>
    public static class SCLogger
    {
        public static void Log(string format, params object[] args)
        {
            Debug.Log(Format(format, args));
        }

        public static void LogWarning(string format, params object[] args)
        {
            Debug.LogWarning(Format(format, args));
        }

        public static void LogError(string format, params object[] args)
        {
            Debug.LogError(Format(format, args));
        }

        public static void LogException(Exception e)
        {
            Debug.LogException(e);
        }

        public static void LogException(string format, Exception e, params object[] args)
        {
            // The exception's ToString, which carries its type, message and stack trace, follows
            // the formatted text on a new line in a single error entry.
            Debug.LogError(Format(format, args) + "\n" + e);
        }

        static string Format(string format, object[] args)
        {
            // A null format logs the text "Null" instead of throwing.
            if (format == null)
                return "Null";
            // Without args the format is logged as written, so braces in a plain message are never
            // parsed; with args, Log("{0} hp", 5) gives "5 hp".
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }
    }
}
