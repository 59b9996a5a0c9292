// 热更层的成绩管理器在此公开扣分信息列表。
using System;
using System.Collections.Generic;

namespace Ixdelin.Bridge
{
    public static class ExamScoreBridge
    {
        /// <summary>
        /// Null until the hot-update score manager assigns it; invoking it unset throws.
        /// </summary>
        public static Func<List<string>> GetMessages;
    }
}
