/*
 * xUnit tests that drive the Subject2 course areas, both practice and exam, frame by frame and
 * check the events, score and messages they produce. Each test first calls Stores (or the menu) to
 * set the static ExamStore fields, then calls Scene to build the managers, the points, the area
 * root, the gate, the data box and the car. Mark and the course helpers fill the data component's
 * fields. Drive, Park, Light and the Fire calls then move the car and raise events, Gate ends the
 * run, and the asserts read the recorded events, the Said lists, Score and
 * ScoreManager.Instance.Messages. _car, _gate and _root are only set by Scene, so every other
 * helper needs Scene to have run first.
 */
using System.Collections.Generic;
using System.Linq;
using HotFix_Project.Subject2.Game.Area;
using HotFix_Project.Subject2.Game.Exam;
using HotFix_Project.Subject2.Manager;
using Ixdelin.Base;
using Ixdelin.Component;
using Ixdelin.Controller;
using Ixdelin.Entity;
using Ixdelin.Event;
using Ixdelin.ExamManager;
using UnityEngine;
using Xunit;

namespace HotFix_Project.Tests
{
    /// <summary>
    /// The exercise checks AreaManager creates when the car enters an area, their steps run on frames
    /// as the car moves, their rules and end boxes. The car starts at the point Reversing (origin) facing +z, crosses the
    /// area's data box (Area layer, z 5) and enters at the gate (z 7); the course pieces sit around z 15.
    /// </summary>
    public class Subject2PracticeTests : WorldTest
    {
        /// <summary>
        /// Set by Scene. Drive moves it by writing transform.position directly, and the routes set
        /// its direction field: -1 while reversing, 1 when going forward again.
        /// </summary>
        private RCC_CarControllerV3 _car;
        /// <summary>
        /// Gate calls this component's OnTriggerExit directly, with the gate itself as the other
        /// object, so the gate can be crossed without any physics contact.
        /// </summary>
        private AreaChange _gate;
        /// <summary>
        /// Parent of the Mark points and most course boxes, so a data box's siblings and
        /// descendants share one area root.
        /// </summary>
        private Transform _root;

        /// <summary>
        /// Read through the singleton on every use, so it reflects all deductions so far. After one
        /// 5-point stop the tests expect 95, so a run starts at 100.
        /// </summary>
        private static int Score => ScoreManager.Instance.Score;

        /// <summary>
        /// Must run before Scene, which copies ExamStore.area onto the gate's examArea; setting it
        /// afterwards would not change the area the gate reports.
        /// </summary>
        private static void Stores(ExamArea area, CheckMode check, Mode mode)
        {
            (ExamStore.area, ExamStore.check, ExamStore.mode) = (area, check, mode);
        }

        /// <summary>The scene for ExamStore.area: managers Init'ed, Points, the area, the car made ready.</summary>
        private T Scene<T>() where T : Component
        {
            // These are the only event names the tests later read through Events(name), so an
            // event missing from this list cannot be asserted on.
            Listen("PracticeEndMessageBox", "ExamMessageBox", "StopMidway", "OpenOrCloseBorderCamera", "AbsoultStopCar");
            // Each manager is created from its full type name under HotFix_Project.Subject2 and
            // then Init'ed, in this order: score first, then signs, then areas.
            foreach (var name in new[] { "Manager.ScoreManager", "Game.Controller.SignController", "Game.Area.AreaManager" })
            {
                Call(Create("HotFix_Project.Subject2." + name), "Init");
            }
            // The Points root has a Reversing child at the origin, and ReadyToStart leaves the car
            // there; the menu test asserts position zero right after Scene.
            Subject2Scene.Child(new GameObject("Points") { tag = "Points" }.transform, "Reversing", Vector3.zero);
            _root = new GameObject("area").transform;
            Subject2Scene.Child(_root, "Area", Vector3.zero);
            // The gate sits at z 7, between the data box at z 5 and the course pieces around z 15.
            // It is tagged Area, so it is the first Area-tagged object, where the right-angle wall
            // ray starts.
            var gate = Subject2Scene.Child(_root, "gate", new Vector3(0, 0, 7));
            gate.tag = "Area";
            _gate = gate.gameObject.AddComponent<AreaChange>();
            // Copied once at build time from the static store.
            _gate.examArea = ExamStore.area;
            // The data box is 6 wide and 1 deep, centred at z 5, so it spans z 4.5 to 5.5 and the
            // car starting from the origin crosses it before the gate. The added T is returned;
            // tests destroy its game object to leave no area data behind the gate.
            var data = Subject2Scene.Box("data", "Area", new Vector3(0, 0, 5), new Vector3(6, 2, 1), _root).gameObject.AddComponent<T>();
            // Created at z -30, but ReadyToStart below puts it at the Reversing point.
            _car = Subject2Scene.Car(new Vector3(0, 0, -30));
            // The body collider is 1.8 wide and 4.4 long, so its sides sit at x ±0.9 around the
            // car's centre.
            _car.gameObject.AddComponent<BoxCollider>().size = new Vector3(1.8f, 1, 4.4f);
            // The left and right CarOut boxes are children of the car, so they follow every Drive;
            // each is 4.4 long to match the body.
            Subject2Scene.Box("outL", "CarOutLeft", new Vector3(-1, 0, -30), new Vector3(0.2f, 1, 4.4f), _car.transform);
            Subject2Scene.Box("outR", "CarOutRight", new Vector3(1, 0, -30), new Vector3(0.2f, 1, 4.4f), _car.transform);
            // Must come after the car and its boxes exist, because the handlers receive the car
            // itself.
            Fire("ReadyToStart", _car);
            return data;
        }

