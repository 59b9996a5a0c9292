/*
 * Runs each Subject3 exam step the way the scene would. World creates and Inits the controller
 * object kept in hot, puts it and the step's bridge into Subject3ControllerBridge.Instance,
 * creates a main controller and resets the Subject3Store statics. Step then creates the named
 * step, calls Start and then BaseRegister. The tests fire the events the step listens to and
 * finally "StepOver". Items, Deducted and Spoken turn the recorded "FinishStep",
 * "OtherDeductScore" and "TextToVoice" events into strings, so each assertion compares the reports
 * in the order they were fired.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ixdelin.Controller;
using Ixdelin.Entity;
using Ixdelin.Event;
using Ixdelin.ExamManager;
using Ixdelin.HotFix;
using Ixdelin.Util;
using UnityEngine;
using Xunit;
using Main = Ixdelin.Controller.Subject3Controller;

namespace HotFix_Project.Tests
{
    /// <summary>
    /// 科目三 steps: the hot-fix controller Init'ed and joined to the bridge, the main controller in the
    /// scene, the step's bridge set, the step created, started and registered, events fired, then "StepOver".
    /// </summary>
    public class Subject3StepTests : WorldTest
    {
        /// <summary>
        /// The controller object of the latest World call; Call and Set change its lane, sort
        /// index, gear, turn light and speed before or during a step.
        /// </summary>
        private object hot;

        /// <summary>
        /// Keeps Listen to one call per test object, even when a test builds a second world.
        /// </summary>
        private bool listening;

        /// <summary>
        /// World replaces Instance each time, so reading through this property always gives the
        /// current bridge.
        /// </summary>
        private static Subject3ControllerBridge Bridge
        {
            get { return Subject3ControllerBridge.Instance; }
        }

        /// <summary>The world a step runs in; the hot-fix state starts as its Init leaves it (lane Null, sort 0, gear 0).</summary>
        private T World<T>(T bridge, string room = "临沂长城三号线") where T : BaseHotfixBridge
        {
            // The controller is Init'ed before it goes into the bridge, so steps see the lane
            // Null, sort 0 and gear 0 state.
            hot = Create("HotFix_Project.Src.Subject3.Game.Controller.Subject3Controller");
            Call(hot, "Init");
            Subject3ControllerBridge.Instance = new Subject3ControllerBridge { hotfix = hot, baseHotfixBridge = bridge };
            new GameObject().AddComponent<Main>();
            // These statics are shared by every step and would carry over between worlds, so each
            // world resets room, project, mode and automatic gears; tests that need manual gears
            // set useAutomaticGear to false after World.
            Subject3Store.ExamRoom = room;
            Subject3Store.exam3 = Exam3Project.未定义;
            Subject3Store.mode = Mode.Free;
            RCC_Settings.Instance.useAutomaticGear = true;
            // A bridge with no prompts gets "开始", which is why some spoken lists begin with it.
            if (bridge.readTexts.Length == 0)
            {
                bridge.readTexts = new[] { "开始" };
            }
            if (!listening)
            {
                // Only these four event names are recorded; Items, Deducted, Spoken and the
                // "MoadlMessage" check read them.
                Listen("FinishStep", "TextToVoice", "OtherDeductScore", "MoadlMessage");
                listening = true;
            }
            return bridge;
        }

        private object Step(string name)
        {
            // Start must come before BaseRegister; a test that needs Start alone creates the step
            // itself.
            var step = Create("HotFix_Project.Src.Subject3.Game.Step." + name);
            Call(step, "Start");
            Call(step, "BaseRegister");
            return step;
        }

        private static void Set(object target, string field, object value)
        {
            // Writes a public or private instance field by name; a wrong name makes GetField
            // return null and SetValue throw NullReferenceException.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }

        /// <summary>
        /// The light is set and the named timer started together, so a step can measure how long
        /// the signal has been on: 2.5 s before the turn point deducts, 3 s or more does not.
        /// </summary>
        private void Light(CarTurnLight light, string timer)
        {
            Call(hot, "SetCurrentTurnLight", light);
            TimeUtils.Start(timer);
        }

        private static void Look(bool right)
        {
            // Bl true is the right look and false the left look, as the StartCar look test shows.
            EventManager.FireEvent("ModuleButton", new EventButtonData { Bl = right });
        }

        private static void Line(RoadLine line, int sort)
        {
            // The sort index orders the lanes; the lane-change steps compare it with the index
            // they took as their baseline.
            Fire("HandleLine", new LineDefinition { roadLine = line, sortIndex = sort });
        }

        private static void Point(string action = null)
        {
            // A null action is a plain turn point; named actions such as "斑马线", "停止线" and "边角线"
            // pick other checks.
            EventManager.FireEvent("SpecialPoint", new EventData { action = action });
        }

        /// <summary>The "FinishStep" reports so far, "item+" for true and "item-" for false.</summary>
        private string Items()
        {
            // true.Equals(e.data) shows any payload that is not a boxed true, null included, as a
            // fail.
            return string.Join(" ", Events("FinishStep").Select(e => e.action + (true.Equals(e.data) ? "+" : "-")));
        }

        private string Deducted()
        {
            // The deduction text and amount are joined directly, so "扣100分" with 100 reads
            // "扣100分100".
            return string.Join(",", Events("OtherDeductScore").Select(e => e.action + e.data));
        }

        private string Spoken()
        {
            return string.Join("|", Events("TextToVoice").Select(e => e.data));
        }

        /// <summary>Fires "StepOver" with the project and gives the items it closed.</summary>
        private string Over(Exam3Project project)
        {
            // Clearing first leaves only the reports that StepOver itself produced.
            Fired.Clear();
            Fire("StepOver", project);
            return Items();
        }

        [Fact]
        public void BaseRegister_SpeaksAtOnceRegistersAfterDelayAndRemoveResetsGlobalConfig()
        {
            // delayed = 1 pushes registration back by a second, while the first prompt is spoken
            // at once.
            World(new BaseHotfixBridge { readTexts = new[] { "请起步" }, delayed = 1 });
            // The global SetCrossing setting is what Remove restores Crossing to at the end.
            Main.instance.config.globalConfig.settings["SetCrossing"] = true;
            var step = Step("Subject3BaseStep");
            Assert.Equal("请起步", Spoken());
            Assert.True(Bridge.Crossing);
            Seconds(1.1f);
            // Crossing is cleared once the delay has passed, but IsInitState stays true for a few
            // more seconds.
            Assert.False(Bridge.Crossing);
            Assert.True(Bridge.IsInitState);
            Seconds(3);
            Assert.False(Bridge.IsInitState);
            Call(step, "Remove");
            Assert.True(Bridge.Crossing);
        }

        [Fact]
        public void Prompts_SkipBlanksRepeatTheLastRewindOnProjectEnd_EndPromptOncePerRegistration()
        {
            // The prompt list mixes blanks, null and a backslash with real texts; the end texts
            // mix "null", null and one real entry.
            var bridge = World(new BaseHotfixBridge { readTexts = new[] { "一", "", null, "\\", "二" }, endSpeakTexts = new[] { "null", null, "加减档结束" } });
            var step = Step("Subject3BaseStep");
            for (int i = 0; i < 5; i++)
            {
                Call(step, "ReadingText");
            }
            Fire("ProjectEnd");
            Call(step, "ReadingText");
            // Across the register and five reads only 一, 二 and a repeated 二 are spoken; after
            // ProjectEnd the next read starts again at 一.
            Assert.Equal("一|二|二|一", Spoken());
            Fired.Clear();
            Fire("EndSpeak");
            Fire("EndSpeak");
            Assert.Equal("", Spoken());
            Fire("EndSpeak");
            Fire("EndSpeak");
            // Four EndSpeak events produce one prompt, and it is "直线行驶结束", not one of the bridge's
            // end texts.
            Assert.Equal("直线行驶结束", Spoken());
            Subject3Store.exam3 = Exam3Project.驾考路线二;
            // Registering again under 驾考路线二 does not bring the end prompt back.
            Call(step, "Register");
            Fire("EndSpeak");
            Assert.Equal("直线行驶结束", Spoken());
        }

        [Fact]
        public void StartCar_CreditsGearAndHandbrake_MovingOffCancelsTheTimer_StepOverClosesItems()
        {
            World(new BaseHotfixBridge { readTexts = new[] { "请起步", "请挂挡" } });
            Step("StartCar");
            Assert.Equal("请起步|请挂挡", Spoken());
            Assert.True(Bridge.Crossing);
            // Gear 0 credits 挂挡; the handbrake on then off credits 松手刹.
            Fire("HandChangeGear", 0);
            Fire("HandleBrakeActive", true);
            Fire("HandleBrakeActive", false);
            Seconds(3);
            // A speed of 5 after 3 s counts as moving off and cancels the 25 s timer, so no
            // deduction follows.
            Fire("CarSpeed", 5f);
            Seconds(25);
            Assert.Equal("挂挡+ 松手刹+", Items());
            Assert.Equal("", Deducted());
            var crimpingLock = hot.GetType().GetField("isCrimpingLock", BindingFlags.Instance | BindingFlags.NonPublic);
            // The step sets the controller's private isCrimpingLock, and StepOver clears it.
            Assert.True((bool)crimpingLock.GetValue(hot));
            // StepOver reports every StartCar item as failed, including the two credited earlier.
            Assert.Equal("左回看- 左转灯- 鸣笛- 松手刹- 挂挡- 向左变道-", Over(Exam3Project.起步));
            Assert.False((bool)crimpingLock.GetValue(hot));
        }

        [Fact]
        public void StartCar_RightLookIsTheRightLookItem()
        {
            World(new BaseHotfixBridge());
            Step("StartCar");
            Look(true);
            Look(false);
            // The right look is reported before the left one, in the order the looks were made.
            Assert.Equal("右回看+ 左回看+", Items());
        }

        [Fact]
        public void StartCar_NoGearBelowZero_OuterLaneIgnored_NoMoveIn25sDeducts10()
        {
            World(new BaseHotfixBridge());
            Step("StartCar");
            // Negative gear indexes credit nothing.
            Fire("HandChangeGear", -1);
            Fire("HandChangeGear", -2);
            Call(hot, "SetCurrentCarLine", RoadLine.最外车道1);
            // A move into 最外车道1 is ignored and Crossing stays true.
            Line(RoadLine.最外车道1, 0);
            Seconds(2);
            Assert.True(Bridge.Crossing);
            Call(hot, "SetCurrentCarLine", RoadLine.Second);
            // Moving to Second with sort 1 clears Crossing but does not yet credit the lane
            // change.
            Line(RoadLine.Second, 1);
            Assert.False(Bridge.Crossing);
            Assert.Equal("", Items());
            Seconds(1.6f);
            // Speed 1 does not count as moving off, unlike 5, so after 25.6 s in all the 10-point
            // deduction fires.
            Fire("CarSpeed", 1f);
            Seconds(22);
            Assert.Equal("向左变道+", Items());
            Assert.Equal("具备起步条件但超过10S未起步，扣10分10", Deducted());
        }

        [Fact]
        public void StepOverWithTheProjectTheMenuSet_ClosesThatStepsItems()
        {
            World(new BaseHotfixBridge());
            GlobalStore.SceneName = "Subject3Menu";
            Call(Create("HotFix_Project.Controller.ModuleBtnClick"), "Init");
            // The menu button sets Subject3Store.exam3 to 学校区域, so StepOver closes only
            // SchoolCar's items although StartCar is also registered.
            EventManager.FireEvent("ModuleButton", new EventButtonData { Str = "学校区域" });
            Step("SchoolCar");
            Step("StartCar");
            Assert.Equal("左回看- 右回看- 30码内+ 轻踩刹车- 通过学校区域+", Over(Subject3Store.exam3));
            EventManager.FireEvent("ModuleButton", new EventButtonData { Str = "起步" });
            Assert.Equal("左回看- 左转灯- 鸣笛- 松手刹- 挂挡- 向左变道-", Over(Subject3Store.exam3));
        }

        [Fact]
        public void StopCar_StopAt1mThenHandbrake_CreditsDistance_LightOffTooSoonDeducts_StepOverCloses()
        {
            // The stop target sits at the origin and the car at x 1, which the step credits as
            // within 边线30CM; the bridge allows 5 s for neutral and handbrake and 3 s before the
            // light may go off.
            var bridge = World(new StopCarBridge { stopCarOver = new GameObject().AddComponent<RCC_Camera>(), changeNullGearTime = 5, pullHandbrakeTime = 5, closeLightTime = 3 });
            Main.instance.Car = new GameObject("car");
            Main.instance.Car.transform.position = new Vector3(1, 0, 4);
            Main.instance.stopTraget = new GameObject("target").transform;
            Call(hot, "SetCurrentTurnLight", CarTurnLight.Right);
            bridge.stopCarOver.enabled = false;
            Step("StopCar");
            // Start enables stopCarOver and StepOver disables it again.
            Assert.True(bridge.stopCarOver.enabled);
            Fire("CarSpeed", 5f);
            Fire("CarSpeed", 0f);
            Fire("HandleBrakeActive", true);
            Fire("ChangeAutoGear", CurrentGears.P_Mode);
            // Turning the light off 1 s after the stop, under closeLightTime 3, deducts 100.
            Seconds(1);
            Fire("ChangeLightStatus", new LightData { light = CarTurnLight.Null });
            Assert.Equal("右转灯+ 拉手刹+ 边线30CM+ 挂P挡+ 关右转灯+", Items());
            Assert.Equal("车辆停稳后3秒内不能关闭转向灯，扣100分100", Deducted());
            // StepOver reports every StopCar item as failed.
            Assert.Equal("右转灯- 右回看- 边线30CM- 拉手刹- 挂P挡- 挂空挡- 关右灯- 关右转灯-", Over(Exam3Project.靠边停车));
            Assert.False(bridge.stopCarOver.enabled);
        }

        [Fact]
        public void StopCar_NoStopBelow1_TimersDeductAfterARealStop_NeutralStopsOne_DistanceBands()
        {
            World(new StopCarBridge { stopCarOver = new GameObject().AddComponent<RCC_Camera>(), changeNullGearTime = 1, pullHandbrakeTime = 1 });
            Main.instance.Car = new GameObject("car");
            Main.instance.stopTraget = new GameObject("target").transform;
            Subject3Store.exam3 = Exam3Project.靠边停车;
            Step("StopCar");
            // Slowing from 0.5 to 0 is not treated as a stop, so no timer deducts.
            Fire("CarSpeed", 0.5f);
            Fire("CarSpeed", 0f);
            Seconds(3);
            Assert.Equal("", Deducted());
            Fire("CarSpeed", 2f);
            Fire("CarSpeed", 0f);
            // After a real stop from 2, gear −2 credits 挂空挡 and ends its 1 s timer; the handbrake
            // timer still runs and deducts.
            Fire("HandChangeGear", -2);
            Seconds(3);
            Assert.Equal("车辆停稳后拉起驻车制动器时间大于1秒100", Deducted());
            // Car x 1.4 gives the 30 to 50 cm message and x 3 the over-50 cm one; each handbrake
            // pull credits 拉手刹 and fails the distance.
            Main.instance.Car.transform.position = new Vector3(1.4f, 0, 3);
            Fire("HandleBrakeActive", true);
            Main.instance.Car.transform.position = new Vector3(3, 0, 3);
            Fire("HandleBrakeActive", true);
            Assert.Equal("挂空挡+ 拉手刹+ 边线30CM- 拉手刹+ 边线30CM-", Items());
            Assert.Equal("车身距离道路右侧边缘线或者人行道边缘大于30，未超出50cm|车身距离道路右侧边缘线或者人行道边缘大于50cm",
                string.Join("|", Events("MoadlMessage").Skip(1).Select(e => e.data)));
        }

        [Fact]
        public void SchoolCar_LooksBrakeAndSpeed_30IsNotOver_StepOverCloses()
        {
            World(new BaseHotfixBridge());
            Step("SchoolCar");
            Look(false);
            Look(true);
            Fire("HandleFootBrakeActive", 0.2f);
            // 25 and 30 pass the speed check; 31 and 32 each report a fail.
            Fire("CarSpeed", 25f);
            Fire("CarSpeed", 30f);
            Fire("CarSpeed", 31f);
            Fire("CarSpeed", 32f);
            Assert.Equal("左回看+ 右回看+ 轻踩刹车+ 30码内- 30码内-", Items());
            // At StepOver the looks and the brake are failed again while 30码内 is credited.
            Assert.Equal("左回看- 右回看- 30码内+ 轻踩刹车- 通过学校区域+", Over(Exam3Project.学校区域));
        }

        [Fact]
        public void MeetCar_SteadyAndRightLane_Passes_SteerOver5point5DeductsOnce()
        {
            World(new BaseHotfixBridge());
            Step("MeetCar");
            Call(hot, "SetCurrentCarLine", RoadLine.Right);
            // The private currentSpeed of 20 and the Right lane are what StepOver judges.
            Set(hot, "currentSpeed", 20f);
            Fire("HandleFootBrakeActive", 1f);
            EventManager.FireEvent("SteerChange", new EventSteerData { steerInput = 3 });
            // Steering inputs of 3 and −5.5 are within limits; −6 deducts once and 7 does not
            // deduct again.
            EventManager.FireEvent("SteerChange", new EventSteerData { steerInput = -5.5f });
            Assert.Equal("", Deducted());
            EventManager.FireEvent("SteerChange", new EventSteerData { steerInput = -6 });
            EventManager.FireEvent("SteerChange", new EventSteerData { steerInput = 7 });
            Assert.Equal("方向操控不稳，扣100分100", Deducted());
            Assert.Equal("踩刹车+", Items());
            Assert.Equal("30码内+ 道内靠右+ 踩刹车-", Over(Exam3Project.会车));
            // With 31 and lane First, StepOver fails both 30码内 and 道内靠右.
            Set(hot, "currentSpeed", 31f);
            Call(hot, "SetCurrentCarLine", RoadLine.First);
            Assert.Equal("30码内- 道内靠右- 踩刹车-", Over(Exam3Project.会车));
        }

        [Fact]
        public void BusStationCar_HornAddedInLanling_OtherProjectIgnored_StepOverCloses()
        {
            World(new BaseHotfixBridge(), "临沂兰陵三号线");
            // In the Lanling room the step adds a 鸣笛 JudgeData to this project's config.
            Main.instance.config.stepsConfig["公共汽车站"] = new Dictionary<string, JudgeData>();
            Step("BusStationCar");
            Assert.Equal("鸣笛", Main.instance.config.stepsConfig["公共汽车站"]["鸣笛"].name);
            Look(true);
            Fire("HandleFootBrakeActive", 0f);
            Fire("CarSpeed", 31f);
            Assert.Equal("右回看+ 轻踩刹车+ 30码内-", Items());
            // StepOver for another project closes nothing.
            Assert.Equal("", Over(Exam3Project.学校区域));
            Assert.Equal("左回看- 右回看- 30码内+ 轻踩刹车- 通过公共汽车站+", Over(Exam3Project.公共汽车站));
        }

        [Fact]
        public void SidewalkCar_LanlingAddsHornAndTipsOnceOverTwoStarts_ShowsPoints_StepOverCloses_RemoveSkipsNullPoints()
        {
            var point = new GameObject("error");
            point.SetActive(false);
            var bridge = World(new SidewalkBridge { errorPoints = new[] { point } }, "临沂兰陵三号线");
            Main.instance.config.stepsConfig["人行横道"] = new Dictionary<string, JudgeData>();
            Subject3Store.exam3 = Exam3Project.人行横道;
            var step = Step("SidewalkCar");
            // A second, separate instance is only started; 鸣笛 is still added and tipped once.
            Call(Create("HotFix_Project.Src.Subject3.Game.Step.SidewalkCar"), "Start");
            Assert.Single(Main.instance.config.stepsConfig["人行横道"]);
            // Start shows the bridge's error points and puts 鸣笛 into stepStateDic as false and
            // into the top tip box.
            Assert.True(point.activeSelf);
            Assert.False(Main.instance.stepStateDic["鸣笛"]);
            Assert.Equal("鸣笛", string.Join(",", Main.instance.topTipBox.steps));
            Fire("CarSpeed", 20f);
            Fire("HandleFootBrakeActive", 0.2f);
            Fire("CarSpeed", 31f);
            Assert.Equal("轻踩刹车+ 30码内-", Items());
            Assert.Equal("轻踩刹车- 30码内+ 通过人行横道+", Over(Exam3Project.人行横道));
            // Remove passes over the null entry and still hides the real point.
            bridge.errorPoints = new[] { null, point };
            Call(step, "Remove");
            Assert.False(point.activeSelf);
        }

        [Fact]
        public void ChangeLineCar_LeftSignalOn_MoveToALowerSortAfterInit_StepOverComparesTheLane()
        {
            World(new BaseHotfixBridge());
            Light(CarTurnLight.Left, "左转灯");
            Call(hot, "SetCurrentCarLine", RoadLine.Second);
            // Lane Second with sort 2 is the baseline the lane change is measured from.
            Set(hot, "currentSortindex", 2);
            Step("ChangeLineCar");
            Look(false);
            // Moving to sort 1 credits 变更车道; after 3.1 s, going back to 2 and then to 1 credits it
            // again, and sort 3 adds nothing.
            Line(RoadLine.First, 1);
            Seconds(3.1f);
            Line(RoadLine.Second, 2);
            Line(RoadLine.First, 1);
            Line(RoadLine.DefaultLine, 3);
            Assert.Equal("左转灯+ 左回看+ 变更车道+ 变更车道+", Items());
            // StepOver compares the current lane: Second fails, First after the change passes.
            Assert.Equal("左回看- 左转灯- 变更车道-", Over(Exam3Project.变更车道));
            Call(hot, "SetCurrentCarLine", RoadLine.First);
            Assert.Equal("左回看- 左转灯- 变更车道+", Over(Exam3Project.变更车道));
        }

        [Fact]
        public void ChangeLineCar_FeixianTwoDeductsSpeedOverOnceElsewhereNever()
        {
            World(new BaseHotfixBridge());
            var step = Step("ChangeLineCar");
            // In the default room a speed of 40 deducts nothing.
            Fire("CarSpeed", 40f);
            Call(step, "Remove");
            World(new BaseHotfixBridge(), "临沂费县二号线");
            Step("ChangeLineCar");
            // In 费县二号线, 30 passes, 40 deducts once and 50 adds no second deduction.
            Fire("CarSpeed", 30f);
            Fire("CarSpeed", 40f);
            Fire("CarSpeed", 50f);
            Assert.Equal("学校区域速度超过30km/h，扣100分100", Deducted());
        }

        [Fact]
        public void GoStraightOnCar_ZebraPointSpeaks_SpeedWatchedFrom3s_StepOverCloses_RemoveGoesPastDestroyedPoints()
        {
            var points = new[] { new GameObject("p1"), new GameObject("p2") };
            World(new GoStraightOnBridge { errorPoints = points });
            var step = Step("GoStraightOnCar");
            // Start shows the error points.
            Assert.True(points[1].activeSelf);
            Point("斑马线");
            // The "斑马线" point sets Crossing and speaks its own prompt after "开始".
            Assert.True(Bridge.Crossing);
            Assert.Equal("开始|踩拖刹，过斑马线后走右侧车道", Spoken());
            // The first 40 comes before the 3 s wait and is not judged; the one after it fails
            // 30码内.
            Fire("CarSpeed", 40f);
            Seconds(3.1f);
            Look(true);
            Fire("HandleFootBrakeActive", 1f);
            Fire("CarSpeed", 40f);
            // The scene has started by now, so the hot-fix controller's own look check reports 右回看 too.
            Assert.Equal("右回看+ 右回看+ 轻踩刹车+ 30码内-", Items());
            Assert.Equal("左回看- 右回看- 轻踩刹车- 30码内+ 路口直行+", Over(Exam3Project.路口直行));
            // The destroyed point makes Remove log "这是空的", and it still hides the point after it.
            Object.Destroy(points[0]);
            Call(step, "Remove");
            Assert.Contains("这是空的", Logged);
            Assert.False(points[1].activeSelf);
        }

        [Fact]
        public void OvertakeCar_LeftThenBackToTheBaselineLane_StepOverClosesAll()
        {
            World(new BaseHotfixBridge());
            // FrontRight with sort 2 is the baseline lane.
            Call(hot, "SetCurrentCarLine", RoadLine.FrontRight);
            Set(hot, "currentSortindex", 2);
            Step("OvertakeCar");
            Fire("ChangeLightStatus", new LightData { light = CarTurnLight.Left });
            Look(false);
            // A right signal before leaving the lane is not credited.
            Fire("ChangeLightStatus", new LightData { light = CarTurnLight.Right });
            Line(RoadLine.FrontLeft, 1);
            // Each move to FrontLeft with sort 1 credits 向左变道, so two events give two reports.
            Line(RoadLine.FrontLeft, 1);
            Fire("ChangeLightStatus", new LightData { light = CarTurnLight.Right });
            // After the right signal, returning to FrontRight with sort 2 credits 返回原道.
            Line(RoadLine.FrontRight, 2);
            Assert.Equal("左转向灯+ 左回看+ 向左变道+ 向左变道+ 右转向灯+ 返回原道+", Items());
            Assert.Equal("左转向灯- 右转向灯- 左回看- 右回看- 向左变道- 返回原道-", Over(Exam3Project.超车));
        }

        [Fact]
        public void OvertakeCar_PhaseTwoRightLookCreditsTheItemStepOverCloses()
        {
            World(new BaseHotfixBridge());
            Set(hot, "currentSortindex", 2);
            Step("OvertakeCar");
            Look(true);
            Line(RoadLine.First, 1);
            Fired.Clear();
            // Once the car has moved left, a right look credits 右回看.
            Look(true);
            Assert.Equal("右回看+", Items());
            Assert.Contains("右回看-", Over(Exam3Project.超车));
        }

        [Fact]
        public void OvertakeCar_StartOnRoad_FirstLaneOnlySetsTheBaseline_SameSortNeedsALegalLineMove()
        {
            World(new BaseHotfixBridge());
            Call(hot, "SetCurrentCarLine", RoadLine.Road);
            var step = Step("OvertakeCar");
            // Starting from Road, the first lane event only sets the baseline, and a move to a
            // higher sort credits nothing.
            Line(RoadLine.Road, 0);
            Line(RoadLine.FrontRight, 2);
            Assert.Equal("", Items());
            // From the baseline sort 0, FrontRight with sort 1 credits the change.
            Line(RoadLine.FrontRight, 1);
            Assert.Equal("向左变道+", Items());
            Call(step, "Remove");
            Fired.Clear();
            Call(hot, "SetCurrentCarLine", RoadLine.FrontRight);
            Set(hot, "currentSortindex", 2);
            Step("OvertakeCar");
            // Against a baseline of sort 2, sort 3 and First at the same sort credit nothing, but
            // FrontRightToLeft at that sort does.
            Line(RoadLine.FrontRight, 3);
            Line(RoadLine.First, 2);
            Line(RoadLine.FrontRightToLeft, 2);
            Assert.Equal("向左变道+", Items());
        }

        [Fact]
        public void StraightTravelCar_NoDriftSameLanePasses_SpeedOverTheBridgeLimitDeductsOnce()
        {
            // maxCarSpeed 50 is the limit: 40 passes, 60 deducts once and 70 does not deduct
            // again.
            World(new StraightTravelBridge { maxCarSpeed = 50 });
            Main.instance.Car = new GameObject("car");
            Main.instance.normalizationCar = Subject2Scene.Child(new GameObject("road").transform, "normal", Vector3.zero);
            Call(hot, "SetCurrentCarLine", RoadLine.Second);
            Step("StraightTravelCar");
            // An offset of x 0.5 from the road object counts as no drift.
            Main.instance.Car.transform.position = new Vector3(0.5f, 0, 20);
            Fire("CarSpeed", 40f);
            Fire("CarSpeed", 60f);
            Fire("CarSpeed", 70f);
            Seconds(1);
            Assert.Equal("不按规定速度行驶，扣100分100", Deducted());
            Assert.Equal("稳方向盘+ 不偏移+ 直线行驶+", Over(Exam3Project.直线行驶));
        }

        [Fact]
        public void StraightTravelCar_DriftOver0point6OrAWheelOnALineFails()
        {
            World(new StraightTravelBridge());
            Main.instance.Car = new GameObject("car");
            Main.instance.normalizationCar = Subject2Scene.Child(new GameObject("road").transform, "normal", Vector3.zero);
            Step("StraightTravelCar");
            // A wheel on a line fails all three items at once.
            EventManager.FireEvent("HandleRoadLineWheel", new WheelLineData());
            // x −0.7 is beyond 0.6, so another 不偏移 fail follows within 0.5 s.
            Main.instance.Car.transform.position = new Vector3(-0.7f, 0, 5);
            Seconds(0.5f);
            Assert.Equal("稳方向盘- 不偏移- 直线行驶- 不偏移-", Items());
            Assert.Equal("稳方向盘- 不偏移- 直线行驶-", Over(Exam3Project.直线行驶));
        }

        [Fact]
        public void TurnAroundCar_Signal4sLeftmostLaneLowGear_NoDeduction_StepOverCloses()
        {
            // With _maxGear 3, gear 1 is low enough; the left signal has been on 4 s when the
            // point is reached.
            World(new TurnAroundBridge { _maxGear = 3 });
            Call(hot, "SetCurrentCarLine", RoadLine.First);
            Call(hot, "SetCurrentGear", 1);
            RCC_Settings.Instance.useAutomaticGear = false;
            Light(CarTurnLight.Left, "左转灯");
            Step("TurnAroundCar");
            Seconds(4);
            Point();
            Assert.True(Bridge.Crossing);
            // No look was made, so 左回看 fails while the signal and lane pass.
            Assert.Equal("左转灯+ 走最左侧车道+ 左回看-", Items());
            Assert.Equal("", Deducted());
            Assert.Equal("左回看- 左转灯- 掉头+", Over(Exam3Project.掉头));
        }

        [Fact]
        public void TurnAroundCar_RoomRules_ShortSignalHighGearNoSignal()
        {
            World(new TurnAroundBridge { _maxGear = 3 }, "临沂兰陵三号线");
            // In the Lanling room Remove takes the 走最左侧车道 entry out of the config, stepStateDic
            // and the tip box.
            Main.instance.config.stepsConfig["掉头"] = new Dictionary<string, JudgeData> { { "走最左侧车道", null } };
            Main.instance.stepStateDic["走最左侧车道"] = false;
            Subject3Store.exam3 = Exam3Project.掉头;
            Main.instance.topTipBox.steps.Add("走最左侧车道");
            Call(Step("TurnAroundCar"), "Remove");
            Assert.Empty(Main.instance.config.stepsConfig["掉头"]);
            Assert.Empty(Main.instance.stepStateDic);
            Assert.Empty(Main.instance.topTipBox.steps);
            World(new TurnAroundBridge { _maxGear = 3 }, "临沂正通三号线");
            Call(hot, "SetCurrentGear", 1);
            Call(hot, "SetCurrentGear", 2);
            // Gear 3 equals _maxGear 3, which the step counts as a gear too high.
            Call(hot, "SetCurrentGear", 3);
            RCC_Settings.Instance.useAutomaticGear = false;
            Light(CarTurnLight.Left, "左转灯");
            Step("TurnAroundCar");
            Point();
            Assert.Equal("左转灯+", Items());
            Point();
            Call(hot, "SetCurrentTurnLight", CarTurnLight.Right);
            Point();
            Assert.Equal("左转灯+ 走最左侧车道+ 左回看- 走最左侧车道+ 左转灯- 左回看-", Items());
            // The three points give one short-signal deduction and two high-gear ones; switching
            // the light to right fails 左转灯.
            Assert.Equal("转向灯开启时间少于3秒，扣100分100,不合理高挡位通过，扣100分100,不合理高挡位通过，扣100分100", Deducted());
        }

        [Theory]
        [InlineData("TurnAroundCar", CarTurnLight.Left, "左转灯")]
        [InlineData("TurnRightCar", CarTurnLight.Right, "右转灯")]
        public void SignalOnUnder3sAtTheTurnPoint_Deducts(string step, CarTurnLight light, string timer)
        {
            // TurnRightCar needs both error points set, and both bridges use a maximum gear of 3.
            World(light == CarTurnLight.Left ? new TurnAroundBridge { _maxGear = 3 } : (BaseHotfixBridge)new TurnRightBridge { errorpoint1 = new GameObject(), errorpoint2 = new GameObject(), maxGear = 3 });
            Light(light, timer);
            Step(step);
            Seconds(2.5f);
            Point();
            // EndsWith is used because other deductions may come before the signal one.
            Assert.EndsWith("转向灯开启时间少于3秒，扣100分100", Deducted());
        }

        [Fact]
        public void TurnLeftCar_FourthLaneSignal3s_NoDeduction_StepOverCloses()
        {
            var bridge = World(new TurnLeftBridge { errorpoint1 = new GameObject(), errorpoint2 = new GameObject(), maxGear = 3 });
            // errorpoint2 starts hidden and Start shows it.
            bridge.errorpoint2.SetActive(false);
            Call(hot, "SetCurrentCarLine", RoadLine.Fourth);
            Call(hot, "SetCrossing", false);
            Light(CarTurnLight.Left, "左转灯");
            var step = Step("TurnLeftCar");
            Assert.True(bridge.errorpoint2.activeSelf);
            Look(false);
            Fire("HandleFootBrakeActive", 1f);
            Seconds(3.1f);
            Fire("CarSpeed", 40f);
            Point("停止线");
            Assert.True(Bridge.Crossing);
            // Fourth lane with a 3.1 s signal deducts nothing at the stop line, which sets
            // Crossing.
            Assert.Equal("左转灯+ 左回看+ 轻踩刹车+ 30码内-", Items());
            Assert.Equal("", Deducted());
            Assert.Equal("左回看- 左转灯- 30码内+ 轻踩刹车- 左转弯+", Over(Exam3Project.路口左转));
            Call(step, "Remove");
            // Remove hides errorpoint1.
            Assert.False(bridge.errorpoint1.activeSelf);
        }

        [Fact]
        public void TurnLeftCar_WrongLaneAndSignalUnder3sDeduct_CornerPointSkipsGear_LuozhuangSkipsScoring()
        {
            World(new TurnLeftBridge { errorpoint1 = new GameObject(), errorpoint2 = new GameObject(), maxGear = 1 });
            Call(hot, "SetCurrentCarLine", RoadLine.Second);
            Call(hot, "SetCurrentGear", 1);
            RCC_Settings.Instance.useAutomaticGear = false;
            Light(CarTurnLight.Left, "左转灯");
            var step = Step("TurnLeftCar");
            Seconds(2.5f);
            // The corner point deducts the wrong lane and the short signal but not the gear.
            Point("边角线");
            Assert.Equal("未行驶在规定车道，扣100分100,转向灯开启时间少于3秒，扣100分100", Deducted());
            Point();
            // A plain point then deducts the gear, since gear 1 is not below maxGear 1.
            Assert.EndsWith("不合理高挡位通过，扣100分100", Deducted());
            Call(step, "Remove");
            // In 临沂罗庄线 the point reports nothing.
            Subject3Store.ExamRoom = "临沂罗庄线";
            Step("TurnLeftCar");
            Fired.Clear();
            Point();
            Assert.Equal("", Deducted() + Items());
        }

        [Fact]
        public void TurnRightCar_SecondLaneSignal3s_OnlyLogsTheLane_SecondPointOnlyInSubject2Mode()
        {
            var bridge = World(new TurnRightBridge { errorpoint1 = new GameObject(), errorpoint2 = new GameObject(), maxGear = 3 });
            Call(hot, "SetCurrentCarLine", RoadLine.Second);
            Light(CarTurnLight.Right, "右转灯");
            var step = Step("TurnRightCar");
            Assert.False(bridge.errorpoint2.activeSelf);
            Look(true);
            Seconds(3);
            Point();
            // Lane Second is only written to the log, with no deduction.
            Assert.Contains("Second", Logged);
            Assert.Equal("右转灯+ 右回看+", Items());
            Assert.Equal("", Deducted());
            Assert.Equal("右回看- 右转灯- 30码内+ 轻踩刹车- 右转弯+", Over(Exam3Project.路口右转));
            Call(step, "Remove");
            World(new TurnRightBridge { errorpoint1 = new GameObject(), errorpoint2 = new GameObject(), maxGear = 1 });
            // In 科目二 mode Start shows errorpoint2.
            Subject3Store.mode = Mode.科目二;
            Call(hot, "SetCurrentGear", 1);
            RCC_Settings.Instance.useAutomaticGear = false;
            Step("TurnRightCar");
            Assert.True(((TurnRightBridge)Bridge.baseHotfixBridge).errorpoint2.activeSelf);
            Fired.Clear();
            Point("边角线");
            // Here the corner point deducts the lane and the gear, and the missing signal fails
            // 右转灯.
            Assert.Equal("未行驶在规定车道，扣100分100,不合理高挡位通过，扣100分100", Deducted());
            Assert.Equal("右转灯-", Items());
        }

        [Fact]
        public void SimulationCar_ManualRouteGetsTheShiftStep_NextStepMovesThroughTheRoute_RemoveRewinds()
        {
            // With manual gears in 郯城线, Init puts upDownShift into slot 0 and 加减档 into stepsMenu.
            var route = World(new SimulationBridge
            {
                nextStepName = "直线行驶",
                overPoint = new GameObject("over"),
                upDownShift = new UpDownShiftBridge(),
                steps = { new BaseHotfixBridge(), new BaseHotfixBridge(), new BaseHotfixBridge() },
                stepsMenu = { Exam3Project.起步, Exam3Project.直线行驶, Exam3Project.掉头 },
                endSpeakTexts = new[] { "结束" },
            }, "临沂郯城线");
            Bridge.simulationBridge = route;
            Listen("Subject3Info", "CancelStopCat", "ResetUIState");
            RCC_Settings.Instance.useAutomaticGear = false;
            var step = Create("HotFix_Project.Src.Subject3.Game.Step.SimulationCar");
            Call(step, "Init");
            Assert.Same(route.upDownShift, route.steps[0]);
            Assert.Equal(Exam3Project.加减档, route.stepsMenu[0]);
            Call(step, "BaseRegister");
            Assert.False(route.overPoint.activeSelf);
            Assert.Equal(Exam3Project.加减档, Subject3Store.exam3);
            // A NextStep whose action differs from nextStepName is ignored; only a match moves
            // currentStep on and sets exam3 and nextStepName.
            EventManager.FireEvent("NextStep", new EventData { action = "掉头", data = "超车" });
            EventManager.FireEvent("NextStep", new EventData { action = "直线行驶", data = "掉头" });
            Assert.Equal(1, route.currentStep);
            Assert.Equal(Exam3Project.直线行驶, Subject3Store.exam3);
            EventManager.FireEvent("NextStep", new EventData { action = "掉头", data = "靠边停车" });
            EventManager.FireEvent("NextStep", new EventData { action = "靠边停车", data = "结束" });
            Assert.Equal(2, route.currentStep);
            Assert.Equal("结束", route.nextStepName);
            Assert.Equal(Exam3Project.掉头, Subject3Store.exam3);
            // Each step the route reaches posts one "Subject3Info", three in all.
            Assert.Equal(3, Events("Subject3Info").Count);
            Fire("EndSpeak");
            Assert.Equal("开始", Spoken());
            Call(step, "Remove");
            // Remove shows overPoint, puts currentStep and nextStepName back, and fires
            // "CancelStopCat" and "ResetUIState" once each.
            Assert.True(route.overPoint.activeSelf);
            Assert.Equal(0, route.currentStep);
            Assert.Equal("直线行驶", route.nextStepName);
            Assert.Single(Events("CancelStopCat"));
            Assert.Single(Events("ResetUIState"));
        }

        [Fact]
        public void SimulationCar_AutomaticFeixianThree_DelaysTheShiftSlotAndMovesItsPoint()
        {
            var route = World(new SimulationBridge { uodownPOS = new GameObject("pos") }, "临沂费县三号线");
            for (int i = 0; i < 10; i++)
            {
                route.steps.Add(new BaseHotfixBridge());
            }
            Bridge.simulationBridge = route;
            Call(Create("HotFix_Project.Src.Subject3.Game.Step.SimulationCar"), "Init");
            // With automatic gears in 费县三号线, slot 0 gets a 3 s delay and uodownPOS moves to (0,
            // 0.3, 35).
            Assert.Equal(3f, route.steps[0].delayed);
            Assert.Equal(0f, route.steps[1].delayed);
            Assert.Equal(new Vector3(0, 0.3f, 35), route.uodownPOS.transform.position);
        }

        [Fact]
        public void UpDownShift_FromGearIndex0_ChangesTo234_Credited_StepOverClosesWithoutDeduction()
        {
            World(new UpDownShiftBridge(), "临沂费县二号线");
            Main.instance.config.stepsConfig["加减档"] = new Dictionary<string, JudgeData> { { "2档", null } };
            Subject3Store.exam3 = Exam3Project.加减档;
            Frames(1); // the scene starts: the hot-fix controller takes the gears and times the high ones
            Step("UpDownShift");
            // In 费县二号线 the config is rebuilt to only "4档" and "直行".
            Assert.Equal("4档,直行", string.Join(",", Main.instance.config.stepsConfig["加减档"].Keys));
            // From gear index 0, indexes 1, 2 and 3 credit 2档, 3档 and 4档 in turn.
            Fire("HandChangeGear", 1);
            Fire("HandChangeGear", 2);
            Fire("HandChangeGear", 3);
            Assert.Equal("2档+ 3档+ 4档+", Items());
            Seconds(6);
            // After 6 s in the high gear StepOver deducts nothing, fails 4档 and passes 直行.
            Assert.Equal("4档- 直行+", Over(Exam3Project.加减档));
            Assert.Equal("", Deducted());
        }

        [Fact]
        public void UpDownShift_WrongChangeDeductsAndFailsTheRest_LaterWrongOnesIgnored_LowGearDeductsAtTheEnd()
        {
            World(new UpDownShiftBridge());
            Step("UpDownShift");
            Fire("HandChangeGear", 1);
            // Dropping to 0 deducts and fails 3档 and 4档; the next 0 is ignored, 3 still credits 4档
            // and the last 0 is ignored.
            Fire("HandChangeGear", 0);
            Fire("HandChangeGear", 0);
            Fire("HandChangeGear", 3);
            Fire("HandChangeGear", 0);
            Assert.Equal("2档+ 3档- 4档- 4档+", Items());
            Assert.Equal("不按规则变换档位，扣100分100", Deducted());
            Fired.Clear();
            Fire("StepOver", Exam3Project.加减档);
            // The top gear was never held, so StepOver adds both end deductions.
            Assert.Equal("加减挡项目未达到过次高挡及以上，扣100分100,加减挡项目使用次高档及以上行驶时间少于5S，扣10分10", Deducted());
        }
    }
}
