namespace Ixdelin.Event
{
    /// <summary>
    /// 按钮事件数据(ModuleButton): Str 为按钮名, Bl 为按下状态/方向。
    /// </summary>
    public class EventButtonData : EventData
    {
        public string Str;

        public bool Bl;
    }
}
