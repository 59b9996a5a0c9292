// 场景里的边线提示：target 由场景设置，其第 0 个子物体是边线提示线。
using UnityEngine;

namespace Ixdelin.Bridge
{
    public static class BorderHintBridge
    {
        public static Transform target;

        /// <summary>
        /// Returns target as it is, so the result is null until the scene assigns it.
        /// </summary>
        public static Transform GetTransform()
        {
            return target;
        }
    }
}