        /// <summary>
        /// An empty point under the area root at (x, 0, z). The course helpers assign it to fields
        /// of the data component.
        /// </summary>
        private Transform Mark(string name, float x, float z)
        {
            return Subject2Scene.Child(_root, name, new Vector3(x, 0, z));
        }

        /// <summary>Texts (data) of the named event, taken when fired (some checks reuse one EventData).</summary>
        private static List<string> Said(string name)
        {
            // Registered when Said is called and never removed, so the list holds only events
            // fired after this call, for the rest of the test.
            var texts = new List<string>();
            // ToString turns bool data into "True" or "False", and null data becomes a null entry,
            // like the null message the right-angle practice test expects.
            EventManager.RegisterEventListener(name, e => texts.Add(e?.data?.ToString()));
            return texts;
        }

        /// <summary>Moves the car in a line to (x, z), one frame per step.</summary>
        private void Drive(float x, float z, int frames = 10)
        {
            var from = _car.transform.position;
            for (int i = 1; i <= frames; i++)
            {
                // Linear steps toward the target, with the last step landing on it exactly. For
                // example, from the origin to (0, 9) in 10 frames the car moves 0.9 in z per
                // frame.
                _car.transform.position = from + (new Vector3(x, 0, z) - from) * ((float)i / frames);
                // One frame per step, so any per-frame check sees every position in between.
                Frames(1);
            }
        }

        /// <summary>Drives into the area, past its data box, and enters at the gate.</summary>
        private void Enter()
        {
            // Z 9 is past both the data box (ending at 5.5) and the gate (at 7), so the area data
            // lies behind the car when the gate fires.
            Drive(0, 9);
            Gate();
        }

        /// <summary>The car passes the gate: AreaChange's trigger fires EnterExamArea (entering, then leaving).</summary>
        private void Gate()
        {
            _gate.OnTriggerExit(_gate.gameObject, _gate);
        }

        private static void Park(bool parked)
        {
            // True means the car has stopped, false that it moves again; stop checks are timed
            // between the two.
            Fire("ParkingOrRunning", parked);
        }

        private void Light()
        {
            Fire("ChangeLightStatus", new LightData { light = CarTurnLight.Left });
        }

        /// <summary>
        /// Single throws unless exactly one practice end box was fired, so each read also asserts
        /// that.
        /// </summary>
        private PracticeMessageEventData Box => (PracticeMessageEventData)Events("PracticeEndMessageBox").Single();

        /// <summary>A 1.5 s stop costs nothing; a stop of two seconds or more is a StopMidway, 5 in the curve.</summary>
        private void ShortStopFreeLongStopCostsFive()
        {
            // The first 1.5 s stop is ended before two seconds, so it must cost nothing.
            Park(true);
            Seconds(1.5f);
            Park(false);
            // A new stop starts its own timing: after 1.5 s no StopMidway has been recorded yet.
            Park(true);
            Seconds(1.5f);
            Assert.Empty(Events("StopMidway"));
            // 1.5 + 0.6 = 2.1 s, which is at least two seconds, so this stop counts: one
            // StopMidway and 100 - 5 = 95.
            Seconds(0.6f);
            Park(false);
            Assert.Equal((1, 95), (Events("StopMidway").Count, Score));
        }

        // ---- ReversingFreeMode ----

        /// <summary>
        /// Bay pieces around the bay pose (0, 15): lines beside the car, front points 0.8 behind it, rear points ahead of
        /// the mirror cameras, 1.8 from the CarOut boxes; the bay's back line (BorderLine) 3.8 behind the front wheels.
        /// </summary>
        private void Bay(ReversingData d)
        {
            // These x and z values place the lines beside the car at the bay pose (0, 15), the
            // front points at z 12 and the rear points at z 19, as the summary describes.
            d.rightBorderLine = Mark("rb", 3, 15);
            d.leftBorderLine = Mark("lb", -2.5f, 15);
            d.leftLine = Mark("l", -3, 15);
            d.rightFrontPoint = Mark("rf", 0.8f, 12);
            d.leftFrontPoint = Mark("lf", -0.8f, 12);
            d.leftRearPoint = Mark("lr", -1, 19);
            d.rightRearPoint = Mark("rr", 1, 19);
            d.leftHandleLine = Mark("h", -1, 13);
            // The BorderLine box at z 12 has no parent given, so it stays outside the area root.
            Subject2Scene.Box("back", "BorderLine", new Vector3(0, 0, 12), new Vector3(6, 1, 1));
        }

