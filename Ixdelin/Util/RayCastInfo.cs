using UnityEngine;

namespace Ixdelin.Util
{
    /// <summary>
    /// 射线命中结果: 命中的物体和距离。
    /// </summary>
    public class RayCastInfo
    {
        public Transform item;

        public float distance;
    }
}
