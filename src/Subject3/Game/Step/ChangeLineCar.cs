/*
 * Scores the lane-change exam item from glance buttons, lane events and the step's closing event.
 * Register captures the starting road line and lane sort index, so the car's lane state must be
 * current when it runs; the lane handler and the closing check both compare against these values.
 * Register also credits the left indicator at once if it is already on. For one exam room it adds
 * a speed watch that deducts points once. Remove unsubscribes every handler, including the speed
 * handler even when it was never added.
 */
using Ixdelin;
using Ixdelin.Controller;
using Ixdelin.Event;
using Ixdelin.ExamManager;
using Ixdelin.HotFix;
using Ixdelin.UI;
using HotFix_Project.Util;
using UnityEngine;
using HotfixSubject3Controller = HotFix_Project.Src.Subject3.Game.Controller.Subject3Controller;

namespace HotFix_Project.Src.Subject3.Game.Step {
    public class ChangeLineCar : Subject3BaseStep {
        
        /// <summary>
        /// Captured in Register. StepOverAll compares it with the car's line at the end of the
        /// item.
        /// </summary>
        private RoadLine initRoad; //开始时运行的道路
        /// <summary>
        /// Captured in Register. ChangeCarLineLeft judges each new lane against it.
        /// </summary>
        private int oldSortIndex; //原始车道区分

        public override void Register() {
            bridge = subject3Instance.baseHotfixBridge;
            base.Register();
            EventManager.RegisterEventListener(EventConsts.StepOver, StepOverAll);
            EventManager.RegisterEventListener(EventConsts.ModuleButton, Look_Left_Right);
            EventManager.RegisterEventListener(EventConsts.HandleLine, ChangeCarLineLeft);
            // This class has no light-status listener, so the left indicator is credited only if
            // it is already on when the step registers.
            if (Subject3ControllerBridge.Instance.CurrentTurnLight == CarTurnLight.Left) {
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "左转灯", data = true});
            }

            initRoad = Subject3Controller.instance.CurrentCarLine;
            oldSortIndex = subject3Instance.CurrentSortindex;
            switch (Subject3Store.ExamRoom) {
                case "临沂费县二号线":
                    EventManager.RegisterEventListener(EventConsts.CarSpeed, CarSpeed);
                    break;
            }
        }
        public override void Remove() {
            base.Remove();
            EventManager.RemoveEventListener(EventConsts.StepOver, StepOverAll);
            EventManager.RemoveEventListener(EventConsts.ModuleButton, Look_Left_Right);
            EventManager.RemoveEventListener(EventConsts.HandleLine, ChangeCarLineLeft);
            EventManager.RemoveEventListener(EventConsts.CarSpeed, CarSpeed);
        }
        void Look_Left_Right(EventData data) {
            var eventData = (EventButtonData) data;
            EventManager.FireEvent(EventConsts.FinishStep,
                new EventData {action = eventData.Bl ? "右回看" : "左回看", data = true});
        }
        void ChangeCarLineLeft(EventData data) {
            // Lane events that arrive while the controller reports its init state are ignored.
            if (!Subject3Controller.instance.IsInitState) {
                // The change is credited when the controller rules the move from the starting sort
                // index to the new one a legal left change. It is also credited when the sort
                // index differs and the new lane is the default line. For example, old index 2 and
                // new index 3 on the default line pass the second test whatever the first one
                // returns.
                if (HotfixSubject3Controller.GetChangeLeftLineLegitimacy(oldSortIndex,
                        ((LineDefinition) data.data).sortIndex) || oldSortIndex != ((LineDefinition) data.data).sortIndex && ((LineDefinition) data.data).roadLine == RoadLine.DefaultLine)
                {
                    EventManager.FireEvent(EventConsts.FinishStep,
                        new EventData {action = "变更车道", data = true});
                }
            }
        }
        public void StepOverAll(EventData data) {
            if (((Exam3Project)data.data) == Exam3Project.变更车道) {
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "左回看", data = false});
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "左转灯", data = false});
                // This passes whenever the line now differs from the one captured at registration,
                // even if no lane event was credited.
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "变更车道", data = initRoad != Subject3Controller.instance.CurrentCarLine});
            }
        }
        public void CarSpeed(EventData data) {
            // The limit is a fixed 30 here rather than a field. The first reading above it shows a
            // message and deducts 100 points.
            if ((float)data.data > 30) {
                EventManager.FireEvent(EventConsts.MoadlMessage, new EventData {data = "学校区域速度超过30km/h，扣100分"});
                EventManager.FireEvent(EventConsts.OtherDeductScore,
                    new EventData {action = "学校区域速度超过30km/h，扣100分", data = 100});
                // Unsubscribing inside the handler means the deduction happens at most once per
                // registration.
                EventManager.RemoveEventListener(EventConsts.CarSpeed, CarSpeed);
            }
        }
    }
}