        /// <summary>
        /// Drive to the bay pose (step 1), then twice: stop on the line (2/8), reverse to the points (3-5/9-11),
        /// stop in the bay (6/12), drive out (7/13); leave.
        /// </summary>
        private void ReversingRoute()
        {
            // Reach the bay pose first; only then do the stop-on-line steps apply.
            Drive(0, 15);
            for (int i = 0; i < 2; i++)
            {
                StopOnTheLineAndReverse();
                // Stop in the bay for two frames, then set direction forward before moving off, so
                // the drive-out step sees a forward start.
                Park(true);
                Frames(2);
                _car.direction = 1;
                Park(false);
                Frames(4);
            }
            // Drive well past the course and cross the gate again, which leaves the area and ends
            // the run.
            Drive(0, 30);
            Gate();
        }

        /// <summary>Stop on the line, then reverse to the points (steps 2-5 or 8-11).</summary>
        private void StopOnTheLineAndReverse()
        {
            // The line push holds for two frames before the stop, so the stop is made while on the
            // line.
            Fire("PushBorderLine", true);
            Frames(2);
            Park(true);
            Frames(2);
            // The push is released before reversing, and the car's position never changes here;
            // only direction -1 and ten frames take the reverse steps forward.
            Fire("PushBorderLine", false);
            _car.direction = -1;
            Park(false);
            Frames(10);
        }

        [Fact]
        public void MenuPractice_ReversingRouteOnFrames_PassBoxOnLeaving()
        {
            // This path sets the exam area through the menu's module button instead of Stores; the
            // button text is the same module text the box title shows later.
            GlobalStore.SceneName = "Subject2Menu";
            var menu = Create("HotFix_Project.Controller.ModuleBtnClick");
            Call(menu, "Init");
            EventManager.FireEvent("ModuleButton", new EventButtonData { Str = "倒车入库" });
            Call(menu, "OnStartExamBtnClick");
            Bay(Scene<ReversingData>());
            Assert.Equal(Vector3.zero, _car.transform.position);
            // Registered before Enter so highlights raised on entering are counted too.
            var hints = Said("HighLightHintLine");
            Enter();
            // A practice started from the menu runs the reversing area in ReversingFreeMode.
            Assert.IsType<ReversingFreeMode>(AreaManager.Instance.Subject2Base);

            ReversingRoute();

            // Four "True" highlights are expected over the two reversing rounds.
            Assert.Equal(4, hints.Count(h => h == "True"));
            Assert.Empty(Events("StopMidway"));
            // A pass with no deduction lines, and exactly one AbsoultStopCar on leaving.
            Assert.Equal(("练习完成", "练习项目: 倒车入库", true), (Box.head, Box.title, Box.isPass));
            Assert.Empty(Box.strs);
            Assert.Single(Events("AbsoultStopCar"));
        }

        [Fact]
        public void TeachingCheck_GuideDialogsFollowTheSteps_NoBox()
        {
            Stores(ExamArea.Reversing, CheckMode.Teach, Mode.Teach);
            Bay(Scene<ReversingData>());
            var init = Said("InitGuidMessage");
            var dialogs = Said("OpenGuidDialog");
            Enter();

            ReversingRoute();

            // One init with the area name, then thirteen dialogs, one for each step that
            // ReversingRoute's summary counts.
            Assert.Equal(new[] { "Reversing" }, init);
            Assert.Equal(new[]
            {
                "贴左边线行驶", "停车到右边线上", "开始倒车", "高亮库右前点", "高亮库右后点", "停车到库中", "第一次出库",
                "停到左边线上", "再次倒车", "高亮左前点", "高亮右后点", "停车到库中", "再次出库"
            }, dialogs);
            // Teaching ends without a practice end box.
            Assert.Empty(Events("PracticeEndMessageBox"));
        }

        [Fact]
        public void OddStopOffTheLine_StopMidwayAndTakenBackOutOfTheCount()
        {
            Stores(ExamArea.Reversing, CheckMode.Free, Mode.Teach);
            Bay(Scene<ReversingData>());
            Enter();

            // A stop and go right after entering is not the stop on the line. The following stop
            // with the line pushed is the counted one and adds no further message.
            Park(true);
            Park(false);
            Fire("PushBorderLine", true);
            Park(true);

            Assert.Single(Events("StopMidway"));
            // The only deduction is the single midway text, from the early stop.
            Assert.Equal(new[] { "中途停车,扣一百分" }, ScoreManager.Instance.Messages);
        }

