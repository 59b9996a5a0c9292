/*
 * All timers live in one static dictionary for the program's lifetime and read Time.time, so they
 * pause when timeScale is 0. Start always stores a fresh Timer, so restarting clears any earlier
 * end.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Ixdelin.Util
{
    /// <summary>
    /// 按名字计时(游戏时间 Time.time)。Start 开始(或重新开始), End/Stop 记下当前时刻为结束时刻
    /// (可反复调用, 读数随之更新), Remove 删掉计时器。读数为整秒加"秒", 未知的名字读数为 null。
    /// 不带参数的重载使用同一个默认名字。
    /// </summary>
    public static class TimeUtils
    {
        private const string DefaultKey = "默认计时";

        private class Timer
        {
            public float start;

            public float end;

            public bool ended;
        }

        private static readonly Dictionary<string, Timer> Timers = new Dictionary<string, Timer>();

        public static void Start(string key = DefaultKey)
        {
            Timers[key] = new Timer {start = Time.time};
        }

        public static void End(string key = DefaultKey)
        {
            // A name that was never started is ignored rather than created.
            if (Timers.TryGetValue(key, out var timer))
            {
                timer.end = Time.time;
                timer.ended = true;
            }
        }

        /// <summary>
        /// 与 End 相同: 记下当前时刻为结束时刻。
        /// </summary>
        public static void Stop(string key)
        {
            End(key);
        }

        public static void Remove(string key)
        {
            // Later reads of a removed name give null.
            Timers.Remove(key);
        }

        public static bool ContainsKey(string key)
        {
            return Timers.ContainsKey(key);
        }

        /// <summary>
        /// 已结束的计时器给出开始到结束的时长, 还在计的给出到现在的时长; 整秒(舍去小数)加"秒"。
        /// </summary>
        public static string GetTimeUseS(string key = DefaultKey)
        {
            if (!Timers.TryGetValue(key, out var timer))
            {
                return null;
            }

            // Uses the frozen end after End, else the live clock: start 1.5 and now 4.2 give 2.7,
            // which floors to 2, while 2.9996 reads as 3.
            var used = (timer.ended ? timer.end : Time.time) - timer.start;
            // 帧时间累加的浮点误差不应让 3 秒读成 2 秒
            return Mathf.FloorToInt(used + 0.001f) + "秒";
        }
    }
}
