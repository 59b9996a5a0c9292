/*
 * Scores the go-straight-through-an-intersection item. Register casts the step's bridge to
 * GoStraightOnBridge, shows its error-point objects, and subscribes the brake, glance,
 * special-point and step-over handlers at once. The speed handler is subscribed only after a named
 * 3-second delay task. Remove hides the error points, cancels that task by name and unsubscribes
 * everything, so a step removed within 3 seconds never starts the speed watch. Reaching any
 * special point marks the car as crossing, and a zebra-crossing point also triggers a spoken hint.
 */
using Ixdelin;
using Ixdelin.Base;
using Ixdelin.Controller;
using Ixdelin.Event;
using Ixdelin.HotFix;
using Ixdelin.Tasks;
using HotFix_Project.Util;
using UnityEngine;

namespace HotFix_Project.Src.Subject3.Game.Step {
    public class GoStraightOnCar : Subject3BaseStep {
        public float maxCarSpeed; //最大速度
        GoStraightOnBridge goStraightOnBridge;
        public override void Register() {
            base.Register();
            
            maxCarSpeed = 30; //最大速度
            goStraightOnBridge = bridge as GoStraightOnBridge;
            foreach (GameObject go in goStraightOnBridge.errorPoints)
            {
                go.SetActive(true);
            }
            //规避游戏50t车技大师时速跳转 解决方案：延缓3秒监听车辆高于30，不需要直接30以下不判断合格
            Singleton<TaskManager>.Instance.WaitTimeTodo(3f, () =>
            {
                EventManager.RegisterEventListener(EventConsts.CarSpeed, CarSpeed);
            }, "路口直行检查车辆速度", false);
            EventManager.RegisterEventListener(EventConsts.HandleFootBrakeActive, HitBrakes);
            EventManager.RegisterEventListener(EventConsts.StepOver, StepOverAll);
            EventManager.RegisterEventListener(EventConsts.SpecialPoint, StopLine);
            EventManager.RegisterEventListener(EventConsts.ModuleButton, Look_Left_Right);
        }
        public override void Remove() {
            base.Remove();
            //进行点位移除
            if (goStraightOnBridge != null) {
                foreach (GameObject go in goStraightOnBridge.errorPoints) {
                    // Destroyed or missing entries are logged instead of being deactivated.
                    if (go != null)
                        go.SetActive(false);
                    else
                        Logs.Log("这是空的");
                }
            }
            // The task name must match the one passed to WaitTimeTodo, or a pending delay could
            // still subscribe the speed handler after the step is removed.
            Singleton<TaskManager>.Instance.RemoveTask("路口直行检查车辆速度");
            // This is called whether or not the delayed subscription has happened yet.
            EventManager.RemoveEventListener(EventConsts.CarSpeed, CarSpeed);
            EventManager.RemoveEventListener(EventConsts.HandleFootBrakeActive, HitBrakes);
            EventManager.RemoveEventListener(EventConsts.StepOver, StepOverAll);
            EventManager.RemoveEventListener(EventConsts.SpecialPoint, StopLine);
            EventManager.RemoveEventListener(EventConsts.ModuleButton, Look_Left_Right);
        }
        
        public void HitBrakes(EventData data) {
            EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "轻踩刹车", data = true});
        }
        /// 速度
        public void CarSpeed(EventData data) {
            // The test is strictly greater: 30 passes and 30.5 reports "30码内" as failed, once for
            // each reading above the limit.
            if ((float)data.data > maxCarSpeed) {
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "30码内", data = false});
            }
        }

        void Look_Left_Right(EventData data) {
            var eventData = (EventButtonData) data;
            EventManager.FireEvent(EventConsts.FinishStep,
                new EventData {action = eventData.Bl ? "右回看" : "左回看", data = true});
        }

        void StopLine(EventData data) {
            // The flag is set for every special point, whether or not it is a zebra crossing.
            Subject3Controller.instance.Crossing = true;
            if (data.action == "斑马线") {
                EventManager.FireEvent(EventConsts.TextToVoice, new TtsEventData
                    {data = "踩拖刹，过斑马线后走右侧车道"});
            }
        }
        void OnDestroy() {
        }

        public void StepOverAll(EventData data) {
            // Only this item's StepOver fires the closing results, with speed and the item itself
            // reported as passed.
            if (((Exam3Project) data.data) == Exam3Project.路口直行) {
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "左回看", data = false});
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "右回看", data = false});
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "轻踩刹车", data = false});
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "30码内", data = true});
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "路口直行", data = true});
            }
        }
    }
}
