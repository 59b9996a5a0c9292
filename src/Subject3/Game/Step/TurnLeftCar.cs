/*
 * Scores the left-turn item at a crossing. Register turns on two error-point objects and
 * subscribes to look-back, brake, end-of-item and special-point events. It adds the speed listener
 * only after a wait of 3, under a named task. Remove reverses each of these, including cancelling
 * that task. Special points drive two handlers: one marks the crossing, and the other checks lane,
 * left-signal duration and gear, which some exam rooms skip entirely. StepOverAll reports the
 * remaining steps when 路口左转 ends.
 */
using Ixdelin.Base;
using Ixdelin.Controller;
using Ixdelin.Event;
using Ixdelin.ExamManager;
using Ixdelin.HotFix;
using Ixdelin.Tasks;
using Ixdelin.UI;
using Ixdelin.Util;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HotFix_Project.Src.Subject3.Game.Step
{
    public class TurnLeftCar : Subject3BaseStep
    {
        /// <summary>
        /// Speed limit for 30码内; it is set to 30 on every Register.
        /// </summary>
        public float maxCarSpeed;
        private TurnLeftBridge turnLeftBridge;

        public override void Register()
        {
            // Set before base.Register, so the value is in place before any listener can fire.
            maxCarSpeed = 30;
            base.Register();
            turnLeftBridge = this.bridge as TurnLeftBridge;
            turnLeftBridge.errorpoint1.SetActive(true);
            turnLeftBridge.errorpoint2.SetActive(true);
            // Until this task runs, speed reports are not checked. Naming the task lets Remove
            // cancel it if the step ends before the wait is over.
            TaskManager.Instance.WaitTimeTodo(3, () => EventManager.RegisterEventListener("CarSpeed", CarSpeed), "路口左转检查车辆速度");
            EventManager.RegisterEventListener("ModuleButton", Look_Left_Right);
            EventManager.RegisterEventListener("HandleFootBrakeActive", HitBrakes);
            EventManager.RegisterEventListener("StepOver", StepOverAll);
            // StopLine and TurnLeftPoint both handle SpecialPoint. One marks the crossing, and
            // the other scores lane, left signal and gear.
            EventManager.RegisterEventListener("SpecialPoint", StopLine);
            EventManager.RegisterEventListener("SpecialPoint", TurnLeftPoint);

            if (Subject3ControllerBridge.Instance.CurrentTurnLight == CarTurnLight.Left)
            {
                EventManager.FireEvent("FinishStep", new EventData() { action = "左转灯", data = true });
            }

        }

        public override void Remove()
        {
            base.Remove();
            // turnLeftBridge is assigned only in Register, so this guard covers a Remove call that
            // had no Register before it.
            if (turnLeftBridge != null)
            {
                this.turnLeftBridge.errorpoint1?.SetActive(false);
                this.turnLeftBridge.errorpoint2?.SetActive(false);
            }
            TaskManager.Instance.RemoveTask("路口左转检查车辆速度");
            // Removed here too, in case the delayed registration has already run.
            EventManager.RemoveEventListener("CarSpeed", CarSpeed);
            EventManager.RemoveEventListener("ModuleButton", Look_Left_Right);
            EventManager.RemoveEventListener("HandleFootBrakeActive", HitBrakes);
            EventManager.RemoveEventListener("StepOver", StepOverAll);
            EventManager.RemoveEventListener("SpecialPoint", StopLine);
            EventManager.RemoveEventListener("SpecialPoint", TurnLeftPoint);
        }

        public void HitBrakes(EventData data)
        {
            // Any foot-brake event marks 轻踩刹车 as done.
            EventManager.FireEvent("FinishStep", new EventData() { action = "轻踩刹车", data = true });
        }

        private void Look_Left_Right(EventData data)
        {
            EventButtonData eventData = (EventButtonData)data;
            EventManager.FireEvent("FinishStep", new EventData()
            {
                action = (eventData.Bl ? "右" : "左") + "回看",
                data = true,
            });
        }

        public void CarSpeed(EventData data)
        {
            // This listener stays subscribed, so every report above 30 fails 30码内 again.
            if ((float)data.data > maxCarSpeed)
            {
                EventManager.FireEvent("FinishStep", new EventData() { action = "30码内", data = false });
            }
        }

        private void TurnLeftPoint(EventData data)
        {
            Subject3Controller controller = Subject3Controller.instance;
            // In these three rooms the method returns at once, so lane, signal and gear are not
            // checked at all.
            switch (Ixdelin.ExamManager.Subject3Store.ExamRoom)
            {
                case "临沂莒南线":
                case "临沂兰陵三号线":
                case "临沂罗庄线":
                    {
                        return;
                    }

                default:
                    {
                        // Only the First and Fourth lanes are accepted; any other lane deducts 100
                        // points.
                        if (controller.CurrentCarLine != RoadLine.First && controller.CurrentCarLine != RoadLine.Fourth)
                        {
                            EventManager.FireEvent("MoadlMessage", new EventData() { data = "未行驶在规定车道，扣100分" });
                            EventManager.FireEvent("OtherDeductScore", new EventData() { action = "未行驶在规定车道，扣100分", data = 100 });
                        }
                        break;
                    }

            }
            // The timer is ended before GetTimeUseS reads it. The reading, with 秒 removed, is
            // parsed as a float, so 2.5 deducts and 3 does not.
            TimeUtils.End("左转灯");

            // If the signal is off or set to right, 左转灯 fails. Otherwise, a left signal timed
            // under 3 seconds deducts 100 points.
            if (controller.TurnLight == CarTurnLight.Null || controller.TurnLight == CarTurnLight.Right)
            {
                EventManager.FireEvent("FinishStep", new EventData() { action = "左转灯", data = false });
            }
            else if (float.Parse(TimeUtils.GetTimeUseS("左转灯").Replace("秒", "")) < 3)
            {
                EventManager.FireEvent("MoadlMessage", new EventData() { data = "转向灯开启时间少于3秒，扣100分" });
                EventManager.FireEvent("OtherDeductScore", new EventData() { action = "转向灯开启时间少于3秒，扣100分", data = 100 });
            }
            // The point's action name is passed on, so a point named 边角线 skips the gear check.
            TurnLeftMaxGear(data.action);
        }

        private void TurnLeftMaxGear(string pointAction = "")
        {
            if (RCC_Settings.Instance.useAutomaticGear == false)
            {
                // Points named 边角线 never trigger the gear deduction.
                if (pointAction == "边角线")
                {
                    return;
                }
                // Deducts when the gear is above maxGear minus one; with maxGear 2, gear 2 deducts
                // and gear 1 passes.
                if ((bridge as TurnLeftBridge).maxGear - 1 < Subject3Controller.instance.CurrentGear)
                {
                    EventManager.FireEvent("MoadlMessage", new EventData() { data = "不合理高挡位通过，扣100分" });
                    EventManager.FireEvent("OtherDeductScore", new EventData() { action = "不合理高挡位通过，扣100分", data = 100 });
                }
            }
        }

        private void StopLine(EventData data)
        {
            // Only marks the controller as crossing; all scoring happens in TurnLeftPoint.
            Subject3Controller.instance.Crossing = true;
        }

        public void StepOverAll(EventData data)
        {
            if ((Exam3Project)data.data == Exam3Project.路口左转)
            {
                // At the end, 30码内 and 左转弯 are reported true, while 左回看, 左转灯 and 轻踩刹车 are reported
                // false.
                EventManager.FireEvent("FinishStep", new EventData() { action = "左回看", data = false });
                EventManager.FireEvent("FinishStep", new EventData() { action = "左转灯", data = false });
                EventManager.FireEvent("FinishStep", new EventData() { action = "30码内", data = true });
                EventManager.FireEvent("FinishStep", new EventData() { action = "轻踩刹车", data = false });
                EventManager.FireEvent("FinishStep", new EventData() { action = "左转弯", data = true });
            }
        }
    }
}
