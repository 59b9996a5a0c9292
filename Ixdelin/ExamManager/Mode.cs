// 运行模式。
namespace Ixdelin.ExamManager
{
    /// <summary>
    /// Free is 0, the default of an unset Mode.
    /// </summary>
    public enum Mode
    {
        Free,
        Teach,
        Exam,
        Playback,
        科目二
    }
}