        [Fact]
        public void BayStopOutsideTheBay_StopMidway_TheBayStepWaitsForACountedStop()
        {
            Stores(ExamArea.Reversing, CheckMode.Teach, Mode.Teach);
            Bay(Scene<ReversingData>());
            var dialogs = Said("OpenGuidDialog");
            Enter();
            Drive(0, 15);
            StopOnTheLineAndReverse();

            // Stopping at x 10 is outside the bay, so this stop is a StopMidway and the guide must
            // not move to the drive-out dialog.
            _car.transform.position = new Vector3(10, 0, 15);
            Park(true);
            Frames(2);
            Assert.Single(Events("StopMidway"));
            Assert.DoesNotContain("第一次出库", dialogs);
            Park(false);
            // Back at the bay pose, a stop there is counted and the drive-out dialog follows.
            _car.transform.position = new Vector3(0, 0, 15);
            Park(true);
            Frames(2);
            Assert.Equal("第一次出库", dialogs.Last());
        }

        /// <summary>No area behind the car on entering: the route deduction, and no step or poll runs on the missing data.</summary>
        [Theory]
        [InlineData(ExamArea.Reversing, Mode.Teach)]
        [InlineData(ExamArea.SideParking, Mode.Teach)]
        [InlineData(ExamArea.CurveDriving, Mode.Teach)]
        [InlineData(ExamArea.SeveralRamps, Mode.Exam)]
        public void NoAreaBehind_DeductedAndNothingRunsOnTheMissingData(ExamArea area, Mode mode)
        {
            Stores(area, CheckMode.Teach, mode);
            // The type added does not matter, since its object is destroyed; no area data remains
            // behind the gate for any of the four areas.
            Object.Destroy(Scene<ReversingData>().gameObject);
            Enter();
            // Twenty frames past z 15 give any per-frame step or poll time to run on the missing
            // data and log an exception if it did.
            Drive(0, 15, 20);

            Assert.Equal("未按照规定的路线行驶,扣一百分", ScoreManager.Instance.Messages[0]);
            Assert.DoesNotContain("Exception", Logged);
        }

        [Fact]
        public void AreaBehindWithoutReversingData_EnteringThrows()
        {
            Stores(ExamArea.Reversing, CheckMode.Free, Mode.Teach);
            // The area is Reversing but the data box carries SideParkingData.
            Scene<SideParkingData>();
            // Drive stops short of Gate, so the throwing Gate call happens inside Assert.Throws.
            Drive(0, 9);

            Assert.Equal("未找到ReversingData组件", Assert.Throws<System.Exception>(Gate).Message);
        }

        // ---- SideParkingFreeMode ----

        /// <summary>
        /// The right line to push (tagged PushLine, z 19), the bay's back line (BorderLine, z 12-13: 0.7 behind the rear
        /// wheels at the bay pose), the front point seen in the right mirror there. Enters and drives to the bay pose.
        /// </summary>
        private void SideParkingCourse()
        {
            var d = Scene<SideParkingData>();
            // The push line is found by its PushLine tag on the Default layer, at z 19.
            Subject2Scene.Box("push", "Default", new Vector3(0, 0, 19), new Vector3(6, 1, 0.4f), null, "PushLine");
            // The back line box spans z 12 to 13.
            Subject2Scene.Box("back", "BorderLine", new Vector3(0, 0, 12.5f), new Vector3(6, 1, 1));
            (d.rightLine, d.leftLine, d.frontPoint, d.backPoint) = (Mark("r", 2, 15), Mark("l", -2, 15), Mark("f", 1.1f, 18), Mark("b", -1, 11));
            Enter();
            Drive(0, 15);
        }

        /// <summary>Stop on the line, reverse into the bay, stop, the left signal for lightSeconds, drive out, leave.</summary>
        private void SideParkingRoute(float lightSeconds)
        {
            Fire("PushBorderLine", true);
            Park(true);
            Frames(2);
            _car.direction = -1;
            Park(false);
            Frames(8);
            Park(true);
            Frames(2);
            // The signal is fired only for a positive time, yet Seconds still runs, so a zero time
            // means no signal and no wait.
            if (lightSeconds > 0)
            {
                Light();
            }
            Seconds(lightSeconds);
            _car.direction = 1;
            Park(false);
            // A short forward drive to z 16 before the long one, so the drive-out step sees the
            // car move off.
            Drive(0, 16, 4);
            Drive(0, 30);
            Gate();
        }

        [Fact]
        public void SideParkingRoute_SignalHeld_StepsGuideAndPassBox()
        {
            Stores(ExamArea.SideParking, CheckMode.Teach, Mode.Teach);
            var init = Said("InitGuidMessage");
            var dialogs = Said("OpenGuidDialog");
            SideParkingCourse();

            // 3.5 s of signal, which is more than the three seconds the signal rule checks.
            SideParkingRoute(3.5f);

            Assert.Equal(new[] { "SideParking" }, init);
            // Eight dialogs, in order, from the line stop through to the drive out.
            Assert.Equal(new[] { "向右调整方向盘", "停车到右边线上", "开始倒车", "回正", "向左打满", "停车", "出库", "向右打一圈" }, dialogs);
            Assert.Equal(("练习项目: 侧方停车", true), (Box.title, Box.isPass));
            Assert.Empty(Box.strs);
        }

