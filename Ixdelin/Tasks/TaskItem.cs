/*
 * Wraps one coroutine so it can be stopped from outside or from within its own step, and reports
 * its end once. Start runs Run on the shared TaskRunner, and Run steps the wrapped enumerator
 * itself. Stop and the natural end both go through End, which calls _onEnd and then raises
 * onFinished.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace Ixdelin.Tasks
{
    /// <summary>
    /// TaskManager.AddTask 返回的任务。协程结束时调用 onFinished:
    /// 自然跑完为 true, 被 RemoveTask 停掉为 false。
    /// </summary>
    public class TaskItem
    {
        internal readonly string name;

        public readonly UnityEvent<bool> onFinished = new UnityEvent<bool>();

        private readonly IEnumerator _routine;

        private readonly Action<TaskItem> _onEnd;

        private TaskRunner _runner;

        private Coroutine _coroutine;

        private bool _started;

        private bool _stopped;

        /// <summary>
        /// True only while MoveNext runs, so Stop can tell that it was called from inside the task.
        /// </summary>
        private bool _inStep;

        internal TaskItem(IEnumerator routine, string name, Action<TaskItem> onEnd)
        {
            _routine = routine;
            this.name = name;
            _onEnd = onEnd;
        }

        /// <summary>
        /// 开始运行(只有 AddTask 的 autoStart 为 false 时才需要自己调用)。
        /// </summary>
        public void Start()
        {
            if (_started || _stopped)
            {
                return;
            }

            _started = true;
            _runner = TaskRunner.Instance;
            _coroutine = _runner.StartCoroutine(Run());
        }

        internal void Stop()
        {
            if (_stopped)
            {
                return;
            }

            _stopped = true;
            // 任务在自己的协程里移除自己时, 由 Run 在这一步结束后退出
            if (!_inStep && _coroutine != null && _runner)
            {
                _runner.StopCoroutine(_coroutine);
            }

            // Also runs for a task that was never started, which then frees its name and reports
            // false.
            End(false);
        }

        private IEnumerator Run()
        {
            while (true)
            {
                bool hasNext;
                _inStep = true;
                try
                {
                    hasNext = _routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError("任务出错 " + name + ": " + e);
                    // An exception ends the task like a natural finish, so onFinished gets true.
                    hasNext = false;
                }
                finally
                {
                    _inStep = false;
                }

                // Stop ran during this step and already called End(false), so leave without a
                // second End.
                if (_stopped)
                {
                    yield break;
                }

                if (!hasNext)
                {
                    break;
                }

                yield return _routine.Current;
                if (_stopped)
                {
                    yield break;
                }
            }

            _stopped = true;
            End(true);
        }

        private void End(bool isFinished)
        {
            // The manager forgets the task before listeners run, so they can add a new task under
            // the same name.
            _onEnd(this);
            onFinished.Invoke(isFinished);
        }
    }
}
