/*
 * Keeps a name-to-task table so that at most one live task exists per name. AddTask builds a
 * TaskItem with OnTaskEnd as its end callback, and every task, however it ends, calls OnTaskEnd to
 * drop its entry. The wait helpers wrap an action in a one-step coroutine and go through AddTask
 * like any other task.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ixdelin.Base;
using UnityEngine;

namespace Ixdelin.Tasks
{
    /// <summary>
    /// 在引擎的帧上运行协程任务和延时动作。有名字的任务可以用 RemoveTask 按名字停掉。
    /// </summary>
    public class TaskManager : Singleton<TaskManager>
    {
        private readonly Dictionary<string, TaskItem> _tasks = new Dictionary<string, TaskItem>();

        /// <summary>
        /// 添加任务。同名任务还在运行时: keepRunning 为 false 则停掉旧任务换成新任务,
        /// 为 true 则保留旧任务并把它返回。autoStart 为 false 时需调用返回值的 Start()。
        /// </summary>
        public TaskItem AddTask(IEnumerator routine, string name = null, bool keepRunning = false,
            bool autoStart = true)
        {
            // Null names are never stored, so unnamed tasks can't be replaced or removed, and
            // keepRunning has no effect on them.
            if (name != null && _tasks.TryGetValue(name, out var old))
            {
                if (keepRunning)
                {
                    return old;
                }

                old.Stop();
            }

            var item = new TaskItem(routine, name, OnTaskEnd);
            if (name != null)
            {
                // Stored before Start, so a routine that ends during Start still finds and removes
                // its own entry.
                _tasks[name] = item;
            }

            if (autoStart)
            {
                item.Start();
            }

            return item;
        }

        public void RemoveTask(string name)
        {
            if (name != null && _tasks.TryGetValue(name, out var item))
            {
                item.Stop();
            }
        }

        /// <summary>
        /// time 秒后执行 action。
        /// </summary>
        public void WaitTimeTodo(float time, Action action, bool keepRunning = false)
        {
            AddTask(WaitTime(time, action), null, keepRunning);
        }

        /// <summary>
        /// time 秒后执行 action; 任务名为 name, 可在执行前用 RemoveTask(name) 取消。
        /// </summary>
        public void WaitTimeTodo(float time, Action action, string name, bool keepRunning = false)
        {
            AddTask(WaitTime(time, action), name, keepRunning);
        }

        /// <summary>
        /// 下一帧执行 action。
        /// </summary>
        public void WaitFrameTodo(Action action, bool keepRunning = false)
        {
            AddTask(WaitFrame(action), null, keepRunning);
        }

        private void OnTaskEnd(TaskItem item)
        {
            // The identity check keeps an ending task from dropping a different task stored under
            // its name.
            if (item.name != null && _tasks.TryGetValue(item.name, out var current) && current == item)
            {
                _tasks.Remove(item.name);
            }
        }

        private static IEnumerator WaitTime(float time, Action action)
        {
            yield return new WaitForSeconds(time);
            // An exception thrown by action is caught and logged in TaskItem.Run.
            action();
        }

        private static IEnumerator WaitFrame(Action action)
        {
            yield return null;
            action();
        }
    }
}
