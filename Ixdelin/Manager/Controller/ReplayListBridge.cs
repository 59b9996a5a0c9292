// 回放列表界面的物体，由场景设置。
using UnityEngine;

namespace Ixdelin.Manager.Controller
{
    public static class ReplayListBridge
    {
        /// <summary>
        /// All three stay null until the scene assigns them.
        /// </summary>
        public static GameObject contentBox;

        public static Transform itemParent;

        /// <summary>
        /// 列表项预制体，需带 ReplayItemController。
        /// </summary>
        public static GameObject replayItem;
    }
}
