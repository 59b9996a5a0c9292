/*
 * Runs guide steps one at a time from the frame update. Each tick calls only the first step. A
 * step that returns true is removed, so the next step first runs on the following tick. A step
 * that keeps returning false is called every frame and blocks all steps behind it.
 */
using System;
using System.Collections.Generic;
using Ixdelin.Base;
using Ixdelin.Times;

namespace Ixdelin.Component
{
    /// <summary>
    /// 引导步骤队列：每帧（TimeManager.onUpdate）调用当前步骤，返回 true 时进入下一步。
    /// </summary>
    public class StepManager : Singleton<StepManager>
    {
        private readonly List<Func<bool>> steps = new List<Func<bool>>();

        /// <summary>
        /// Subscribes on construction, so Instance must be touched before any step can advance;
        /// this class never unsubscribes.
        /// </summary>
        public StepManager()
        {
            Singleton<TimeManager>.Instance.onUpdate += Tick;
        }

        public void AddStep(Func<bool> step)
        {
            steps.Add(step);
        }

        public void ClearStep()
        {
            steps.Clear();
        }

        private void Tick(float deltaTime)
        {
            if (steps.Count == 0)
            {
                return;
            }
            Func<bool> step = steps[0];
            // 步骤内部可能清空或重建队列，只在它仍是当前步骤时移走它
            if (step() && steps.Count > 0 && steps[0] == step)
            {
                steps.RemoveAt(0);
            }
        }
    }
}
