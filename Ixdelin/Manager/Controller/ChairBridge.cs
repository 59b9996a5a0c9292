// 驾驶座椅：target 由场景设置。
using UnityEngine;

namespace Ixdelin.Manager.Controller
{
    public static class ChairBridge
    {
        public static Transform target;

        /// <summary>
        /// Returns target unchanged, so the result is null until the scene sets it.
        /// </summary>
        public static Transform GetTransform()
        {
            return target;
        }
    }
}
