/*
 * Holds the reversing-into-garage area's line and corner-point references. The reversing check
 * reads them, and each one stays null until it is assigned on the component.
 */
using UnityEngine;

namespace Ixdelin.Component
{
    /// <summary>
    /// 倒车入库区域的库位线与点位，由倒车入库检查读取
    /// </summary>
    public class ReversingData : MonoBehaviour
    {
        public Transform leftBorderLine;
        public Transform leftFrontPoint;
        public Transform leftHandleLine;
        public Transform leftLine;
        public Transform leftRearPoint;
        public Transform rightBorderLine;
        public Transform rightFrontPoint;
        public Transform rightRearPoint;
    }
}
