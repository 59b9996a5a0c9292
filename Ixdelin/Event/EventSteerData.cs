namespace Ixdelin.Event
{
    /// <summary>
    /// 方向盘事件数据(SteerChange): steerInput 为方向盘输入。
    /// </summary>
    public class EventSteerData : EventData
    {
        public float steerInput;
    }
}
