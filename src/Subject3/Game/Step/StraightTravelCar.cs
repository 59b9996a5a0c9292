/*
 * Scores the straight-driving exam item. While the step is registered it listens for wheel input,
 * speed reports and the end-of-item event, and it can also run a coroutine that tracks sideways
 * drift. Register resets the shared pass flag and records the lane the car starts in. The handlers
 * and the coroutine can only clear that flag or fail steps. StepOverAll reads the flag once when
 * 直线行驶 ends, reports 稳方向盘, 不偏移 and 直线行驶 together, and then re-arms the flag; Remove undoes the
 * subscriptions and stops the coroutine.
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
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace HotFix_Project.Src.Subject3.Game.Step
{
    /// <summary>
    /// 直线行驶停车
    /// </summary>
    class StraightTravelCar : Subject3BaseStep
    {
        /// <summary>
        /// 最大的车速
        /// </summary>
        private float maxCarSpeed = 0;
        /// <summary>
        /// Cleared by the drift coroutine. When it is false, StepOverAll reports all three steps as
        /// failed, then sets it back to true.
        /// </summary>
        private bool isPass = true;
        private float correctionAngle = 0;
        /// <summary>
        /// Lane at registration time; at the end of the item 不偏移 passes only if the car is still in
        /// this lane.
        /// </summary>
        private RoadLine line;
        //行驶过程中方向盘向左或向右移动超过半格，请观察以判断，此考试项目合计此项不通过打零分
        public override void Register()
        {
            base.Register();
            EventManager.RegisterEventListener("HandleRoadLineWheel", SteerChange);
            EventManager.RegisterEventListener("StepOver", StepOverAll);
            EventManager.RegisterEventListener("CarSpeed", CarSpeed);

            // Read after base.Register, so the end-of-item comparison uses the lane the car held
            // when this step began.
            line = Subject3Controller.instance.CurrentCarLine;
            maxCarSpeed = 0;
            correctionAngle = 0;
            isPass = true;
            // Drift tracking starts only when the version check passes; otherwise only wheel and
            // speed events can fail the item.
            if(HotFixUtils.CheckVersion())
                ILRuntimeWrapper.Instance.DoCoroutineHotfix(Deviation(), "不偏移");
        }

        public override void Remove()
        {
            base.Remove();
            EventManager.RemoveEventListener("HandleRoadLineWheel", SteerChange);
            EventManager.RemoveEventListener("StepOver", StepOverAll);
            EventManager.RemoveEventListener("CarSpeed", CarSpeed);
            maxCarSpeed = 0;
            correctionAngle = 0;
            if (HotFixUtils.CheckVersion()) ILRuntimeWrapper.Instance.StopCoroutineHotfix("不偏移");
        }

        public void CarSpeed(EventData data)
        {
            // The limit is read from the bridge on the first speed report. If the bridge value is
            // zero, it is read again on the next report.
            if (maxCarSpeed == 0)
            {
                maxCarSpeed = (this.bridge as StraightTravelBridge).maxCarSpeed;
            }
            if ((float)data.data > maxCarSpeed)
            {
                EventManager.FireEvent("OtherDeductScore", new EventData() { action = "不按规定速度行驶，扣100分", data = 100 });
                EventManager.FireEvent("MoadlMessage", new EventData() { data = "不按规定速度行驶，扣100分" });
                // Unsubscribing makes the 100-point deduction fire at most once per registration,
                // even if later reports stay over the limit.
                EventManager.RemoveEventListener("CarSpeed", CarSpeed);
            }
        }

        private void SteerChange(EventData data)
        {
            // Any event on this wheel channel fails all three steps at once; the event data is not
            // inspected.
            EventManager.FireEvent("FinishStep", new EventData() { action = "稳方向盘", data = false });
            EventManager.FireEvent("FinishStep", new EventData() { action = "不偏移", data = false });
            EventManager.FireEvent("FinishStep", new EventData() { action = "直线行驶", data = false });
        }

        public IEnumerator Deviation()
        {
            Subject3Controller controller = Subject3Controller.instance;
            WaitForSeconds delay = new WaitForSeconds(0.1f);
            Vector3 newPos = Vector3.zero ;
            // The offset between the car and the reference transform is fixed here, so each later
            // tick moves the reference by exactly the car's own translation.
            Vector3 distance = controller.Car.transform.position- controller.normalizationCar.position;
            while (true)
            {
                newPos = controller.Car.transform.position - distance;
                
                controller.normalizationCar.position = newPos;

                // localPosition.x is the drift along the parent's x axis. For example, 0.7 to
                // either side exceeds 0.6 and fails the step, while 0.5 keeps it passing.
                if (Mathf.Abs(controller.normalizationCar.localPosition.x) > 0.6f)
                {
                    EventManager.FireEvent("FinishStep", new EventData() { action = "不偏移", data = false });
                    isPass = false;
                    // The coroutine stops itself after the first failure, so the failure is
                    // reported only once.
                    ILRuntimeWrapper.Instance.StopCoroutineHotfix("不偏移");
                }
                yield return delay;
            }
            
        }

        public void StepOverAll(EventData data)
        {
            if ((Exam3Project)data.data == Exam3Project.直线行驶)
            {
                if (isPass)
                {
                    EventManager.FireEvent("FinishStep", new EventData() { action = "稳方向盘", data = true });
                    // Even when isPass is true, 不偏移 passes only if the current lane equals the
                    // lane recorded in Register.
                    EventManager.FireEvent("FinishStep", new EventData() { action = "不偏移", data = Subject3Controller.instance.CurrentCarLine == line });
                    EventManager.FireEvent("FinishStep", new EventData() { action = "直线行驶", data = true });
                }
                else
                {
                    EventManager.FireEvent("FinishStep", new EventData() { action = "稳方向盘", data = false });
                    EventManager.FireEvent("FinishStep", new EventData() { action = "不偏移", data = false });
                    EventManager.FireEvent("FinishStep", new EventData() { action = "直线行驶", data = false });
                }
                

                // Stopped here whatever the version check returned; isPass is then reset for the
                // next run.
                ILRuntimeWrapper.Instance.StopCoroutineHotfix("不偏移");
                isPass = true;
            }
        }
    }
}
