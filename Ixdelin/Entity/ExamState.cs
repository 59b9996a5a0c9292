// 科目二单个考试区域的状态。
namespace Ixdelin.Entity
{
    /// <summary>
    /// Both flags start false for a new area.
    /// </summary>
    public class ExamState
    {
        public bool isFinished;
        public bool isHighLighted;
    }
}
