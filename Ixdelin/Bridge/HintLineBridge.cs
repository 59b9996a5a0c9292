// 场景里的提示线：target 由场景设置，其第 0 个子物体是提示线。
using UnityEngine;

namespace Ixdelin.Bridge
{
    public static class HintLineBridge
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
