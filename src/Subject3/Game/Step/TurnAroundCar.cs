/*
 * Scores the U-turn item. Start trims the step list for some exam rooms, and Register subscribes
 * to the special-point, module-button and end-of-item events and applies per-room settings. Each
 * special point runs Check, which scores the lane, left-signal timing, the look-back step and the
 * gear. The specialPoint flag gates Check: it is true by default, but one exam room starts it as
 * false, so the first special point is skipped and only later ones are scored. Remove detaches the
 * three listeners.
 */
using Ixdelin.Base;
using Ixdelin.Controller;
using Ixdelin.Event;
using Ixdelin.ExamManager;
using Ixdelin.HotFix;
using Ixdelin.Tasks;
using Ixdelin.UI;
using Ixdelin.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace HotFix_Project.Src.Subject3.Game.Step
{
    public class TurnAroundCar : Subject3BaseStep
    {

        /// <summary>
        /// Gates Check. It is set in Register, and for one room TurnAround turns it back on after
        /// the first Check call.
        /// </summary>
        private bool specialPoint;

        public override void Start()
        {
            base.Start();
            switch (Ixdelin.ExamManager.Subject3Store.ExamRoom)
            {
                // In these two rooms the 走最左侧车道 step is removed from the 掉头 config and from the
                // step state dictionary, so it is neither shown nor scored.
                case "临沂兰陵三号线":
                case "临沂沂水一号线":
                    {
                        Subject3Controller.instance.config.stepsConfig["掉头"].Remove("走最左侧车道");
                        if (Subject3Controller.instance.stepStateDic.ContainsKey("走最左侧车道")) Subject3Controller.instance.stepStateDic.Remove("走最左侧车道");
                        // The tip box is rebuilt only when 掉头 is the current exam item, so that it
                        // shows the trimmed step list.
                        if (Ixdelin.ExamManager.Subject3Store.exam3 == Exam3Project.掉头)
                        {
                            Subject3Controller.instance.topTipBox.ClearSteps();
                            Subject3Controller.instance.topTipBox.CreateStep(Subject3Controller.instance.config.stepsConfig["掉头"]);

                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        public override void Register()
        {
            base.Register();
            EventManager.RegisterEventListener("SpecialPoint", TurnAround);
            EventManager.RegisterEventListener("ModuleButton", Look_Left_Right);
            EventManager.RegisterEventListener("StepOver", StepOverAll);
            specialPoint = true;
            // A left signal that is already on at registration counts as 左转灯 immediately.
            if (Subject3ControllerBridge.Instance.CurrentTurnLight == CarTurnLight.Left)
            {
                EventManager.FireEvent("FinishStep", new EventData() { action = "左转灯", data = true });
            }
            switch (Ixdelin.ExamManager.Subject3Store.ExamRoom)
            {
                case "临沂莒南线":
                    {
                        // In this room, the coroutine named 一挡连续距离 is stopped when this step
                        // begins.
                        ILRuntimeWrapper.Instance.StopCoroutineHotfix("一挡连续距离");
                        break;
                    }
                case "临沂正通三号线":
                    {
                        // Starting as false makes the first special point pass through Check
                        // without any scoring.
                        specialPoint = false;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

        }

        public override void Remove()
        {
            base.Remove();
            EventManager.RemoveEventListener("SpecialPoint", TurnAround);
            EventManager.RemoveEventListener("ModuleButton", Look_Left_Right);
            EventManager.RemoveEventListener("StepOver", StepOverAll);
        }

        private void TurnAroundMaxGear()
        {
            if (RCC_Settings.Instance.useAutomaticGear == false)
            {
                // Applies with manual gears only. It deducts when the current gear exceeds
                // _maxGear minus one; with _maxGear 3, gear 3 deducts and gear 2 passes.
                if ((bridge as TurnAroundBridge)._maxGear - 1 < Subject3Controller.instance.CurrentGear)
                {
                    EventManager.FireEvent("MoadlMessage", new EventData() { data = "不合理高挡位通过，扣100分" });
                    EventManager.FireEvent("OtherDeductScore", new EventData() { action = "不合理高挡位通过，扣100分", data = 100 });
                }
            }
        }

        private void Look_Left_Right(EventData data)
        {
            // Bl true maps to 右回看 and false to 左回看; either one is reported as done.
            EventButtonData eventData = (EventButtonData)data;
            EventManager.FireEvent("FinishStep", new EventData()
            {
                action = (eventData.Bl ? "右" : "左") + "回看",
                data = true,
            });
        }

        private void TurnAround(EventData data)
        {
            // Check runs before the flag is set, so in that room the first point is skipped and
            // every later point is scored.
            Check();

            switch (Ixdelin.ExamManager.Subject3Store.ExamRoom)
            {
                case "临沂正通三号线":
                    {
                        specialPoint = true;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

        }

        private void Check()
        {
            if (specialPoint)
            {
                Subject3Controller controller = Subject3Controller.instance;
                // The lane passes in the first lane, or when CurrentSortindex is 0.
                EventManager.FireEvent("FinishStep", new EventData() { action = "走最左侧车道", data = Subject3Controller.instance.CurrentCarLine == RoadLine.First || subject3Instance.CurrentSortindex == 0 });
                // Crossing is set before the signal check, marking that the car has reached the
                // turn point.
                Subject3Controller.instance.Crossing = true;
                // The 左转灯 timer is ended here, before its elapsed time is read below.
                TimeUtils.End("左转灯");
                // If the signal is off or set to right, 左转灯 fails. Otherwise, a left signal timed
                // under 3 seconds deducts 100 points. The reading is parsed as a number after its
                // 秒 suffix is stripped.
                if (controller.TurnLight == CarTurnLight.Null || controller.TurnLight == CarTurnLight.Right)
                {
                    EventManager.FireEvent("FinishStep", new EventData() { action = "左转灯", data = false });
                }
                else if (float.Parse(TimeUtils.GetTimeUseS("左转灯").Replace("秒", "")) < 3)
                {
                    EventManager.FireEvent("MoadlMessage", new EventData() { data = "转向灯开启时间少于3秒，扣100分" });
                    EventManager.FireEvent("OtherDeductScore", new EventData() { action = "转向灯开启时间少于3秒，扣100分", data = 100 });
                }
                // 左回看 is reported as false at the point, and the gear check follows.
                EventManager.FireEvent("FinishStep", new EventData() { action = "左回看", data = false });
                TurnAroundMaxGear();
            }
        }

        public void StepOverAll(EventData data)
        {
            if ((Exam3Project)data.data == Exam3Project.掉头)
            {
                // When 掉头 ends, 左回看 and 左转灯 are reported false and 掉头 true, in that order.
                EventManager.FireEvent("FinishStep", new EventData() { action = "左回看", data = false });
                EventManager.FireEvent("FinishStep", new EventData() { action = "左转灯", data = false });
                EventManager.FireEvent("FinishStep", new EventData() { action = "掉头", data = true });
            }
        }
    }
}
