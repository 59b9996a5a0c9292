/*
 * Holds the ramp area's stop line and border line references, which stay null until assigned.
 */
using UnityEngine;

namespace Ixdelin.Component
{
    /// <summary>
    /// 坡道定点停车区域的停车线与边线，由坡道起步检查读取
    /// </summary>
    public class RampsMessageData : MonoBehaviour
    {
        public Transform borderLine;
        public Transform stopLine;
    }
}
