/*
 * Scores the overtaking item in two phases: moving out to the left, then returning to the original
 * lane. Register records the car's line and sort index, subscribes the left-phase handlers, and
 * credits the left indicator if it is already on. The first credited left change subscribes the
 * right-phase handlers for the return lane, the right glance and the right indicator. An
 * isCanRegister guard makes sure they are added only once. Remove unsubscribes both phases whether
 * or not the second was added, then resets the guard. The closing event for this item reports
 * every part with a fixed value.
 */
using Ixdelin.Controller;
using Ixdelin.Event;
using Ixdelin.ExamManager;
using Ixdelin.HotFix;
using Ixdelin.UI;
using HotFix_Project.Util;
using HotfixSubject3Controller = HotFix_Project.Src.Subject3.Game.Controller.Subject3Controller;

namespace HotFix_Project.Src.Subject3.Game.Step {
    public class OvertakeCar : Subject3BaseStep {
        /// <summary>
        /// Stays true until the first credited left change. Remove resets it to true so the next
        /// registration can add the second phase again.
        /// </summary>
        private bool isCanRegister; //是否可以注册左变道
        public int maxCarSpeed; //最大速度
        /// <summary>
        /// Holds the starting line, captured in Register. It is replaced while the car is still on
        /// RoadLine.Road, and it is used both to judge the left change and to detect the return.
        /// </summary>
        RoadLine oldLine;
        /// <summary>
        /// The sort index that pairs with oldLine. It follows the same capture and replacement
        /// rules.
        /// </summary>
        int oldSort;
        public override void Register() {
            isCanRegister = true; //是否可以注册左变道
            maxCarSpeed = 51;
            base.Register();
            EventManager.RegisterEventListener(EventConsts.ModuleButton, Look_Left);
            EventManager.RegisterEventListener(EventConsts.ChangeLightStatus, OpenLeftLight);
            EventManager.RegisterEventListener(EventConsts.HandleLine, ChangeCarLineLeft);
            EventManager.RegisterEventListener(EventConsts.StepOver, StepOverAll);
            oldLine = subject3Instance.CurrentCarLine;
            oldSort = subject3Instance.CurrentSortindex;
            // An indicator already on at registration is credited here, and OpenLeftLight handles
            // any switched on afterwards.
            if (Subject3ControllerBridge.Instance.CurrentTurnLight == CarTurnLight.Left) {
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "左转向灯", data = true});
            }
        }
        public override void Remove() {
            base.Remove();
            EventManager.RemoveEventListener(EventConsts.ModuleButton, Look_Left);
            EventManager.RemoveEventListener(EventConsts.ChangeLightStatus, OpenLeftLight);
            EventManager.RemoveEventListener(EventConsts.HandleLine, ChangeCarLineLeft);
            EventManager.RemoveEventListener(EventConsts.StepOver, StepOverAll);
            EventManager.RemoveEventListener(EventConsts.HandleLine, ChangeCarLineRight);
            EventManager.RemoveEventListener(EventConsts.ModuleButton, Look_Right);
            EventManager.RemoveEventListener(EventConsts.ChangeLightStatus, OpenRightLight);
            isCanRegister = true;
        }
        //打开左转向灯
        void OpenLeftLight(EventData data) {
            var lightData = data.data as LightData;
            // Only the left light counts in this phase. A right light is handled only after the
            // second phase is subscribed.
            if (lightData.light == CarTurnLight.Left) {
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "左转向灯", data = true});
            }
        }
        //观察左后视镜
        void Look_Left(EventData data) {
            var eventData = (EventButtonData) data;
            // Only the left button (Bl false) counts here.
            if (!eventData.Bl) {
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "左回看", data = true});
            }
        }
        //向左变道
        void ChangeCarLineLeft(EventData data) {
            var line = (LineDefinition) data.data;
            // While the recorded start is RoadLine.Road, no change is judged. The first lane event
            // with a real line becomes the new start instead.
            if (oldLine != RoadLine.Road) {
                // The change is credited when the move between sort indexes is a legal left
                // change. Within the same sort index, it is credited when the line move is a legal
                // left change.
                if (HotfixSubject3Controller.GetChangeLeftLineLegitimacy(oldSort, line.sortIndex) ||
                    (oldSort == line.sortIndex && HotfixSubject3Controller.GetChangeLeftLineLegitimacy(oldLine, line.roadLine))) {
                    EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "向左变道", data = true});
                    // Later credited left changes fire "向左变道" again but skip this block.
                    if (isCanRegister) {
                        isCanRegister = false;
                        EventManager.RegisterEventListener(EventConsts.HandleLine, ChangeCarLineRight);
                        EventManager.RegisterEventListener(EventConsts.ModuleButton, Look_Right);
                        EventManager.RegisterEventListener(EventConsts.ChangeLightStatus, OpenRightLight);
                        Logs.Log("触发了路口右转注册");
                    }
                }
            }
            else {
                if (line.roadLine != RoadLine.Road) {
                    oldLine = line.roadLine;
                    oldSort = line.sortIndex;
                }
            }
        }
        //打开右转向灯
        void OpenRightLight(EventData data) {
            var lightData = data.data as LightData;
            if (lightData.light == CarTurnLight.Right) {
                Logs.Log("路口右转执行了");
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "右转向灯", data = true});
            }
        }
        //观察右后镜
        void Look_Right(EventData data) {
            var eventData = (EventButtonData) data;
            if (eventData.Bl) {
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "右回看", data = true});
            }
        }
        //返回原车道
        void ChangeCarLineRight(EventData data) {
            var line = (LineDefinition) data.data;
            // Both the line and the sort index must match the recorded start; matching only one of
            // them does not count.
            if (line.roadLine == oldLine &&
                line.sortIndex == oldSort) {
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "返回原道", data = true});
            }
        }
        //结束考试
        void StepOverAll(EventData data) {
            // Only this item's StepOver fires these six results, and all of them are sent as
            // false.
            if ((Exam3Project) data.data == Exam3Project.超车) {
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "左转向灯", data = false});
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "右转向灯", data = false});
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "左回看", data = false});
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "右回看", data = false});
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "向左变道", data = false});
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "返回原道", data = false});
            }
        }
    }
}
