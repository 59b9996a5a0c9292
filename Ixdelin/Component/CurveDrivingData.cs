/*
 * Holds the curve-driving area's line and point references. Every field stays null until it is
 * assigned on the component.
 */
using UnityEngine;

namespace Ixdelin.Component
{
    /// <summary>
    /// 曲线行驶区域的边线与点位，由曲线行驶检查读取
    /// </summary>
    public class CurveDrivingData : MonoBehaviour
    {
        public Transform centerLine;
        public Transform leftLine;
        public Transform leftLinePoint;
        public Transform rightLine;
    }
}
