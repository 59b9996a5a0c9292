/*
 * Runs the gear up/down exam step. Register picks a three-gear sequence from gearOrder by the
 * current gear, queues it, and takes the first entry as the target. Each "HandChangeGear" event
 * compares the new gear with the target: a match fires "FinishStep" true and moves to the next
 * target, while a miss costs 100 and marks the target and every queued gear as failed. On
 * "StepOver" for 加减档 it checks the highest gear reached and the time spent in the second-highest
 * gear, fails whatever is left, stops the "次高档使用时间累计" coroutine and finishes "直行".
 */
using Ixdelin;
using ExamManager = Ixdelin.ExamManager;
using Ixdelin.Controller;
using Ixdelin.Event;
using Ixdelin.HotFix;
using System.CodeDom;
using System.Collections.Generic;
using HotFix_Project.Util;
using HotFix_Project.Src.Subject3.Game.Logic.TopRecord;
using HotFix_Project.Src.Subject3.Game.Logic.StepLogic;
using HotFix_Project.Src.Subject3.Game.Logic;

namespace HotFix_Project.Src.Subject3.Game.Step
{
    public class UpDownShift : Subject3BaseStep
    {
        /// <summary>
        /// Counts gear changes. It starts at 3 and drops by one on each change, and once it goes
        /// below 0 a wrong gear no longer costs points.
        /// </summary>
        private int targetGearNum;
        private bool isEquals; // 头尾档位是否相同
        private string targetGear; // 目标挡位
        public override void Start()
        {
            base.Start();
            switch (ExamManager.Subject3Store.ExamRoom)
            {
                case "临沂费县二号线":
                case "临沂费县三号线":
                case "临沂正通三号线":
                    // For these three rooms the step's judged items are replaced with just "4档"
                    // and "直行". Other rooms keep their config, and the name is only logged.
                    Subject3Controller.instance.config.stepsConfig["加减档"].Clear();
                    Subject3Controller.instance.config.stepsConfig["加减档"].Add("4档", new JudgeData("4档", 100f, 1, false));
                    Subject3Controller.instance.config.stepsConfig["加减档"].Add("直行", new JudgeData("直行", 100f, 1, false));
                    break;
                default:
                    Logs.Log("这个名字不对：" + ExamManager.Subject3Store.ExamRoom);
                    break;
            }
        }
        public override void Register()
        {
            // 注册挡位变化通道
            bridge = subject3Instance.baseHotfixBridge;
            // The keys are the current gear when the step registers. Targets are compared with the
            // event's gear value plus one, so an event with data 2 matches target "3".
            targetGearNum = 3;
            (bridge as UpDownShiftBridge).order.Clear();
            (bridge as UpDownShiftBridge).gearOrder.Clear();
            (bridge as UpDownShiftBridge).gearOrder.Add(-2, new string[] { "1", "2", "3" });
            (bridge as UpDownShiftBridge).gearOrder.Add(0, new string[] { "2", "3", "4" });
            (bridge as UpDownShiftBridge).gearOrder.Add(1, new string[] { "3", "4", "5" });
            (bridge as UpDownShiftBridge).gearOrder.Add(2, new string[] { "4", "5", "4" });
            (bridge as UpDownShiftBridge).gearOrder.Add(3, new string[] { "5", "4", "3" });
            (bridge as UpDownShiftBridge).gearOrder.Add(4, new string[] { "4", "3", "2" });
            // base.Register runs after the bridge and gear tables are set up.
            base.Register();
            EventManager.RegisterEventListener("HandChangeGear", HandChangeGear);
            EventManager.RegisterEventListener("StepOver", StepOverAll);

            // This must run before queueing. Only key 2 has equal first and last entries, so
            // {"4","5","4"} becomes {"4","5"," 4"}. The tables are rebuilt on each Register, so
            // the space is added only once.
            CheckFirstLastGear(Subject3Controller.instance.CurrentGear);
            foreach (string gear in (bridge as UpDownShiftBridge).gearOrder[Subject3Controller.instance.CurrentGear])
            {
                (bridge as UpDownShiftBridge).order.Enqueue(gear);
            }
            // The first target is taken now, and the queue holds the remaining two.
            targetGear = (bridge as UpDownShiftBridge).order.Dequeue();
        }
        public override void Remove()
        {
            base.Remove();
            EventManager.RemoveEventListener("HandChangeGear", HandChangeGear);
            EventManager.RemoveEventListener("StepOver", StepOverAll);

        }
        private void CheckFirstLastGear(int gear)
        {
            string[] gears = (bridge as UpDownShiftBridge).gearOrder[gear];
            isEquals = false;
            if (gears[0] != (bridge as UpDownShiftBridge).gearOrder[gear][2])
                return;
            isEquals = true;
            (bridge as UpDownShiftBridge).gearOrder[gear][2] = " " + (bridge as UpDownShiftBridge).gearOrder[gear][2];
        }
        public void GetOrder(int gear)
        {

        }
        private void HandChangeGear(EventData data)
        {
            // The event data is the gear index; for example, 3 gives "4".
            string num = ((int)data.data + 1).ToString();
            targetGearNum--;
            if (isEquals)
            {
                // The spaced last target is checked by prefixing a space to the new gear. For key
                // 2, changes to 4, 5 and 4 match "4", then "5", then " 4". This path fires
                // FinishStep without deducting.
                if ((bridge as UpDownShiftBridge).order.Count == 0)
                {
                    num = " " + num;
                    if (num == targetGear)
                    {
                        EventManager.FireEvent("FinishStep", new EventData() { action = targetGear + "档", data = true });
                    }
                    else
                    {
                        EventManager.FireEvent("FinishStep", new EventData() { action = targetGear + "档", data = false });
                    }
                    return;
                }
                if (targetGear == num)
                {
                    EventManager.FireEvent("FinishStep", new EventData() { action = targetGear + "档", data = true });
                    if ((bridge as UpDownShiftBridge).order.Count > 0)
                        targetGear = (bridge as UpDownShiftBridge).order.Dequeue();
                }
                else
                {
                    // From the fourth change on, the counter is below 0 and a wrong gear is
                    // ignored.
                    if (targetGearNum < 0)
                        return;
                    EventManager.FireEvent("OtherDeductScore", new EventData() { action = "不按规则变换档位，扣100分", data = 100 });
                    EventManager.FireEvent("MoadlMessage", new EventData() { data = "不按规则变换档位，扣100分" });
                    EventManager.FireEvent("FinishStep", new EventData() { action = targetGear + "档", data = false });
                    // After this the queue is empty, so later changes take the empty-queue path
                    // above, which never deducts.
                    while ((bridge as UpDownShiftBridge).order.Count > 0)
                    {
                        targetGear = (bridge as UpDownShiftBridge).order.Dequeue();
                        EventManager.FireEvent("FinishStep", new EventData() { action = targetGear + "档", data = false });
                    }
                }
            }
            else
            {
                // When the last target matches and the queue is empty, the target stays as it is,
                // so a later different gear can still cost 100 while the counter is 0 or above.
                if (targetGear == num)
                {
                    EventManager.FireEvent("FinishStep", new EventData() { action = targetGear + "档", data = true });
                    if ((bridge as UpDownShiftBridge).order.Count > 0)
                        targetGear = (bridge as UpDownShiftBridge).order.Dequeue();
                }
                else
                {
                    if (targetGearNum < 0)
                        return;
                    EventManager.FireEvent("OtherDeductScore", new EventData() { action = "不按规则变换档位，扣100分", data = 100 });
                    EventManager.FireEvent("MoadlMessage", new EventData() { data = "不按规则变换档位，扣100分" });
                    EventManager.FireEvent("FinishStep", new EventData() { action = targetGear + "档", data = false });
                    while ((bridge as UpDownShiftBridge).order.Count > 0)
                    {
                        targetGear = (bridge as UpDownShiftBridge).order.Dequeue();
                        EventManager.FireEvent("FinishStep", new EventData() { action = targetGear + "档", data = false });
                    }
                    // A wrong gear costs 100 points once, so no later change costs points again.
                    targetGearNum = 0;
                }
            }
        }
        void StepOverAll(EventData data)
        {
            if ((Exam3Project)data.data == Exam3Project.加减档)
            {
                // The step costs 100 if the highest gear used is below 3, and 10 if less than 5
                // seconds were spent in the second-highest gear or above.
                if (Subject3ControllerBridge.Instance.GetUseMaxGear < 3)
                {
                    EventManager.FireEvent("OtherDeductScore", new EventData() { action = "加减挡项目未达到过次高挡及以上，扣100分", data = 100 });
                }
                if (Subject3ControllerBridge.Instance.GetMoreSecondMaxGearTime < 5f)
                {
                    EventManager.FireEvent("OtherDeductScore", new EventData() { action = "加减挡项目使用次高档及以上行驶时间少于5S，扣10分", data = 10 });
                }
                // Marks the current target and every queued one as failed before "直行" is finished.
                EventManager.FireEvent("FinishStep", new EventData() { action = targetGear + "档", data = false });
                while ((bridge as UpDownShiftBridge).order.Count > 0)
                {
                    targetGear = (bridge as UpDownShiftBridge).order.Dequeue();
                    EventManager.FireEvent("FinishStep", new EventData() { action = targetGear + "档", data = false });
                }
                ILRuntimeWrapper.Instance.StopCoroutineHotfix("次高档使用时间累计");
                EventManager.FireEvent("FinishStep", new EventData() { action = "直行", data = true });
            }
        }
    }
}
