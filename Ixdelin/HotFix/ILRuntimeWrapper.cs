/*
 * A pass-through from hot-update code to TaskManager for starting and stopping named coroutines.
 * Whatever TaskManager does with duplicate or unknown names applies here unchanged.
 */
using System.Collections;
using Ixdelin.Base;
using Ixdelin.Tasks;

namespace Ixdelin.HotFix
{
    /// <summary>
    /// 热更层启动/停止协程的入口, 按名字交给 TaskManager,
    /// 所以这里启动的任务也能用 TaskManager.RemoveTask 停掉, 反之亦然。
    /// </summary>
    public class ILRuntimeWrapper : Singleton<ILRuntimeWrapper>
    {
        public void DoCoroutineHotfix(IEnumerator routine, string name)
        {
            Singleton<TaskManager>.Instance.AddTask(routine, name);
        }

        public void StopCoroutineHotfix(string name)
        {
            Singleton<TaskManager>.Instance.RemoveTask(name);
        }
    }
}
