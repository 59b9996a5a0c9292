/*
 * Static wrappers that forward each message to UnityEngine.Debug. They give plain, warning, error
 * and formatted output one shared entry point, which HotFixUtils and NullTest use.
 */
using UnityEngine;

namespace HotFix_Project.Util
{
    /// <summary>
    /// 日志封装工具类
    /// </summary>
    public static class Logs
    {
        /// <summary>
        /// 输出一般日志
        /// </summary>
        public static void Log(object  message)
        {
            UnityEngine.Debug.Log (message);
        }
        /// <summary>
        /// 输出错误日志
        /// </summary>
        public static void LogError(object  message)
        {
            UnityEngine.Debug.LogError (message);
        }

        /// <summary>
        /// 输出信息日志,一般用于调试查看方便的信息输出
        /// </summary>
        public static void LogInfo(object message)
        {
            // Wraps the message in a Unity rich-text color tag so info lines stand out in the
            // Console. The message is formatted with string.Format before it is logged.
            UnityEngine.Debug.Log (string.Format("<color=#FF8C00>{0}</color>",message));
        }

        /// <summary>
        /// 输出警告日志
        /// </summary>
        public static void LogWarning(object message)
        {
            UnityEngine.Debug.LogWarning (message);
        }

        /// <summary>
        /// The format string and its arguments go straight to Debug.LogWarningFormat, which
        /// substitutes them.
        /// </summary>
        public static void LogWarningFormat(string format,params object[] args)
        {
            UnityEngine.Debug.LogWarningFormat(format, args);
        }

        public static void LogFormat(string format, params object[] args)
        {
            UnityEngine.Debug.LogFormat(format, args);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            UnityEngine.Debug.LogErrorFormat(format, args);
        }
    }
}
