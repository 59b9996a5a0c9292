/*
 * Scores the school-zone item with the same pattern as the bus-station step. Register sets a 30
 * km/h limit and subscribes the speed, glance, brake and step-over handlers, and Remove
 * unsubscribes all four. Glances, brake presses and over-limit readings report as they arrive. The
 * closing event for this item fires a fixed set of results.
 */
using Ixdelin;
using Ixdelin.Controller;
using Ixdelin.Event;

namespace HotFix_Project.Src.Subject3.Game.Step {
    public class SchoolCar : Subject3BaseStep {
        public float maxCarSpeed; //最大速度
        public int maxGear;
        public override void Register()
        {
            maxCarSpeed = 30; //最大速度
            maxGear = 2;

            base.Register();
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
            // Bl true reports the right glance and false reports the left.
            EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = eventData.Bl ? "右回看" : "左回看", data = true});
        }
        public void HitBrakes(EventData data) {
            EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "轻踩刹车", data = true});
        }
        /// 速度
        public void CarSpeed(EventData data) {
            // The test is strictly greater: 30 passes, 30.2 reports "30码内" as failed, and the
            // report repeats for every reading above the limit.
            if ((float)data.data > maxCarSpeed) {
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "30码内", data = false});
            }
        }
        public void StepOverAll(EventData data) {
            // StepOver is raised for every item, so only this item's ending fires the closing
            // results below.
            if (((Exam3Project) data.data) == Exam3Project.学校区域) {
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "左回看", data = false});
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "右回看",data = false});
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "30码内", data = true});
                // The brake item is sent as false here and the zone itself as passed, along with
                // the speed item.
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "轻踩刹车",data = false});
                EventManager.FireEvent(EventConsts.FinishStep, new EventData {action = "通过学校区域",data = true});
            }
        }
    }
}
