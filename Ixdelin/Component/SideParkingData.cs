/*
 * Holds the side-parking area's two lines and front and back points. Each stays null until it is
 * assigned on the component.
 */
using UnityEngine;

namespace Ixdelin.Component
{
    /// <summary>
    /// 侧方停车区域的库位线与点位，由侧方停车检查读取
    /// </summary>
    public class SideParkingData : MonoBehaviour
    {
        public Transform backPoint;
        public Transform frontPoint;
        public Transform leftLine;
        public Transform rightLine;
    }
}