        [Fact]
        public void FirstStopOffTheLine_UndoneAndDeducted_NoSignalAtStartCostsTen()
        {
            Stores(ExamArea.SideParking, CheckMode.Free, Mode.Teach);
            SideParkingCourse();
            // This stop comes before any line push. Score 0 right after it shows the full 100 is
            // taken at once.
            Park(true);
            Frames(2);
            Assert.Equal(0, Score);
            Park(false);

            SideParkingRoute(0);

            // The midway deduction is made without any StopMidway event being recorded, and a
            // start with no signal adds ten.
            Assert.Equal(new[] { "中途停车,扣一百分", "起步未打左转向灯,扣十分" }, ScoreManager.Instance.Messages);
            Assert.Empty(Events("StopMidway"));
            Assert.False(Box.isPass);
        }

        [Fact]
        public void NotFullyInTheBay_DeductedOnStoppingOnly()
        {
            Stores(ExamArea.SideParking, CheckMode.Free, Mode.Teach);
            var messages = Said("ShowMessage");
            SideParkingCourse();
            Fire("PushBorderLine", true);
            // The stop with the line pushed is counted; the next stop at x 10 is outside the bay.
            Park(true);
            Park(false);
            _car.transform.position = new Vector3(10, 0, 15);
            Park(true);
            Park(false);

            // Only the stop raises the not-fully-in text, and resuming does not repeat it.
            Assert.Single(messages, "未完全停入车库,扣一百分");
        }

        [Fact]
        public void SideParking_EightyAtTheEnd_IsAPass()
        {
            Stores(ExamArea.SideParking, CheckMode.Free, Mode.Teach);
            SideParkingCourse();
            // 10 by hand plus 10 for starting with no signal gives 80, and the box still shows a
            // pass.
            ExamBase.Instance.ReduceScore("打转向灯不足三秒钟,扣十分", 10);

            SideParkingRoute(0);

            Assert.Equal((80, true), (Score, Box.isPass));
        }

        // ---- GenerallyCheck (the right-angle course serves RightAngleTurnFreeMode too) ----

        /// <summary>
        /// The turn's front line 20 ahead, its left front line at (-8, 15): in the left mirror only once the car has
        /// turned left at the bay pose. Enters (the wall ray runs from the gate, the first Area-tagged object).
        /// </summary>
        private RightTurnData RightAngleCourse()
        {
            var d = Scene<RightTurnData>();
            (d.frontLine, d.leftFrontLine, d.rightLine) = (Mark("front", 0, 20), Mark("leftFront", -8, 15), Mark("right", 2, 15));
            // Entering happens after the marks are set, so the course sees its lines from the
            // first frame.
            Enter();
            return d;
        }

        /// <summary>Up to the front line, a hard left (steering -200), turned left, out along -x, leave.</summary>
        private void RightAngleTurn()
        {
            Drive(0, 15);
            // Waits a second at the front line before steering.
            Seconds(1);
            // A hard left of -200, with the body then turned to -90 degrees so the left front line
            // appears in the left mirror.
            EventManager.FireEvent("SteerChange", new EventSteerData { steerInput = -200 });
            _car.transform.eulerAngles = new Vector3(0, -90, 0);
            Seconds(1);
            // Out along -x to x -10, then the gate, and two frames for the end box.
            Drive(-10, 15);
            Gate();
            Frames(2);
        }

        private List<(bool, EBorderCamType)> Cameras()
        {
            // Only BorderCamEventData entries count, as (isActive, camType) pairs in the order
            // they were fired.
            return Events("OpenOrCloseBorderCamera").OfType<BorderCamEventData>().Select(c => (c.isActive, c.camType)).ToList();
        }

        [Fact]
        public void RightAngleExam_SignalOn_BorderCameraFollowsTheTurn_PassBox()
        {
            Stores(ExamArea.RightAngleTurn, CheckMode.Exam, Mode.Exam);
            RightAngleCourse();
            Assert.IsType<GenerallyCheck>(AreaManager.Instance.Subject2Base);
            Light();

            RightAngleTurn();

            // In the exam check the Top camera opens once and closes once over the turn.
            Assert.Equal(new[] { (true, EBorderCamType.Top), (false, EBorderCamType.Top) }, Cameras());
            var box = (ExamMessageEventData)Events("ExamMessageBox").Single();
            // Signal on and no fault: an exam pass with score 100 and no content lines.
            Assert.Equal(("考试完成", "直角转弯", 100, true), (box.head, box.title, box.score, box.isPass));
            Assert.Empty(box.content);
        }

