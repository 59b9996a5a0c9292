// 仪表盘：速度表和转速表（第 0 个子物体为指针）由场景设置，速度文字保存在 speedText。
using UnityEngine;

namespace Ixdelin.Manager.Controller
{
    public static class DashBoardBridge
    {
        /// <summary>
        /// Null until the scene assigns the speedometer.
        /// </summary>
        public static Transform speed;

        public static Transform rpm;

        /// <summary>
        /// 仪表盘当前显示的速度文字。
        /// </summary>
        public static string speedText { get; private set; }

        /// <summary>
        /// Only stores the text; anyone can read it, but it can be set only here.
        /// </summary>
        public static void SetSpeedText(string text)
        {
            speedText = text;
        }
    }
}
