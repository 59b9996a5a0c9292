/*
 * Scores the bus-station exam item by turning exam events into FinishStep reports keyed by item
 * name. Register sets the 30 km/h limit and subscribes four handlers, and Remove unsubscribes the
 * same four. Start can also add a horn judgement to the step config for one exam room. Glance
 * buttons, brake presses and over-limit speed readings report as they arrive, and when the
 * StepOver event names this item a fixed set of closing results is fired.
 */
using Ixdelin;
using Ixdelin.Controller;
using Ixdelin.Event;
using Ixdelin.ExamManager;
using HotFix_Project.Util;
using UnityEngine;

namespace HotFix_Project.Src.Subject3.Game.Step {
    public class BusStationCar : Subject3BaseStep {
        public float maxCarSpeed; //最大速度
        
        public override void Start() {
            base.Start();
            // Only the listed exam room changes the config; any other room keeps the defaults.
            switch (Subject3Store.ExamRoom) {
                case "临沂兰陵三号线":
                    // This assigns by key rather than adding, so running Start twice leaves a
                    // single "鸣笛" entry under "公共汽车站".
                    Subject3Controller.instance.config.stepsConfig["公共汽车站"]["鸣笛"] = new JudgeData("鸣笛", 100, 0, false);
                    break;
            }
        }
        public override void Register() {
            base.Register();
            
            // The limit is set on every Register, so a value changed from outside lasts only until
            // the step is registered again.
            maxCarSpeed = 30; //最大速度
            EventManager.RegisterEventListener(EventConsts.CarSpeed, CarSpeed);
            EventManager.RegisterEventListener(EventConsts.ModuleButton, Look_Left_Right);
            EventManager.RegisterEventListener(EventConsts.HandleFootBrakeActive, HitBrakes);
            EventManager.RegisterEventListener(EventConsts.StepOver, StepOverAll);
        }

        public override void Remove() {
            base.Remove();
            EventManager.RemoveEventListener(EventConsts.CarSpeed, CarSpeed);
            EventManager.RemoveEventListener(EventConsts.ModuleButton, Look_Left_Right);
            EventManager.RemoveEventListener(EventConsts.HandleFootBrakeActive, HitBrakes);
            EventManager.RemoveEventListener(EventConsts.StepOver, StepOverAll);
        }
        void Look_Left_Right(EventData data) {
            var eventData = (EventButtonData)data;
            // Bl true reports the right glance and false reports the left, so one press credits
            // only one side.
            EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = eventData.Bl ? "右回看" : "左回看", data = true});
        }
        public void HitBrakes(EventData data) {
            EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "轻踩刹车", data = true});
        }
        public void CarSpeed(EventData data) {
            // The test is strictly greater: a reading of exactly 30 passes, 30.1 reports "30码内" as
            // failed, and every later reading above the limit reports again.
            if ((float)data.data > maxCarSpeed) {
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "30码内", data = false});
            }
        }

        public void StepOverAll(EventData data) {
            // StepOver is raised for any item, so this check keeps other items' endings from
            // firing these results.
            if (((Exam3Project) data.data) == Exam3Project.公共汽车站) {
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "左回看", data = false});
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "右回看", data = false});
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "30码内", data = true});
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "轻踩刹车", data = false});
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "通过公共汽车站", data = true});
            }
        }
    }
}