        [Fact]
        public void CurveExam_LongStopOnly_OneReverseDeduction_FirstLinePushOnly_FailBox()
        {
            Stores(ExamArea.CurveDriving, CheckMode.Exam, Mode.Exam);
            // The curve data has no line marks, which brings the route deduction on entering.
            Scene<CurveDrivingData>();
            var pushes = Said("PushDeathLine");
            var messages = Said("ShowMessage");
            Enter();

            ShortStopFreeLongStopCostsFive();
            // Three frames in reverse, from which only one reverse deduction is expected.
            _car.direction = -1;
            Frames(3);
            _car.direction = 1;
            // Both curve lines are pushed, but only the first push raises PushDeathLine.
            Fire("PushCurveLine", "FL");
            Fire("PushCurveLine", "FR");
            Drive(0, 30);
            Gate();
            Frames(2);

            Assert.Single(messages, "未按照规定的路线行驶,扣一百分");
            Assert.Equal(new[] { "GenerallyCheck" }, pushes);
            var box = (ExamMessageEventData)Events("ExamMessageBox").Single();
            // A fail with score 0 after the 100-point route deduction.
            Assert.Equal(("考试失败", "曲线行驶", 0), (box.head, box.title, box.score));
        }

        [Fact]
        public void RightAngleExam_NoWallBehindTheGate_LoggedAndDeducted_SignalCheckedOnce()
        {
            Stores(ExamArea.RightAngleTurn, CheckMode.Exam, Mode.Exam);
            // With the data destroyed there is no wall behind the gate; this is logged, not
            // thrown.
            Object.Destroy(Scene<RightTurnData>().gameObject);
            var messages = Said("ShowMessage");
            Enter();

            // Two left steers with no signal still give only one signal deduction.
            EventManager.FireEvent("SteerChange", new EventSteerData { steerInput = -200 });
            EventManager.FireEvent("SteerChange", new EventSteerData { steerInput = -300 });
            // Sixty frames check that nothing fails on the missing wall.
            Frames(60);

            Assert.Contains("未找到RightTurnData墙", Logged);
            Assert.Equal(new[] { "未按照规定的路线行驶,扣一百分", "未打转向灯,扣十分" }, messages);
            Assert.DoesNotContain("Exception", Logged);
        }

        [Theory]
        [InlineData(CheckMode.Teach, Mode.Teach)]
        [InlineData(CheckMode.Exam, Mode.Exam)]
        public void AreaBehindWithoutTurnData_LoggedAndNothingRunsOnIt(CheckMode check, Mode mode)
        {
            Stores(ExamArea.RightAngleTurn, check, mode);
            // ReversingData stands where RightTurnData is looked up; the missing component is
            // logged, and the turn runs without an exception in both teaching and exam.
            Scene<ReversingData>();
            Enter();

            RightAngleTurn();

            Assert.Contains("未找到RightTurnData组件", Logged);
            Assert.DoesNotContain("Exception", Logged);
        }

        // ---- CurveDrivingFreeMode ----

        /// <summary>
        /// The left line point (Point layer, z 20); a border mark of the left line's curve (BorderLine, a child of the
        /// left line's grandparent, the area) before the left front wheel; the curve's end (Area layer, z 26).
        /// </summary>
        private void CurveCourse()
        {
            var d = Scene<CurveDrivingData>();
            (d.centerLine, d.rightLine, d.leftLine) = (Mark("c", 0, 15), Mark("r", 2, 15), Subject2Scene.Child(Mark("left", -2, 15), "l", Vector3.zero));
            // The line point at z 20 is on the Point layer and spans x -1 to 1.
            d.leftLinePoint = Subject2Scene.Box("p", "Point", new Vector3(0, 0, 20), new Vector3(2, 1, 1), _root);
            Subject2Scene.Box("b", "BorderLine", new Vector3(-0.8f, 0, 19), new Vector3(0.4f, 1, 0.4f), _root);
            // The curve's end box at z 26 is on the Area layer.
            Subject2Scene.Box("end", "Area", new Vector3(0, 0, 26), new Vector3(6, 1, 1), _root);
        }

        [Fact]
        public void CurveTeaching_StepsOnFrames_LastStepLastsUntilTheCurveIsLeft_PassBox()
        {
            Stores(ExamArea.CurveDriving, CheckMode.Teach, Mode.Teach);
            CurveCourse();
            var init = Said("InitGuidMessage");
            var dialogs = Said("OpenGuidDialog");
            var borderHints = Said("HighLightBorderHintLine");
            Enter();

            // Twelve frames to z 13 bring the first four dialogs.
            Drive(0, 13, 12);
            Assert.Equal(new[] { "调整车身", "向左转", "回正", "向右转" }, dialogs);
            Drive(0, 24, 20);
            // The last dialog is held until the gate is crossed.
            Gate();

            Assert.Equal(new[] { "CurveDriving" }, init);
            Assert.Equal("离开曲线区域", dialogs.Last());
            // The border hint turns on once and is turned off twice.
            Assert.Equal(new[] { "True", "False", "False" }, borderHints);
            Assert.Equal(("练习项目: 曲线行驶", true), (Box.title, Box.isPass));
        }

