/*
 * Runs the simulated-driving stage as an ordered list of sub-steps held on the shared
 * simulationBridge. Init adapts the steps and stepsMenu lists to the exam room and gear mode.
 * Register hides overPoint and publishes the current menu entry. Each "NextStep" event whose
 * action equals the expected nextStepName advances currentStep and publishes the next entry
 * through Subject3Store.exam3 and a "Subject3Info" event. Remove shows overPoint again and resets
 * currentStep and nextStepName, so a later run starts from index 0.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Ixdelin.Controller;
using Ixdelin.Event;
using Ixdelin.ExamManager;
using Ixdelin.HotFix;
using Ixdelin.UI;
using Ixdelin.Util;
using UnityEngine;

namespace HotFix_Project.Src.Subject3.Game.Step
{
    /// <summary>
    /// 模拟行驶
    /// </summary>
    public class SimulationCar : Subject3BaseStep
    {
        /// <summary>
        /// Cached only by Init; Register, Remove and the handlers reach the bridge through
        /// subject3Instance instead.
        /// </summary>
        private SimulationBridge simulationBridge;
        public override void Register()
        {
            // subject3Instance and bridge are set before base.Register, so they already hold the
            // current controller when the base registration runs.
            subject3Instance = Subject3ControllerBridge.Instance;
            bridge = subject3Instance.baseHotfixBridge;
            base.Register();
            subject3Instance.simulationBridge.overPoint.SetActive(false);
            // Removing before registering keeps a repeated Register from adding a second
            // FinishCurrentStep subscription.
            EventManager.RemoveEventListener("NextStep", FinishCurrentStep);
            EventManager.RegisterEventListener("NextStep", FinishCurrentStep);
            TimeUtils.Start();


            // Publishes the entry at currentStep, which is 0 after a previous Remove.
            NextStep();
            EventManager.RemoveEventListener("EndSpeak", EndSpeak);
        }
        public override void Remove()
        {
            base.Remove();
            // The reset puts the flow back at index 0 with the action name that FinishCurrentStep
            // expects first.
            if (subject3Instance.simulationBridge != null)
            {
                subject3Instance.simulationBridge.overPoint?.SetActive(true);
                subject3Instance.simulationBridge.currentStep = 0;
                subject3Instance.simulationBridge.nextStepName = "直线行驶";
            }
            EventManager.RemoveEventListener("NextStep", FinishCurrentStep);
            EventManager.FireEvent("CancelStopCat");
            EventManager.FireEvent("ResetUIState");
        }
        /// <summary>
        /// 获取Mono堆中某物件内存地址
        /// </summary>
        /// <param name="o">任意类对象（引用类型）</param>
        /// <returns>字符串形式</returns>
        public string getMemory(object o)
        {
            // The handle is allocated, turned into its IntPtr and freed straight away, and that
            // pointer value is formatted as uppercase hexadecimal with a "0x" prefix.
            GCHandle h = GCHandle.Alloc(o, GCHandleType.WeakTrackResurrection);
            IntPtr addr = GCHandle.ToIntPtr(h);
            h.Free();
            return "0x" + addr.ToString("X");
        }
        
        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            subject3Instance = Subject3ControllerBridge.Instance;
            bridge = subject3Instance.baseHotfixBridge;
            simulationBridge = subject3Instance.simulationBridge;
            //增加一个手动挡挂挡
            if (!RCC_Settings.Instance.useAutomaticGear)
            {
                switch (Subject3Store.ExamRoom)
                {
                    case "临沂长城三号线":
                        simulationBridge.steps[simulationBridge.steps.Count - 5] = simulationBridge.upDownShift;
                        simulationBridge.stepsMenu[simulationBridge.stepsMenu.Count - 5] = Exam3Project.加减档;
                        break;
                    case "临沂长城一号线":
                        break;
                    case "临沂罗庄线":
                        simulationBridge.steps[simulationBridge.steps.Count - 7] = simulationBridge.upDownShift;
                        simulationBridge.stepsMenu[simulationBridge.stepsMenu.Count - 7] = Exam3Project.加减档;
                        break;
                    case "临沂华建三号线":
                        simulationBridge.steps[simulationBridge.steps.Count - 11] = simulationBridge.upDownShift;
                        simulationBridge.stepsMenu[simulationBridge.stepsMenu.Count - 11] = Exam3Project.加减档;
                        break;
                    case "临沂兰陵三号线":
                        simulationBridge.steps[simulationBridge.steps.Count - 4] = simulationBridge.upDownShift;
                        simulationBridge.stepsMenu[simulationBridge.stepsMenu.Count - 4] = Exam3Project.加减档;
                        break;
                    case "临沂沂水一号线":
                        simulationBridge.steps[simulationBridge.steps.Count - 12] = simulationBridge.upDownShift;
                        simulationBridge.stepsMenu[simulationBridge.stepsMenu.Count - 12] = Exam3Project.加减档;
                        break;
                    case "临沂郯城线":
                        simulationBridge.steps[simulationBridge.steps.Count - 3] = simulationBridge.upDownShift;
                        simulationBridge.stepsMenu[simulationBridge.stepsMenu.Count - 3] = Exam3Project.加减档;
                        break;
                    case "临沂费县三号线":
                        simulationBridge.steps[simulationBridge.steps.Count - 10] = simulationBridge.upDownShift;
                        simulationBridge.stepsMenu[simulationBridge.stepsMenu.Count - 10] = Exam3Project.加减档;
                        break;
                    case "临沂费县二号线":
                        simulationBridge.steps[simulationBridge.steps.Count - 7] = simulationBridge.upDownShift;
                        simulationBridge.stepsMenu[simulationBridge.stepsMenu.Count - 7] = Exam3Project.加减档;
                        break;
                    case "临沂莒南线":
                        simulationBridge.steps[simulationBridge.steps.Count - 10] = simulationBridge.upDownShift;
                        simulationBridge.stepsMenu[simulationBridge.stepsMenu.Count - 10] = Exam3Project.加减档;
                        break;
                    case "临沂正通三号线":
                        simulationBridge.steps[simulationBridge.steps.Count - 9] = simulationBridge.upDownShift;
                        simulationBridge.stepsMenu[simulationBridge.stepsMenu.Count - 9] = Exam3Project.加减档;
                        break;
                }
            }
            else
            {
                switch (Subject3Store.ExamRoom)
                {
                    case "临沂费县三号线":
                        simulationBridge.steps[simulationBridge.steps.Count - 10].delayed = 3f;
                        simulationBridge.uodownPOS.transform.position += new Vector3(0, 0.3f, 35);
                        break;
                    case "临沂费县二号线":
                        simulationBridge.steps[simulationBridge.steps.Count - 7].delayed = 3f;
                        simulationBridge.uodownPOS.transform.position += new Vector3(0, 0.3f, 35);
                        break;
                }
            }
        }
        /// <summary>
        /// 切换求往下一个子流程
        /// </summary>
        private void NextStep()
        {
            // Past the end of the menu, exam3 keeps its last value but "Subject3Info" still fires.
            if(subject3Instance.simulationBridge.currentStep < subject3Instance.simulationBridge.stepsMenu.Count)Subject3Store.exam3 = subject3Instance.simulationBridge.stepsMenu[subject3Instance.simulationBridge.currentStep];
            EventManager.FireEvent("Subject3Info");
        }

        /// <summary>
        /// 结束当前流程
        /// </summary>
        /// <param name="data"></param>
        private void FinishCurrentStep(EventData data)
        {
            // Any action other than the expected one is ignored, so sub-steps complete only in
            // order. The event's data must be a string naming the next expected action.
            if (subject3Instance.simulationBridge.nextStepName != data.action) return;
            subject3Instance.simulationBridge.nextStepName = (string)data.data;
            // currentStep stops at the last index. With a 3-entry menu, a finish at step 1 moves
            // to 2, but a finish at step 2 only updates nextStepName.
            if (subject3Instance.simulationBridge.currentStep < subject3Instance.simulationBridge.stepsMenu.Count - 1)
            {
                subject3Instance.simulationBridge.currentStep++;
                NextStep();
            }
        }
    }
}
