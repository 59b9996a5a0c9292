/*
 * Wheel-on-line event payload pairing one wheel with a lane definition.
 */
using Ixdelin.Controller;

namespace Ixdelin.Event
{
    /// <summary>
    /// 车轮压线事件数据: 哪个车轮压到了哪条车道线。
    /// </summary>
    public class WheelLineData : EventData
    {
        public CarWheelType wheelType;

        public LineDefinition lineDefinition;
    }
}
