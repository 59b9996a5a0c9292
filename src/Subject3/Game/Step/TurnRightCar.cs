/*
 * Scores the right-turn item at a crossing, following the left-turn step's pattern with right-hand
 * rules. Register enables the error-point objects and subscribes to special-point, look-back,
 * brake and end-of-item events. It adds the speed listener only after a wait of 3, under a named
 * task that Remove cancels. On each special point, one handler marks the crossing and another
 * checks lane, right-signal duration and gear, unless the exam room is one of three that skip
 * those checks. StepOverAll reports the remaining steps when 路口右转 ends.
 */
using Ixdelin.Base;
using Ixdelin.Controller;
using Ixdelin.Event;
using Ixdelin.ExamManager;
using Ixdelin.HotFix;
using Ixdelin.Tasks;
using Ixdelin.UI;
using Ixdelin.Util;
using HotFix_Project.Util;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HotFix_Project.Src.Subject3.Game.Step
{
    class TurnRightCar : Subject3BaseStep
    {
        /// <summary>
        /// Limit for 30码内; it is reset to 30 on each Register.
        /// </summary>
        public float maxCarSpeed;

        private TurnRightBridge turnRightBridge;

        public override void Register()
        {
            maxCarSpeed = 30;
            base.Register();
            turnRightBridge = this.bridge as TurnRightBridge;
            turnRightBridge.errorpoint1.SetActive(true);
            // The second error point is active only when the exam mode is 科目二; otherwise it is
            // switched off.
            turnRightBridge.errorpoint2.SetActive(Ixdelin.ExamManager.Subject3Store.mode==Mode.科目二);
            // Two handlers share SpecialPoint: TurnRightPoint here, and StopLine further down.
            EventManager.RegisterEventListener("SpecialPoint", TurnRightPoint);
            // Speed reports are not checked until this task runs. Remove cancels it by name, so a
            // late registration cannot outlive the step.
            TaskManager.Instance.WaitTimeTodo(3, () => EventManager.RegisterEventListener("CarSpeed", CarSpeed), "路口右转检查车辆速度");
            EventManager.RegisterEventListener("ModuleButton", Look_Left_Right);
            EventManager.RegisterEventListener("HandleFootBrakeActive", HitBrakes);
            EventManager.RegisterEventListener("StepOver", StepOverAll);
            EventManager.RegisterEventListener("SpecialPoint", StopLine);

            if (Subject3ControllerBridge.Instance.CurrentTurnLight == CarTurnLight.Right)
            {
                EventManager.FireEvent("FinishStep", new EventData() { action = "右转灯", data = true });
            }
        }

        public override void Remove()
        {
            base.Remove();
            // Guards a Remove call that came without Register having assigned the bridge.
            if (turnRightBridge != null)
            {
                this.turnRightBridge.errorpoint1?.SetActive(false);
                this.turnRightBridge.errorpoint2?.SetActive(false);
            }

            EventManager.RemoveEventListener("SpecialPoint", TurnRightPoint);
            TaskManager.Instance.RemoveTask("路口右转检查车辆速度");
            // Removed here too, in case the delayed registration has already happened.
            EventManager.RemoveEventListener("CarSpeed", CarSpeed);
            EventManager.RemoveEventListener("ModuleButton", Look_Left_Right);
            EventManager.RemoveEventListener("HandleFootBrakeActive", HitBrakes);
            EventManager.RemoveEventListener("StepOver", StepOverAll);
            EventManager.RemoveEventListener("SpecialPoint", StopLine);
        }

        private void TurnRightMaxGear()
        {
            if (RCC_Settings.Instance.useAutomaticGear == false)
            {
                // Manual gears only. It deducts when CurrentGear is greater than maxGear minus
                // one; for example, with maxGear 3, gear 3 deducts and gear 2 passes.
                if ((bridge as TurnRightBridge).maxGear - 1 < Subject3Controller.instance.CurrentGear)
                {
                    EventManager.FireEvent("MoadlMessage", new EventData() { data = "不合理高挡位通过，扣100分" });
                    EventManager.FireEvent("OtherDeductScore", new EventData() { action = "不合理高挡位通过，扣100分", data = 100 });
                }
            }
        }

        public void HitBrakes(EventData data)
        {
            // Any foot-brake event marks 轻踩刹车 as done.
            EventManager.FireEvent("FinishStep", new EventData() { action = "轻踩刹车", data = true });
        }

        private void Look_Left_Right(EventData data)
        {
            // Bl true reports 右回看, and false reports 左回看.
            EventButtonData eventData = (EventButtonData)data;
            EventManager.FireEvent("FinishStep", new EventData()
            {
                action = (eventData.Bl ? "右" : "左") + "回看",
                data = true,
            });
        }

        public void CarSpeed(EventData data)
        {
            // Every report above the limit fails 30码内 again, because the listener is not removed
            // after the first one.
            if ((float)data.data > maxCarSpeed)
            {
                EventManager.FireEvent("FinishStep", new EventData() { action = "30码内", data = false });
            }
        }

        private void StopLine(EventData data)
        {
            // Marks the crossing only; the checks live in TurnRightPoint.
            Subject3Controller.instance.Crossing = true;
        }

        private void TurnRightPoint(EventData data)
        {
            Subject3Controller controller = Subject3Controller.instance;
            // These three rooms return at once and skip the lane, signal and gear checks.
            switch (Ixdelin.ExamManager.Subject3Store.ExamRoom)
            {
                case "临沂莒南线":
                case "临沂兰陵三号线":
                case "临沂费县二号线":
                    {
                        return;
                    }
                default:
                    {
                        // Accepted lanes are Fourth and Second. Any other lane deducts 100 points,
                        // while an accepted lane is only logged.
                        if (controller.CurrentCarLine != RoadLine.Fourth && controller.CurrentCarLine != RoadLine.Second)
                        {
                            EventManager.FireEvent("MoadlMessage", new EventData() { data = "未行驶在规定车道，扣100分" });
                            EventManager.FireEvent("OtherDeductScore", new EventData() { action = "未行驶在规定车道，扣100分", data = 100 });
                        }
                        else
                        {
                            Logs.Log(controller.CurrentCarLine);
                        }
                        break;
                    }

            }
            // The 右转灯 timer is ended before GetTimeUseS reads it. The reading, with 秒 removed, is
            // parsed as a float, so 2.5 deducts and 3 does not.
            TimeUtils.End("右转灯");

            // If the signal is off or set to left, 右转灯 fails. Otherwise, a right signal timed
            // under 3 seconds deducts 100 points.
            if (controller.TurnLight == CarTurnLight.Null || controller.TurnLight == CarTurnLight.Left)
            {
                EventManager.FireEvent("FinishStep", new EventData() { action = "右转灯", data = false });
            }
            else if (float.Parse(TimeUtils.GetTimeUseS("右转灯").Replace("秒", "")) < 3)
            {
                EventManager.FireEvent("MoadlMessage", new EventData() { data = "转向灯开启时间少于3秒，扣100分" });
                EventManager.FireEvent("OtherDeductScore", new EventData() { action = "转向灯开启时间少于3秒，扣100分", data = 100 });
            }
            // The gear is checked on every point that reaches this line, whatever the point's
            // action name.
            TurnRightMaxGear();
        }

        public void StepOverAll(EventData data)
        {
            if ((Exam3Project)data.data == Exam3Project.路口右转)
            {
                // At the end, 30码内 and 右转弯 are reported true, while 右回看, 右转灯 and 轻踩刹车 are reported
                // false.
                EventManager.FireEvent("FinishStep", new EventData() { action = "右回看", data = false });
                EventManager.FireEvent("FinishStep", new EventData() { action = "右转灯", data = false });
                EventManager.FireEvent("FinishStep", new EventData() { action = "30码内", data = true });
                EventManager.FireEvent("FinishStep", new EventData() { action = "轻踩刹车", data = false });
                EventManager.FireEvent("FinishStep", new EventData() { action = "右转弯", data = true });
            }
        }
    }
}
