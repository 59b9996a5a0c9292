// 热更层把加载队列的获取方法交给主程序的加载器（旧版本加载流程）。
using System;
using System.Collections.Generic;

namespace Ixdelin.Bridge
{
    public static class AddressInitBridge
    {
        /// <summary>
        /// Null until the hot-update layer assigns it; invoking it unset throws.
        /// </summary>
        public static Func<Queue<string>> GetInitQueue;
    }
}
