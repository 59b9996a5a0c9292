/*
 * Hosts every task coroutine and forwards each frame's Time.deltaTime to TimeManager.onUpdate;
 * Instance puts it on a new GameObject whenever none is alive.
 */
using Ixdelin.Base;
using Ixdelin.Times;
using UnityEngine;

namespace Ixdelin.Tasks
{
    /// <summary>
    /// 挂在隐藏对象上的运行器: 引擎每帧调用它的 Update, 任务的协程也在它上面跑。
    /// 对象被销毁后, 下次使用时重新创建。
    /// </summary>
    internal class TaskRunner : MonoBehaviour
    {
        private static TaskRunner _instance;

        internal static TaskRunner Instance
        {
            get
            {
                if (!_instance)
                {
                    _instance = new GameObject("[Ixdelin.TaskRunner]").AddComponent<TaskRunner>();
                }

                return _instance;
            }
        }

        private void Update()
        {
            // With no subscribers, the ?. skips the call.
            Singleton<TimeManager>.Instance.onUpdate?.Invoke(Time.deltaTime);
        }
    }
}
