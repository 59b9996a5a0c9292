namespace Ixdelin.Event
{
    /// <summary>
    /// 科目三分数事件数据: score 为本次的分数变化。
    /// </summary>
    public class Suject3EventData : EventData
    {
        public float score;
    }
}
