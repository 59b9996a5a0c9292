/*
 * Scores the meeting-an-oncoming-car item from speed, brake and steering events. Register sets a
 * 30 km/h limit and a steering threshold of 5.5, then subscribes four handlers that Remove
 * unsubscribes. Unlike the other steps, the closing event judges speed and lane position from the
 * controller's state at that moment instead of using fixed values.
 */
using Ixdelin;
using Ixdelin.Controller;
using Ixdelin.Event;
using UnityEngine;

namespace HotFix_Project.Src.Subject3.Game.Step {
    class MeetCar  : Subject3BaseStep {
        public float maxCarSpeed; //最大速度
        public float deviationMax; //抖动检测最大值
        
        public override void Register()
        {
            base.Register();

            maxCarSpeed = 30; //最大速度
            deviationMax = 5.5f;
            EventManager.RegisterEventListener(EventConsts.CarSpeed, CarSpeed);
            EventManager.RegisterEventListener(EventConsts.HandleFootBrakeActive, HitBrakes);
            EventManager.RegisterEventListener(EventConsts.StepOver, StepOverAll);
            EventManager.RegisterEventListener(EventConsts.SteerChange, MonitorSteerChange);
        }
        public override void Remove() {
            base.Remove();
            EventManager.RemoveEventListener(EventConsts.CarSpeed, CarSpeed);
            EventManager.RemoveEventListener(EventConsts.HandleFootBrakeActive, HitBrakes);
            EventManager.RemoveEventListener(EventConsts.StepOver, StepOverAll);
            EventManager.RemoveEventListener(EventConsts.SteerChange, MonitorSteerChange);
        }

        //获取当前速度是否大于最大速度
        public void CarSpeed(EventData data)
        {
            // A reading above 30 reports a failure at once. The closing event reports speed again,
            // based on the speed at that moment.
            if ((float)data.data > maxCarSpeed) {
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "30码内", data = false});
            }
        }
        //监听操作方向盘是否抖动
        private void MonitorSteerChange(EventData data) {

            EventSteerData eventData = data as EventSteerData;

            // The check uses the magnitude, so a steer input of -6 trips it just as 6 would, while
            // 5.5 itself does not.
            if (Mathf.Abs(eventData.steerInput) > deviationMax) {
                EventManager.FireEvent(EventConsts.OtherDeductScore, new EventData {action="方向操控不稳，扣100分",data=100});
                EventManager.FireEvent(EventConsts.MoadlMessage, new EventData {data="方向操控不稳，扣100分"});
                // Removing the listener limits this deduction to one per registration.
                EventManager.RemoveEventListener(EventConsts.SteerChange, MonitorSteerChange);
            }
        }
        //监听踩住刹车
        public void HitBrakes(EventData data) {
            EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "踩刹车", data = true});
        }
        //结束考试
        public void StepOverAll(EventData data) {
            if (((Exam3Project) data.data) == Exam3Project.会车) {
                EventManager.FireEvent(EventConsts.FinishStep, new EventData
                    {action = "30码内", data = Subject3Controller.instance.CurrentSpeed <= maxCarSpeed});
                EventManager.FireEvent(EventConsts.FinishStep, new EventData
                    {action = "道内靠右", data = Subject3Controller.instance.CurrentCarLine == RoadLine.Right});
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "踩刹车", data = false});
            }
        }
    }
}
