// 科目二当前的考试区域、考核方式和模式。
namespace Ixdelin.ExamManager
{
    /// <summary>
    /// Each field starts at its enum's 0 member: None, Free and Free.
    /// </summary>
    public static class ExamStore
    {
        public static ExamArea area;
        public static CheckMode check;
        public static Mode mode;
    }
}
