// 考核方式：自由练习、考试、教学、考场教学（录像）。
namespace Ixdelin.ExamManager
{
    /// <summary>
    /// Free is 0, so it is the default of an unset CheckMode.
    /// </summary>
    public enum CheckMode
    {
        Free,
        Exam,
        Teach,
        ExamTeach
    }
}
