// 第三人称相机的标记组件：带此组件的物体即第三人称相机。
using UnityEngine;

namespace Ixdelin.Controller
{
    /// <summary>
    /// No fields or methods, so it adds no behaviour of its own.
    /// </summary>
    public class TPSCameraController : MonoBehaviour
    {
    }
}
