// 科目三当前的考场线路、项目和模式。
using Ixdelin.Controller;

namespace Ixdelin.ExamManager
{
    /// <summary>
    /// ExamRoom starts null and exam3 starts 未定义; currentProject reads exam3 from here.
    /// </summary>
    public static class Subject3Store
    {
        public static string ExamRoom;
        public static Exam3Project exam3;
        public static Mode mode;
    }
}
