using Ixdelin.Controller;

namespace Ixdelin.Event
{
    /// <summary>
    /// 转向灯状态, 放在 EventData.data 里随 ChangeLightStatus 发出。
    /// </summary>
    public class LightData
    {
        public CarTurnLight light;
    }
}
