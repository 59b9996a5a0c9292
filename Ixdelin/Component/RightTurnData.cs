/*
 * Holds the right-angle-turn area's border line references. Each stays null until it is assigned.
 */
using UnityEngine;

namespace Ixdelin.Component
{
    /// <summary>
    /// 直角转弯区域的边线，由直角转弯检查读取
    /// </summary>
    public class RightTurnData : MonoBehaviour
    {
        public Transform frontLine;
        public Transform leftFrontLine;
        public Transform rightLine;
    }
}
