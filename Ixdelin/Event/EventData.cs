namespace Ixdelin.Event
{
    /// <summary>
    /// 事件携带的数据: data 为任意内容, action 为附带的动作/项目名。
    /// </summary>
    public class EventData
    {
        public object data;

        public string action;
    }
}