        [Fact]
        public void CurvePractice_OnlyStopsOfTwoSecondsCostFive_FirstLinePushOnly()
        {
            Stores(ExamArea.CurveDriving, CheckMode.Free, Mode.Teach);
            CurveCourse();
            var pushes = Said("PushDeathLine");
            Enter();

            // Only the 2.1 s stop costs 5, which is the first line of the box.
            ShortStopFreeLongStopCostsFive();
            Fire("PushCurveLine", "FL");
            Fire("PushCurveLine", "FR");
            Drive(0, 30);
            Gate();

            // In practice the first push's PushDeathLine data is the free mode's name; in the exam
            // test it is GenerallyCheck.
            Assert.Equal(new[] { "CurveDrivingFreeMode" }, pushes);
            Assert.Equal(new[] { "中途停车,扣五分", "汽车压到实线,扣一百分" }, Box.strs);
            Assert.False(Box.isPass);
        }

        // ---- RightAngleTurnFreeMode ----

        [Fact]
        public void RightAngleTeaching_SignalOn_LinesCameraAndHandleFollowTheTurn_PassBox()
        {
            Stores(ExamArea.RightAngleTurn, CheckMode.Teach, Mode.Teach);
            var dialogs = Said("OpenGuidDialog");
            var handle = Said("OpenOrCloseLeftHandle");
            RightAngleCourse();
            // Teaching runs this area in RightAngleTurnFreeMode, whereas the exam check used
            // GenerallyCheck.
            Assert.IsType<RightAngleTurnFreeMode>(AreaManager.Instance.Subject2Base);
            Light();

            RightAngleTurn();

            // (向右调整方向盘 is not among them: Init's GetData starts the blink that says it before the teaching flag is set.)
            Assert.Equal(new[] { "左转", "回正" }, dialogs.Except(new[] { "向右调整方向盘" }));
            // Teaching opens and closes the Subject2Subject3 camera instead of Top.
            Assert.Equal(new[] { (true, EBorderCamType.Subject2Subject3), (false, EBorderCamType.Subject2Subject3) }, Cameras());
            // The left handle is opened once and then closed.
            Assert.Equal(new[] { "True", "False" }, handle);
            Assert.Equal(("练习项目: 直角转弯", true), (Box.title, Box.isPass));
            Assert.Empty(Box.strs);
        }

        [Fact]
        public void RightAnglePractice_NoSignalCostsTenOnce_StopIsMidway_NoBox()
        {
            Stores(ExamArea.RightAngleTurn, CheckMode.Free, Mode.Teach);
            var messages = Said("ShowMessage");
            RightAngleCourse();
            // Steering with no signal costs ten at once, so the score is 90 before any stop.
            EventManager.FireEvent("SteerChange", new EventSteerData { steerInput = -200 });
            Assert.Equal(90, Score);
            Park(true);
            Park(false);

            RightAngleTurn();

            Assert.Single(Events("StopMidway"));
            // The trailing null is a ShowMessage fired with null data.
            Assert.Equal(new[] { "未打转向灯,扣十分", "中途停车,扣一百分", null }, messages);
            // A practice with a midway stop ends without a box.
            Assert.Empty(Events("PracticeEndMessageBox"));
        }

        [Fact]
        public void RightAngleTurn_EightyAtTheEnd_IsAPass()
        {
            Stores(ExamArea.RightAngleTurn, CheckMode.Teach, Mode.Teach);
            RightAngleCourse();
            // 10 by hand; with the signal never fired, the total is 80 at the end, still a pass.
            ExamBase.Instance.ReduceScore("中途停车,扣十分", 10);

            RightAngleTurn();

            Assert.Equal((80, true), (Score, Box.isPass));
        }

        [Fact]
        public void LeftBeforeTheLine_TheLineStaysHidden()
        {
            Stores(ExamArea.RightAngleTurn, CheckMode.Teach, Mode.Teach);
            var line = RightAngleCourse().rightLine.gameObject;
            // The car leaves right after entering, before reaching the line.
            Gate();

            // For ninety frames after leaving, the right line must stay inactive every single
            // frame.
            Assert.All(Enumerable.Range(0, 90), _ => { Frames(1); Assert.False(line.activeSelf); });
        }

        // ---- SeveralRampsFreeMode ----

        /// <summary>
        /// The stop line 1.8 before the bumper at the stop pose (0, 15), a StopLine box under the bumper there (tagged
        /// stopTag), a BorderLine box gap behind the right front wheel. Enters.
        /// </summary>
        private RampsMessageData RampCourse(string stopTag = null, float gap = 0.3f)
        {
            var d = Scene<RampsMessageData>();
            (d.borderLine, d.stopLine) = (Mark("border", 2, 15), Mark("stop", 0, 19));
            // The StopLine box at z 17.2 lies under the bumper at the stop pose, because the stop
            // mark at z 19 is 1.8 ahead of it. Its tag decides the near-line rule.
            Subject2Scene.Box("stopLine", "StopLine", new Vector3(0, -1, 17.2f), new Vector3(6, 0.2f, 1), _root, stopTag);
            // With gap 0.3 the centre is 16.3 - 0.3 - 0.25 = 15.75 and the depth is 0.5, so its
            // near face is at 16.0, 0.3 behind the wheel line at 16.3.
            Subject2Scene.Box("edge", "BorderLine", new Vector3(0.8f, 0, 16.3f - gap - 0.25f), new Vector3(1, 1, 0.5f), _root);
            Enter();
            return d;
        }

