using System;
using System.Collections.Generic;
using Ixdelin.Base;
using UnityEngine;

namespace Ixdelin.Component
{
    /// <summary>
    /// 引导步骤队列：每帧调用当前步骤，返回 true 时进入下一步。
    /// 通过一个隐藏的 GameObject 上的 StepManagerRunner 接入引擎的 Update。
    /// </summary>
    public class StepManager : Singleton<StepManager>
    {
        private readonly List<Func<bool>> steps = new List<Func<bool>>();
        private StepManagerRunner runner;

        public void AddStep(Func<bool> step)
        {
            if (!runner)
            {
                runner = new GameObject("[StepManager]").AddComponent<StepManagerRunner>();
                runner.onUpdate = Tick;
            }
            steps.Add(step);
        }

        public void ClearStep()
        {
            steps.Clear();
        }

        private void Tick()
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

    /// <summary>
    /// StepManager 的每帧驱动
    /// </summary>
    internal class StepManagerRunner : MonoBehaviour
    {
        public Action onUpdate;

        private void Update()
        {
            onUpdate?.Invoke();
        }
    }
}
