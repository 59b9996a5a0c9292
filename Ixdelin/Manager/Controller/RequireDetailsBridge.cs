// 热更层在此公开项目要求和评判标准文字的获取方法，主程序界面调用它们。
using System;

namespace Ixdelin.Manager.Controller
{
    public static class RequireDetailsBridge
    {
        /// <summary>
        /// Null until the hot-update layer assigns it; invoking it unset throws.
        /// </summary>
        public static Func<string> GetJudgeBody;

        public static Func<string> GetRequireBody;
    }
}
