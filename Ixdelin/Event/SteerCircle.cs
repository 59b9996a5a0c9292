namespace Ixdelin.Event
{
    /// <summary>
    /// 方向盘提示圈的状态, 作为 SetSteerCircle 的数据发出。
    /// </summary>
    public enum SteerCircle
    {
        AngleOnly,
        empty,
        Stop,
        CarHaveNotStarted,
        NoCircle,
        NONE,
        INDEX
    }
}
