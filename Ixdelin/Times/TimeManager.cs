/*
 * Stores the per-frame callbacks that TaskRunner.Update invokes; both accessors touch
 * TaskRunner.Instance, so subscribing alone brings the runner into being.
 */
using System;
using Ixdelin.Base;
using Ixdelin.Tasks;

namespace Ixdelin.Times
{
    /// <summary>
    /// 每帧以 Time.deltaTime 调用 onUpdate 上的所有回调。
    /// </summary>
    public class TimeManager : Singleton<TimeManager>
    {
        private Action<float> _onUpdate;

        public Action<float> onUpdate
        {
            get
            {
                // 保证引擎上的运行器存在(被销毁后重新创建)
                _ = TaskRunner.Instance;
                return _onUpdate;
            }
            set
            {
                _ = TaskRunner.Instance;
                _onUpdate = value;
            }
        }
    }
}