        [Fact]
        public void RampTeaching_StopAtTheLine_SignalHeld_PassBox()
        {
            Stores(ExamArea.SeveralRamps, CheckMode.Teach, Mode.Teach);
            var dialogs = Said("OpenGuidDialog");
            var hints = Said("HighLightHintLine");
            RampCourse();
            // Inside the ramp area the idle speed is 50, and it is back to 5 after leaving.
            Assert.Equal(50, _car.idleSpeed);

            Drive(0, 15);
            // Ten frames at the stop pose before stopping let the stop line poll open the left
            // camera.
            Frames(10);
            Park(true);
            Frames(40);
            Light();
            Seconds(4);
            Park(false);
            Drive(0, 30);
            Gate();

            Assert.Equal(new[] { "观察左后视镜", "起步" }, dialogs.Except(new[] { "向右调整方向盘" }));
            // The left camera opens once and is closed twice.
            Assert.Equal(new[] { (true, EBorderCamType.Left), (false, EBorderCamType.Left), (false, EBorderCamType.Left) }, Cameras());
            Assert.Equal(new[] { "True", "False", "False" }, hints);
            Assert.Equal((5f, "练习项目: 坡道起步", true), (_car.idleSpeed, Box.title, Box.isPass));
            Assert.Empty(Box.strs);
        }

        [Fact]
        public void RampRules_NearLineAndWideGap_RollBackOnce_LaterStopMidway_NoSignal()
        {
            Stores(ExamArea.SeveralRamps, CheckMode.Exam, Mode.Teach);
            // The NearStopLine tag and a 0.5 gap each cost ten when the car stops, hence 80.
            RampCourse("NearStopLine", 0.5f);
            Drive(0, 15);
            Frames(10);
            Park(true);
            Assert.Equal(80, Score);
            // Rolling back 0.1 and then 0.02 to z 14.88 costs ten only once, giving 70.
            Drive(0, 14.9f, 2);
            Drive(0, 14.88f, 2);
            Assert.Equal(70, Score);
            // At z 14.5 the rollback reaches 0.5, which is over 0.3 and costs 100.
            Drive(0, 14.5f, 4);
            Frames(40);
            Park(false);
            // Moving off with no signal, then stopping again at z 16, gives the last two messages.
            Drive(0, 16);
            Park(true);

            Assert.Equal(new[]
            {
                "前保险杠距离停车线前后不超过50厘米,扣十分", "右前轮距边缘线30厘米以上,扣十分", "车辆向后溜车,扣十分",
                "车辆向后溜车超过30厘米,扣一百分", "起步未打左转向灯,扣十分", "中途停车,扣一百分"
            }, ScoreManager.Instance.Messages);
        }

        [Fact]
        public void StopLineMissingAtFirst_PollSkipsThosePasses_ThenFindsTheLine()
        {
            Stores(ExamArea.SeveralRamps, CheckMode.Teach, Mode.Teach);
            var d = RampCourse();
            var stopLine = d.stopLine;
            // While stopLine is null for these twenty frames, no camera event may be raised.
            d.stopLine = null;
            Drive(0, 12, 20);

            d.stopLine = stopLine;
            Drive(0, 15, 20);

            // Once the line is restored, the camera opens once.
            Assert.Equal(new[] { (true, EBorderCamType.Left) }, Cameras());
        }

        [Fact]
        public void LeftBeforeTheStopLine_TheLinesStayHidden()
        {
            Stores(ExamArea.SeveralRamps, CheckMode.Teach, Mode.Teach);
            var d = RampCourse();
            Drive(0, 10);
            Gate();

            // For ninety frames after leaving, the border line stays inactive.
            Assert.All(Enumerable.Range(0, 90), _ => { Frames(1); Assert.False(d.borderLine.gameObject.activeSelf); });
        }

        [Fact]
        public void AreaBehindWithoutRampData_NothingPolled()
        {
            Stores(ExamArea.SeveralRamps, CheckMode.Teach, Mode.Teach);
            // The wrong data type means nothing is polled and no exception is logged.
            Scene<ReversingData>();
            Enter();
            Drive(0, 15, 20);

            Assert.DoesNotContain("Exception", Logged);
        }

        [Fact]
        public void NoRampAreaBehind_DeductedAndNothingPolled_LeavingWithoutAStopDeducted()
        {
            Stores(ExamArea.SeveralRamps, CheckMode.Teach, Mode.Teach);
            Object.Destroy(Scene<RampsMessageData>().gameObject);
            Enter();
            // No highlighting is started on entering without ramp data.
            Assert.False(HotFix_Project.Subject2.Game.Controller.SignController.Instance.IsHighLighting);
            Drive(0, 30, 60);
            Gate();

            // The route deduction on entering, then the one for leaving without a stop at the
            // line.
            Assert.Equal(new[] { "未按照规定的路线行驶,扣一百分", "未定点停车,扣一百分" }, Box.strs);
            Assert.False(Box.isPass);
        }
    }
}
