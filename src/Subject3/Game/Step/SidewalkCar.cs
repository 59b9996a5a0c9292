/*
 * Scores the pedestrian-crossing item. Start casts the bridge, and for one exam room it adds a
 * horn judgement to the step config and seeds its state entry. When the current item is this one,
 * Start also rebuilds the top tip box from the updated config. Register shows the bridge's
 * error-point objects and subscribes the speed, brake and step-over handlers. Remove hides the
 * points and unsubscribes those handlers.
 */
using Ixdelin;
using Ixdelin.Controller;
using Ixdelin.Event;
using Ixdelin.ExamManager;
using Ixdelin.HotFix;
using UnityEngine;

namespace HotFix_Project.Src.Subject3.Game.Step {
    public class SidewalkCar : Subject3BaseStep {
        public float maxCarSpeed; //最大速度
        SidewalkBridge sidewalkBridge;
        public override void Start() {
            base.Start();
            // Register assigns the field again, so it is set whichever of the two runs.
            sidewalkBridge = bridge as SidewalkBridge;
            switch (Subject3Store.ExamRoom) {
                case "临沂兰陵三号线":
                    Subject3Controller.instance.config.stepsConfig["人行横道"]["鸣笛"] = new JudgeData("鸣笛", 100, 0, false);
                    // This check keeps a repeated Start from adding a duplicate "鸣笛" key.
                    if (!Subject3Controller.instance.stepStateDic.ContainsKey("鸣笛")) {
                        Subject3Controller.instance.stepStateDic.Add("鸣笛", false);
                    }

                    if (Subject3Store.exam3 == Exam3Project.人行横道) {
                        // The tip box is rebuilt from the "人行横道" config, which now includes the
                        // horn entry.
                        Subject3Controller.instance.topTipBox.ClearSteps();
                        Subject3Controller.instance.topTipBox.CreateStep(Subject3Controller.instance.config
                            .stepsConfig["人行横道"]);
                    }

                    break;
            }
        }

        public override void Register() {
            base.Register();
            sidewalkBridge = bridge as SidewalkBridge;

            maxCarSpeed = 30; //最大速度
            foreach (GameObject go in sidewalkBridge.errorPoints)
            {
                go.SetActive(true);
            }
            EventManager.RegisterEventListener(EventConsts.CarSpeed, CarSpeed);
            EventManager.RegisterEventListener(EventConsts.HandleFootBrakeActive, HitBrakes);
            EventManager.RegisterEventListener(EventConsts.StepOver, StepOverAll);
        }
        public override void Remove() {
            base.Remove();
            if (sidewalkBridge != null) {
              foreach (GameObject go in sidewalkBridge.errorPoints) {
                // The null-conditional call skips null entries.
                go?.SetActive(false);
              }
            }
            EventManager.RemoveEventListener(EventConsts.CarSpeed, CarSpeed);
            EventManager.RemoveEventListener(EventConsts.HandleFootBrakeActive, HitBrakes);
            EventManager.RemoveEventListener(EventConsts.StepOver, StepOverAll);
        }
        public void HitBrakes(EventData data) {
            EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "轻踩刹车", data = true});
        }
        /// 速度
        public void CarSpeed(EventData data) {
            // The test is strictly greater: 30 passes, and any higher reading reports "30码内" as
            // failed each time.
            if ((float)data.data > maxCarSpeed) {
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "30码内", data = false});
            }
        }
        public void StepOverAll(EventData data) {
            // Only three results are fired here; this step scores no glance items.
            if (((Exam3Project) data.data) == Exam3Project.人行横道) {
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "轻踩刹车", data = false});
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "30码内", data = true});
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "通过人行横道", data = true});
            }
        }
    }
}
