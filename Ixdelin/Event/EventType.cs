namespace Ixdelin.Event
{
    /// <summary>
    /// 事件类型(目前没有取值)。
    /// </summary>
    public enum EventType
    {
    }
}
