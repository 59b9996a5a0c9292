// 热更层的区域管理器在此公开当前考试区域。
using System;
using Ixdelin.ExamManager;

namespace Ixdelin.Bridge
{
    public static class AreaManagerBridge
    {
        /// <summary>
        /// Unassigned until the hot-update area manager sets it; calling it null throws.
        /// </summary>
        public static Func<ExamArea> GetExamArea;
    }
}
