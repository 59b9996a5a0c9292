/*
 * Judges the pull-over stage. Speed events pass through PitStop, which waits for the car to exceed
 * 1 and then drop to 0.01 or less. That stop starts the "车辆停稳" timer and two polling coroutines,
 * each deducting 100 points if neutral or the handbrake comes too late; the matching gear or
 * handbrake event cancels each one. Pulling the handbrake also checks the distance to stopTraget,
 * and only then starts listening for the turn light going off, which is scored against the same
 * timer. Remove unsubscribes the handlers and stops both timing coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ixdelin.Controller;
using Ixdelin.Event;
using Ixdelin.HotFix;
using Ixdelin.UI;
using Ixdelin.Util;
using UnityEngine;
using HotFix_Project.Util;
using Ixdelin.Base;

namespace HotFix_Project.Src.Subject3.Game.Step
{
    /// <summary>
    /// bridge must be a StopCarBridge, since stopCarOver and the three time limits are read through
    /// casts to it.
    /// </summary>
    public class StopCar : Subject3BaseStep
    {
        /// <summary>
        /// True once the car has exceeded speed 1, so the next near-zero speed counts as stopping.
        /// </summary>
        private bool stopCarState;
        /// <summary>
        /// While true, PitStop keeps watching speed; it is cleared when the stop is detected, so
        /// the timers start only once per Register.
        /// </summary>
        private bool stopCarLock;
        public override void Register()
        {
            stopCarState = false;
            stopCarLock = true;
            base.Register();
            // The crimping lock stays raised until StepOverAll releases it for the pull-over
            // project.
            Subject3Controller.instance.IsCrimpingLock = true;
            (bridge as StopCarBridge).stopCarOver.enabled = true;
            EventManager.RegisterEventListener("ModuleButton", Look_Left_Right);
            EventManager.RegisterEventListener("HandleBrakeActive", HandleBrakeActive);
            EventManager.RegisterEventListener("ChangeAutoGear", ChangeMode);
            EventManager.RegisterEventListener("StepOver", StepOverAll);
            EventManager.RegisterEventListener("HandChangeGear", HandChangeGear);
            EventManager.RegisterEventListener("CarSpeed",CarSpeed);
            // A right turn light already on at the start is credited at once instead of waiting
            // for a later event.
            if (Subject3ControllerBridge.Instance.CurrentTurnLight == CarTurnLight.Right) EventManager.FireEvent("FinishStep",new EventData(){action = "右转灯",data = true});
            Singleton<ILRuntimeWrapper>.Instance.StopCoroutineHotfix("一挡连续距离");
        }

        public override void Remove()
        {
            base.Remove();
            stopCarLock = true;
            stopCarState = false;
            EventManager.RemoveEventListener("HandleBrakeActive", HandleBrakeActive);
            EventManager.RemoveEventListener("ModuleButton", Look_Left_Right);
            // ChangeLightStatus is subscribed only after the handbrake is pulled, but it is
            // removed here in every case.
            EventManager.RemoveEventListener("ChangeLightStatus", CloseRightLight);
            EventManager.RemoveEventListener("ChangeAutoGear", ChangeMode);
            EventManager.RemoveEventListener("StepOver", StepOverAll);
            EventManager.RemoveEventListener("HandChangeGear", HandChangeGear);
            EventManager.RemoveEventListener("CarSpeed",CarSpeed);
            Singleton<ILRuntimeWrapper>.Instance.StopCoroutineHotfix("StopCarAfterNullGearTime");
            Singleton<ILRuntimeWrapper>.Instance.StopCoroutineHotfix("StopCarAfterPullHandbrakeTime");
        }

        /// <summary>
        /// 左右回看判断
        /// </summary>
        /// <param name="data"></param>
        private void Look_Left_Right(EventData data)
        {
            EventButtonData eventData = (EventButtonData)data;
            EventManager.FireEvent("FinishStep",new EventData(){action = (eventData.Bl ? "右" : "左") + "回看",data = true});
        }
        /// <summary>
        /// 判断车辆与路面边缘的距离
        /// </summary>
        private void Distance()
        {
            // Passing needs either axis within 1.32 of stopTraget. Otherwise, a distance within
            // 0.2 of 1.32 on either axis (above 1.32 and below 1.52) fails with the first message,
            // and anything farther fails with the second. Example: dx 1.40 and dz 3.00 fail the
            // first test, and |1.32 − 1.40| = 0.08 selects the middle branch.
            float distanceX = Mathf.Abs(Subject3Controller.instance.Car.transform.position.x - Subject3Controller.instance.stopTraget.position.x);
            float distanceZ = Mathf.Abs(Subject3Controller.instance.Car.transform.position.z - Subject3Controller.instance.stopTraget.position.z);
            if (1.32f >= distanceX || 1.32f >= distanceZ)
            {
                EventManager.FireEvent("FinishStep",new EventData(){action = "边线30CM",data = true});
            }else if (Mathf.Abs(1.32f - distanceX) < 0.2f || Mathf.Abs(1.32f - distanceZ) < 0.2f)
            {
                EventManager.FireEvent("MoadlMessage",new EventData(){data = "车身距离道路右侧边缘线或者人行道边缘大于30，未超出50cm"});
                EventManager.FireEvent("FinishStep",new EventData(){action = "边线30CM",data = false});
            }
            else
            {
                EventManager.FireEvent("MoadlMessage",new EventData(){data = "车身距离道路右侧边缘线或者人行道边缘大于50cm"});
                EventManager.FireEvent("FinishStep",new EventData(){action = "边线30CM",data = false});
            }
            
        }
        /// <summary>
        /// 判断是否拉上手刹
        /// </summary>
        /// <param name="data"></param>
        private void HandleBrakeActive(EventData data)
        {
            // True means the handbrake was pulled; a release does nothing here.
            if ((bool)data.data)
            {
                EventManager.FireEvent("FinishStep",new EventData(){action = "拉手刹",data = true});
                // Turn-off is judged only from this point, so switching the light off before
                // pulling the handbrake is not credited.
                EventManager.RegisterEventListener("ChangeLightStatus", CloseRightLight);
                Singleton<ILRuntimeWrapper>.Instance.StopCoroutineHotfix("StopCarAfterPullHandbrakeTime");
                if (!Subject3ControllerBridge.Instance.IsEnd)
                {
                    Logs.Log(Subject3ControllerBridge.Instance.IsEnd);
                    // The distance is judged on each pull, but not after the exam has ended.
                    Distance();  //停车情况
                }
            }
        }
        /// <summary>
        /// 判断是否都符合要求
        /// </summary>
        /// <param name="data"></param>
        private void ChangeMode(EventData data)
        {
            // Only a change to P credits this action and stops the neutral timer; other automatic
            // gears are ignored.
            if (CurrentGears.P_Mode == (CurrentGears)data.data)
            {
                EventManager.FireEvent("FinishStep",new EventData(){action = "挂P挡",data = true});
                Singleton<ILRuntimeWrapper>.Instance.StopCoroutineHotfix("StopCarAfterNullGearTime");
            }
        }
        /// <summary>
        /// 手动挂空挡判断
        /// </summary>
        /// <param name="data"></param>
        private void HandChangeGear(EventData data)
        {
            // -2 is the manual neutral value; it also stops a separately named coroutine.
            if ((int)data.data == -2)
            {
                EventManager.FireEvent("FinishStep",new EventData(){action = "挂空挡",data = true});
                Singleton<ILRuntimeWrapper>.Instance.StopCoroutineHotfix("StopCarAfterNullGearTime");
                Singleton<ILRuntimeWrapper>.Instance.StopCoroutineHotfix("空挡");
            }
        }
        /// <summary>
        /// 关灯
        /// </summary>
        /// <param name="data"></param>
        private void CloseRightLight(EventData data)
        {
            LightData lightData = (LightData)data.data;
            int waitCloseLightTime = (bridge as StopCarBridge).closeLightTime;
            // Only switching the light fully off counts.
            if (lightData.light == CarTurnLight.Null)
            {
                EventManager.FireEvent("FinishStep",new EventData(){action = "关右转灯",data = true});
                TimeUtils.End("车辆停稳");
                // The "秒" suffix is stripped before int.Parse. Switching off too soon is
                // penalised: with closeLightTime 3, an elapsed 2 deducts 100, while 3 passes.
                int time = int.Parse(TimeUtils.GetTimeUseS("车辆停稳").Replace("秒",""));
                if (time < waitCloseLightTime)
                {
                    EventManager.FireEvent("OtherDeductScore",new EventData(){action = "车辆停稳后" +waitCloseLightTime+"秒内不能关闭转向灯，扣100分",data = 100});
                    EventManager.FireEvent("MoadlMessage",new EventData(){data = "车辆停稳后" +waitCloseLightTime+ "秒内不能关闭转向灯，扣100分"});
                }
                
            }
        }

        /// <summary>
        /// 车辆停稳后扣分机制
        /// </summary>
        private void StopCarTips()
        {
            // This timer marks the stop, and both coroutines and CloseRightLight measure from it.
            // The neutral coroutine is skipped when gear -2 is already engaged. nameof supplies
            // the names the Stop calls elsewhere use.
            TimeUtils.Start("车辆停稳");
            if (Subject3Controller.instance.CurrentGear != -2)Singleton<ILRuntimeWrapper>.Instance.DoCoroutineHotfix(StopCarAfterNullGearTime(),nameof(StopCarAfterNullGearTime));
            Singleton<ILRuntimeWrapper>.Instance.DoCoroutineHotfix(StopCarAfterPullHandbrakeTime(),nameof(StopCarAfterPullHandbrakeTime));
        }
        /// <summary>
        /// 松刹车变P挡时间过久扣分
        /// </summary>
        /// <returns></returns>
        public IEnumerator StopCarAfterNullGearTime()
        {
            // The limit is read once. Each second the elapsed whole seconds are re-measured, and
            // the coroutine deducts once and ends when the limit is strictly exceeded, so with a
            // limit of 5 the deduction comes at 6. ChangeMode, HandChangeGear and Remove end it
            // earlier by name.
            int changeNullGearTime = (bridge as StopCarBridge).changeNullGearTime;
            WaitForSeconds delay = new WaitForSeconds(1f);
            while (true)
            {
                TimeUtils.End("车辆停稳");
                int time = int.Parse(TimeUtils.GetTimeUseS("车辆停稳").Replace("秒", ""));
                if (time > changeNullGearTime)
                {
                    EventManager.FireEvent("OtherDeductScore",new EventData(){action = "车辆停稳后置与空挡时间大于" + changeNullGearTime+"秒",data = 100});
                    EventManager.FireEvent("MoadlMessage",new EventData(){data = "车辆停稳后置与空挡时间大于" + changeNullGearTime +"秒"});
                    break;
                }
                yield return delay;
            }
        }
        /// <summary>
        /// 松刹车变手刹时间过久扣分
        /// </summary>
        /// <returns></returns>
        public IEnumerator StopCarAfterPullHandbrakeTime()
        {
            // Same polling against pullHandbrakeTime. HandleBrakeActive and Remove stop it by
            // name, so a handbrake pulled in time prevents the deduction.
            int pullHandbrakeTime = (bridge as StopCarBridge).pullHandbrakeTime;
            WaitForSeconds delay = new WaitForSeconds(1f);
            while (true)
            {
                TimeUtils.End("车辆停稳");
                int time = int.Parse(TimeUtils.GetTimeUseS("车辆停稳").Replace("秒", ""));
                if (time > pullHandbrakeTime)
                {
                    EventManager.FireEvent("OtherDeductScore",new EventData(){action = "车辆停稳后拉起驻车制动器时间大于" + pullHandbrakeTime+"秒",data = 100});
                    EventManager.FireEvent("MoadlMessage",new EventData(){data = "车辆停稳后拉起驻车制动器时间大于" + pullHandbrakeTime +"秒"});
                    break;
                }
                yield return delay;
            }
        }
        /// <summary>
        /// 车辆速度
        /// </summary>
        /// <param name="data"></param>
        public void CarSpeed(EventData data)
        {
            // The event data must be a float speed.
            PitStop((float)data.data);
        }
        /// <summary>
        /// 停车
        /// </summary>
        /// <param name="speed"></param>
        private void PitStop(float speed)
        {
            // Two phases: a speed above 1 arms stopCarState, and a later speed at or below 0.01
            // starts the timers and clears stopCarLock. For example, speeds 0.5, 3, 0.005 are
            // ignored, arm, then trigger, while speeds between 0.01 and 1 change nothing.
            if (!stopCarLock)return;
            if (stopCarState)
            {
                if (speed <= 0.01f)
                {
                    stopCarLock = false;
                    stopCarState = false;
                    StopCarTips();
                }
            }
            else
            {
                if (speed > 1f)
                {
                    stopCarState = true;
                }
            }
        }
        /// <summary>
        /// 整个流程结束
        /// </summary>
        /// <param name="data"></param>
        public void StepOverAll(EventData data)
        {
            // Only the pull-over project closes this stage: stopCarOver is disabled, every
            // checklist action is reported with false, and the crimping lock is released.
            if ((Exam3Project)data.data == Exam3Project.靠边停车)
            {
                (bridge as StopCarBridge).stopCarOver.enabled = false;
                EventManager.FireEvent("FinishStep",new EventData(){action = "右转灯",data = false});
                EventManager.FireEvent("FinishStep",new EventData(){action = "右回看",data = false});
                EventManager.FireEvent("FinishStep",new EventData(){action = "边线30CM",data = false});
                EventManager.FireEvent("FinishStep",new EventData(){action = "拉手刹",data = false});
                EventManager.FireEvent("FinishStep",new EventData(){action = "挂P挡",data = false});
                EventManager.FireEvent("FinishStep",new EventData(){action = "挂空挡",data = false});
                EventManager.FireEvent("FinishStep",new EventData(){action = "关右灯",data = false});
                EventManager.FireEvent("FinishStep",new EventData(){action = "关右转灯",data = false});
                Subject3Controller.instance.IsCrimpingLock = false;
            }
        } 
    }
}
