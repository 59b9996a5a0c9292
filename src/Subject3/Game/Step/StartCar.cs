/*
 * Runs the pre-start checklist. Register subscribes handlers that turn gear, handbrake, look-back
 * and lane-change events into "FinishStep" results, and raises the crossing and crimping flags. It
 * also schedules two named tasks: one penalises not moving off, and the other, after a short wait,
 * starts watching "CarSpeed" so that moving off cancels the penalty. Remove unsubscribes
 * everything and cancels both tasks by name. A "StepOver" event for the start project reports
 * every checklist action with false and releases the crimping lock.
 */
using System.Collections.Generic;
using Ixdelin.Base;
using Ixdelin.Controller;
using Ixdelin.Event;
using Ixdelin.ExamManager;
using Ixdelin.HotFix;
using Ixdelin.Tasks;
using Ixdelin.UI;
using Ixdelin.Util;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace HotFix_Project.Src.Subject3.Game.Step
{
    /// <summary>
    /// 起步前准备工作
    /// </summary>
    public class StartCar : Subject3BaseStep
    {
       
        /// <summary>
        /// Lets the left lane change be credited once. It is cleared on the first qualifying
        /// HandleLine event and set back by Register and Remove.
        /// </summary>
        private bool changeLineLock;

        public override void Register()
        {
            subject3Instance = Subject3ControllerBridge.Instance;
            bridge = subject3Instance.baseHotfixBridge;
            base.Register();
            ReadingText();
            EventManager.RegisterEventListener("ChangeAutoGear", ChangeMode);
            EventManager.RegisterEventListener("HandChangeGear", HandChangeGear);
            EventManager.RegisterEventListener("HandleBrakeActive", HandleBrakeActive);
            EventManager.RegisterEventListener("ModuleButton", Look_Left_Right);
            EventManager.RegisterEventListener("StepOver", StepOverAll);
            EventManager.RegisterEventListener("HandleLine", ChangeLineToLeft);
            Subject3ControllerBridge.Instance.Crossing = true;
            changeLineLock = true;
            Subject3ControllerBridge.Instance.IsCrimpingLock = true;
            // The penalty task is keyed by its name so CheckStartMove and Remove can cancel it;
            // unless cancelled, it calls StartMoveCar after 25.
            Singleton<TaskManager>.Instance.WaitTimeTodo(25,StartMoveCar,"具备起步条件但超过10S未起步");
            // Speed watching starts only after 2, so readings from the first moments of the stage
            // cannot cancel the penalty.
            Singleton<TaskManager>.Instance.WaitTimeTodo(2,() =>
            {
                EventManager.RegisterEventListener("CarSpeed", CheckStartMove);
            },"检查车辆速度");
        }
        public override void Remove()
        {
            base.Remove();
            EventManager.RemoveEventListener("ChangeAutoGear", ChangeMode);
            EventManager.RemoveEventListener("HandChangeGear", HandChangeGear);
            EventManager.RemoveEventListener("HandleBrakeActive", HandleBrakeActive);
            EventManager.RemoveEventListener("ModuleButton", Look_Left_Right);
            EventManager.RemoveEventListener("StepOver", StepOverAll);
            EventManager.RemoveEventListener("HandleLine", ChangeLineToLeft);
            changeLineLock = true;
            Singleton<TaskManager>.Instance.RemoveTask("具备起步条件但超过10S未起步");
            Singleton<TaskManager>.Instance.RemoveTask("检查车辆速度");
            EventManager.RemoveEventListener("CarSpeed", CheckStartMove);

        }
        /// <summary>
        /// 切换换挡方式
        /// </summary>
        /// <param name="data"></param>
        private void ChangeMode(EventData data)
        {
            EventManager.FireEvent("FinishStep",new EventData(){action = "挂挡",data = true});
        }
        /// <summary>
        /// 手动挡挂档
        /// </summary>
        /// <param name="data"></param>
        private void HandChangeGear(EventData data)
        {
            // Values of -1 and below, including -2, which the stop stage treats as neutral, do not
            // count as engaging a gear.
            if((int)data.data > -1) EventManager.FireEvent("FinishStep",new EventData(){action = "挂挡",data = true});
        }
        /// <summary>
        /// 手刹
        /// </summary>
        /// <param name="data"></param>
        private void HandleBrakeActive(EventData data)
        {
            // A false value means the handbrake was released.
            if(!(bool)data.data) EventManager.FireEvent("FinishStep",new EventData(){action = "松手刹",data = true});
        }
        /// <summary>
        /// 换道
        /// </summary>
        /// <param name="data"></param>
        private void Look_Left_Right(EventData data)
        {
            // The event must be an EventButtonData; Bl true credits the right look-back and false
            // the left.
            EventButtonData eventData = (EventButtonData)data;
            EventManager.FireEvent("FinishStep",new EventData(){action = eventData.Bl ? "右回看" :"左回看",data = true});
        }
        /// <summary>
        /// 向左变道
        /// </summary>
        /// <param name="data"></param>
        private void ChangeLineToLeft(EventData data)
        {
            // No lane change is credited while the car is in either outermost lane.
            if(Subject3ControllerBridge.Instance.CurrentCarLine == RoadLine.最外车道1 || Subject3ControllerBridge.Instance.CurrentCarLine == RoadLine.最外车道2) return;
            // Only the first qualifying event counts: Crossing is cleared at once, and the credit
            // follows after 1.5.
            if (changeLineLock)
            {
                changeLineLock = false;
                Singleton<TaskManager>.Instance.WaitTimeTodo(1.5f,() =>
                {
                    EventManager.FireEvent("FinishStep",new EventData(){action = "向左变道",data = true});
                },true);
                Subject3ControllerBridge.Instance.Crossing = false;
            }
        }
        private void StartMoveCar()
        {
            // No deduction is made once the exam has ended.
            if (!Subject3Controller.instance.IsEnd)
            {
                EventManager.FireEvent("OtherDeductScore", new EventData() { action = "具备起步条件但超过10S未起步，扣10分", data = 10 });
                EventManager.FireEvent("MoadlMessage", new EventData() { data = "具备起步条件但超过10S未起步，扣10分" });
            }
        }

        private void CheckStartMove(EventData data)
        {
            // Any speed above 1 counts as moving off: the pending penalty is cancelled and this
            // handler unsubscribes itself, so later speed events are ignored.
            if((float)data.data > 1)
            {
                Singleton<TaskManager>.Instance.RemoveTask("具备起步条件但超过10S未起步");
                EventManager.RemoveEventListener("CarSpeed", CheckStartMove);
            }
        }
        /// <summary>
        /// 整个流程结束
        /// </summary>
        /// <param name="data"></param>
        public void StepOverAll(EventData data)
        {
            // StepOver events for other projects are ignored.
            if ((Exam3Project)data.data == Exam3Project.起步)
            {
                EventManager.FireEvent("FinishStep",new EventData(){action = "左回看",data = false});
                EventManager.FireEvent("FinishStep",new EventData(){action = "左转灯",data = false});
                EventManager.FireEvent("FinishStep",new EventData(){action = "鸣笛",data = false});
                EventManager.FireEvent("FinishStep",new EventData(){action = "松手刹",data = false});
                EventManager.FireEvent("FinishStep",new EventData(){action = "挂挡",data = false});
                EventManager.FireEvent("FinishStep",new EventData(){action = "向左变道",data = false});
                Subject3ControllerBridge.Instance.IsCrimpingLock = false;
            }
        } 
    }
}
