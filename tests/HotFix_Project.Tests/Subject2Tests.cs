/*
 * Tests the 科目二 course logic by creating its ScoreManager, AreaManager and line and sign
 * controllers by type name, driving them with fired events and simulated time, and checking the
 * recorded events, the score state and the scene objects. Course builds every scene in a fixed
 * order: it sets the exam stores first, then lays out the Points and the countdown text, places
 * the car, creates and Inits the managers and any named controllers, registers listeners, and
 * fires ReadyToStart last. After that, Pass simulates the car entering or leaving an area, Stop
 * reports a stop and a restart, and Line, Light and Drive add line geometry, signals and car
 * positions. Shown, LastBox and Trail read back what was recorded, in firing order.
 */
using System.Linq;
using HotFix_Project.Subject2.Game.Area;
using HotFix_Project.Subject2.Game.Controller;
using HotFix_Project.Subject2.Manager;
using Ixdelin.Bridge;
using Ixdelin.Component;
using Ixdelin.Controller;
using Ixdelin.Entity;
using Ixdelin.Event;
using Ixdelin.ExamManager;
using Ixdelin.Playback;
using Ixdelin.Util;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace HotFix_Project.Tests
{
    /// <summary>
    /// 科目二: score keeping, the area flow, line triggers, hint lines and sign, the exam end.
    /// </summary>
    public class Subject2Tests : WorldTest
    {
        /// <summary>
        /// Every Create call builds its type name from this prefix, so the string must match the
        /// namespaces of the created types exactly.
        /// </summary>
        private const string Ns = "HotFix_Project.Subject2.";
        /// <summary>
        /// Set by Course; the ramp tests also add a BoxCollider to it and move it through Drive.
        /// </summary>
        private RCC_CarControllerV3 car;
        private ScoreManager score;
        private AreaManager areas;
        /// <summary>
        /// The Text under the object tagged countDown; the countdown assertions read its text and
        /// whether its object is active.
        /// </summary>
        private Text countDown;

        // A course as the Subject2 scene starts it: the stores, Points (Reversing at the origin, SideParking at x 50),
        // the car, ScoreManager, AreaManager and the named controllers Init'ed, then ReadyToStart.
        private void Course(CheckMode check, ExamArea area = ExamArea.Reversing, params string[] controllers)
        {
            // The stores are set before anything is created, so Init and ReadyToStart see the
            // chosen check mode, mode and area.
            ExamStore.check = check;
            ExamStore.mode = Mode.Exam;
            ExamStore.area = area;
            // The Points children give the start positions. With check Exam the car is placed at
            // Reversing (the origin) even when SideParking is chosen; with check Free it goes to
            // SideParking at (50, 0, 0).
            var points = new GameObject("Points") { tag = "Points" }.transform;
            Subject2Scene.Child(points, "Reversing", Vector3.zero);
            Subject2Scene.Child(points, "SideParking", new Vector3(50, 0, 0));
            var text = Subject2Scene.Child(new GameObject("countDown") { tag = "countDown" }.transform, "text", Vector3.zero);
            countDown = text.gameObject.AddComponent<Text>();
            // The car starts at (9, 0, 9), away from both points, so a placement made by
            // ReadyToStart shows up as a move.
            car = Subject2Scene.Car(new Vector3(9, 0, 9));
            // The casts require Create to return exactly these types; the tests then read Score,
            // Messages, ExamArea and Subject2Base straight from them.
            score = (ScoreManager)Create(Ns + "Manager.ScoreManager");
            areas = (AreaManager)Create(Ns + "Game.Area.AreaManager");
            Call(score, "Init");
            Call(areas, "Init");
            // Controllers are Init'ed after both managers and before ReadyToStart, so they also
            // get the car's start.
            foreach (var c in controllers)
            {
                Call(Create(Ns + "Game.Controller." + c), "Init");
            }
            // Listening starts before ReadyToStart, so any of these events it raises are recorded
            // too.
            Listen("ShowMessage", "ExamMessageBox", "ExamAreaChange", "AbsoultStopCar", "KillEngine");
            Fire("ReadyToStart", car);
        }

        // The car's trigger leaves an Area collider: its AreaChange fires EnterExamArea (enter, or leave the active area).
        private static void Pass(ExamArea area)
        {
            // Each call adds a new gate at x 100. That keeps it away from the car at the origin
            // and from the area-poll boxes at z 3. The gates are never destroyed.
            var gate = Subject2Scene.Box("gate", "Area", new Vector3(100, 0, 0), Vector3.one, null, "Area").gameObject.AddComponent<AreaChange>();
            gate.examArea = area;
            // The gate passes its own object as the collider that left. SingleArea shows that an
            // object without this setup, such as "road", changes nothing.
            gate.OnTriggerExit(gate.gameObject, gate);
        }

        private string[] Shown()
        {
            // ShowMessage payloads in firing order; the message assertions compare whole arrays,
            // so both order and count matter.
            return Events("ShowMessage").Select(e => (string)e.data).ToArray();
        }

        private ExamMessageEventData LastBox()
        {
            // Last throws if no ExamMessageBox was recorded, so a test fails here when no box was
            // shown.
            return (ExamMessageEventData)Events("ExamMessageBox").Last();
        }

        private string Trail(params string[] names)
        {
            // Builds "name:payload" pairs joined by spaces, for the listed event names only and in
            // firing order. A null event gives "name:" with nothing after the colon.
            return string.Join(" ", Fired.Where(f => names.Contains(f.name)).Select(f => f.name + ":" + f.data?.data));
        }

        private static void Stop(bool onLine)
        {
            // The line state is pushed before the stop is reported. The ParkingOrRunning
            // true-then-false pair is one stop followed by a restart, and the Reversing tests
            // count each pair as one stop.
            Fire("PushBorderLine", onLine);
            Fire("ParkingOrRunning", true);
            Fire("ParkingOrRunning", false);
        }

        // A BorderLine box 2 wide, 0.1 deep, centred at (x, 0, z).
        private static Transform Line(float x, float z)
        {
            // The Reversing tests place it at z -0.5, under the car at the origin, and at (-0.8,
            // 0.75), beside the left front wheel.
            return Subject2Scene.Box("line", "BorderLine", new Vector3(x, 0, z), new Vector3(2, 1, 0.1f));
        }

        private static void Light(CarTurnLight light)
        {
            Fire("ChangeLightStatus", new LightData { light = light });
        }

        private void Drive(float z)
        {
            // Only z changes. The single frame lets the per-frame ramp checks see the new position
            // before the next step.
            car.transform.position = new Vector3(0, 0, z);
            Frames(1);
        }

        // A ramp: the stop line under the bumper of a car at the origin (tagged NearStopLine if near), the right edge
        // line gap behind its right front wheel, the ramp's data area behind; the car comes forward and enters at z -3.
        private void Ramp(bool near, float gap)
        {
            // Here the car's collider is 1.8 wide and 3 long, so at the origin its bumper sits at
            // z 1.5, just behind the stop line centred at z 2.2.
            Course(CheckMode.Exam);
            car.gameObject.AddComponent<BoxCollider>().size = new Vector3(1.8f, 1, 3);
            var stopLine = Subject2Scene.Box("stopLine", "StopLine", new Vector3(0, -0.5f, 2.2f), new Vector3(4, 0.2f, 0.5f), null, near ? "NearStopLine" : null);
            Subject2Scene.Box("ramp", "Area", new Vector3(0, 0, -8), new Vector3(4, 1, 1)).gameObject.AddComponent<RampsMessageData>().stopLine = stopLine;
            // The edge line sits at x 0.8, on the right side. With gap 0.3 its centre is at z
            // 0.95; with gap 1 it is at z 0.25, which is what costs 10 in the near-line test.
            Subject2Scene.Box("edge", "BorderLine", new Vector3(0.8f, 0, 1.25f - gap), new Vector3(0.5f, 1, 0.1f));
            // Two positions are recorded before entry, and the car enters at z -3. The roll-back
            // test measures from z -3: at -3.1 it costs 10, and at -3.35 (more than 0.3 back) it
            // costs 100.
            Drive(-4);
            Drive(-3);
            Pass(ExamArea.SeveralRamps);
        }

        [Fact]
        public void ReduceScoreThenDeathLine_ClampsAtZeroAndLogsInExam()
        {
            // ReduceScore takes 10 from 100, giving 90. The death line then costs 100, and the
            // score stops at 0 instead of going to -10.
            Course(CheckMode.Exam);
            Fire("ReduceScore", 10);
            Assert.Equal(90, score.Score);
            Fire("PushDeathLine", "FL");
            Assert.Equal(0, score.Score);
            Assert.Equal(new[] { "汽车压到实线,扣一百分" }, score.Messages);
            Assert.Contains("扣除0", Logged);
        }

        [Fact]
        public void LineKeysCountOnceUntilResetUIState_CutLineAndStopNeedAnArea_CurveStopCostsFive()
        {
            // Check Free with CurveDriving chosen: the cut line and StopMidway before any area is
            // entered leave the score at 100.
            Course(CheckMode.Free, ExamArea.CurveDriving);
            Fire("PushCutLine", "RL");
            Fire("StopMidway");
            Assert.Equal(100, score.Score);
            Pass(ExamArea.CurveDriving);
            // Inside CurveDriving a midway stop costs 5 (100 to 95), and a cut line under FL then
            // takes the rest, down to 0.
            Fire("StopMidway");
            Assert.Equal(95, score.Score);
            Fire("PushCutLine", "FL");
            Assert.Equal(0, score.Score);
            // ResetState brings the score back to 100, but the FL key is still remembered, so both
            // line events are ignored. Only ResetUIState clears the keys and lets the death line
            // under FL count again.
            score.ResetState();
            Fire("PushDeathLine", "FL");
            Fire("PushCutLine", "FL");
            Assert.Equal(100, score.Score);
            Fire("ResetUIState");
            Fire("PushDeathLine", "FL");
            Assert.Equal(0, score.Score);
            // Null and empty messages are not stored; Messages ends with the single 100-point
            // text.
            Fire("ShowMessage", null);
            Fire("ShowMessage", "");
            Fire("ShowMessage", "汽车压到实线,扣一百分");
            Assert.Equal(new[] { "汽车压到实线,扣一百分" }, score.Messages);
        }

        [Fact]
        public void BelowEighty_EndsTheExamOnlyInPlaybackModeOutsideAReplay()
        {
            Course(CheckMode.Exam);
            Listen("ExamEnd");
            // First the deduction is made in check Free, taking the score from 100 to 70. Then,
            // while PlaybackManager reports a playback state, a further deduction neither ends the
            // exam nor writes the deduction log.
            ExamStore.check = CheckMode.Free;
            Fire("ReduceScore", 30);
            ExamStore.mode = Mode.Playback;
            PlaybackManager.instance.isPlaybackState = true;
            Fire("ReduceScore", 1);
            Assert.Empty(Events("ExamEnd"));
            Assert.DoesNotContain("扣除", Logged);
            PlaybackManager.instance.isPlaybackState = false;
            // After the playback state ends and check is Exam, one more point takes the score
            // further below 80. One ExamEnd follows, and the subject2 time reads 2 seconds.
            ExamStore.check = CheckMode.Exam;
            Seconds(2);
            Fire("ReduceScore", 1);
            Seconds(2);
            Assert.Single(Events("ExamEnd"));
            Assert.Contains("考试结束", Logged);
            Assert.Equal("2秒", TimeUtils.GetTimeUseS("subject2"));
        }

        [Fact]
        public void CompositeCourse_FiveAreasFinishedEndInTheOverallBox()
        {
            // SideParking is chosen, but in a check-Exam course the car is still placed at the
            // origin.
            Course(CheckMode.Exam, ExamArea.SideParking);
            Assert.Equal(Vector3.zero, car.transform.position);
            var order = new[] { ExamArea.Reversing, ExamArea.SideParking, ExamArea.CurveDriving, ExamArea.RightAngleTurn, ExamArea.SeveralRamps };
            foreach (var area in order)
            {
                // The first Pass enters the area and the second leaves it, so each area is active
                // only in between; no KillEngine may fire while the course runs.
                Pass(area);
                Assert.Equal(area, areas.ExamArea);
                Assert.Empty(Events("KillEngine"));
                Pass(area);
            }
            // A sixth Pass, once all five areas are done, adds no ExamAreaChange: the trail holds
            // exactly five enter/None pairs. One second later a single KillEngine and the overall
            // failure box follow.
            Pass(ExamArea.Reversing);
            Seconds(1);
            Assert.Equal(string.Join(" ", order.Select(a => "ExamAreaChange:" + a + " ExamAreaChange:None")), Trail("ExamAreaChange"));
            Assert.Single(Events("KillEngine"));
            var box = LastBox();
            Assert.Equal(("考试失败", "科目二", false, "考试时间:0秒"), (box.head, box.title, box.isPass, box.time));
            // The box lists the same messages as the ScoreManager, including the 100-point
            // wrong-route deduction.
            Assert.Equal(score.Messages, box.content);
            Assert.Contains("未按照规定的路线行驶,扣一百分", box.content);
        }

        [Fact]
        public void CompositeCourse_EightyPasses_ResetRestartsTheTimerAndThePoll()
        {
            Course(CheckMode.Exam);
            Listen("PracticeEndMessageBox");
            // CurveDriving is entered last and left active. Each of the five areas takes one
            // second, so the finished box reports 5 seconds.
            foreach (var area in new[] { ExamArea.Reversing, ExamArea.SideParking, ExamArea.RightAngleTurn, ExamArea.SeveralRamps, ExamArea.CurveDriving })
            {
                Pass(area);
                Seconds(1);
                if (area != ExamArea.CurveDriving)
                {
                    Pass(area);
                }
            }
            // Reset to 100 and then 20 taken leaves exactly 80, and leaving CurveDriving with 80
            // still produces a passing PracticeEndMessageBox.
            score.ResetState();
            Fire("ReduceScore", 20);
            Pass(ExamArea.CurveDriving);
            var box = (ExamMessageEventData)Events("PracticeEndMessageBox").Single();
            Assert.Equal(("考试完成", true, "考试时间:5秒"), (box.head, box.isPass, box.time));

            // A Reversing gate on the Area layer at z 3, with a hidden "Area" sibling, lets the
            // restarted area poll find it and show that sibling.
            var parent = new GameObject("reversingArea").transform;
            Subject2Scene.Box("gate", "Area", new Vector3(0, 0, 3), Vector3.one, parent).gameObject.AddComponent<AreaChange>().examArea = ExamArea.Reversing;
            var blink = Subject2Scene.Child(parent, "Area", Vector3.zero).gameObject;
            blink.SetActive(false);
            // ResetEvnt on the box restarts the timer from zero: two seconds later it reads 2, and
            // the poll has shown the sibling.
            box.ResetEvnt();
            Seconds(2);
            Assert.Equal("2秒", TimeUtils.GetTimeUseS("subject2"));
            Assert.True(blink.activeSelf);
        }

        [Fact]
        public void AreaPoll_KeepsPollingPastAnAreaLayerHitWithoutAreaChange_AndBlinksEachAreaOnce()
        {
            Course(CheckMode.Exam);
            // An Area-layer box at z 3 without AreaChange is hit for half a second. The poll has
            // to carry on past it, because the real gate added after it is still found.
            var bare = Subject2Scene.Box("bare", "Area", new Vector3(0, 0, 3), Vector3.one);
            Seconds(0.5f);
            Object.Destroy(bare.gameObject);
            var parent = new GameObject("reversingArea").transform;
            Subject2Scene.Box("gate", "Area", new Vector3(0, 0, 3), Vector3.one, parent).gameObject.AddComponent<AreaChange>().examArea = ExamArea.Reversing;
            var blink = Subject2Scene.Child(parent, "Area", Vector3.zero).gameObject;
            blink.SetActive(false);
            int shown = 0;
            // Counts the frames, out of 360, in which the sibling is visible. It must be shown for
            // 60 to 80 of them and be hidden again at the end.
            for (int i = 0; i < 360; i++)
            {
                Frames(1);
                shown += blink.activeSelf ? 1 : 0;
            }
            Assert.InRange(shown, 60, 80);
            Assert.False(blink.activeSelf);
        }

        // A single-area exam from the menu: check Free, mode Exam, the chosen area SideParking.
        [Fact]
        public void SingleArea_PlacedAtItsPoint_WrongAreaReplayAndOtherTagsIgnored_EnterThenLeave()
        {
            Course(CheckMode.Free, ExamArea.SideParking);
            // Check Free uses the chosen area's point, which is (50, 0, 0).
            Assert.Equal(new Vector3(50, 0, 0), car.transform.position);
            // None of these three causes an area change: a different area, a pass during a replay,
            // and an exit by an object that is not the gate.
            Pass(ExamArea.Reversing);
            ReplayStore.IsReplay = true;
            Pass(ExamArea.SideParking);
            ReplayStore.IsReplay = false;
            var gate = new GameObject("gate").AddComponent<AreaChange>();
            gate.examArea = ExamArea.SideParking;
            gate.OnTriggerExit(new GameObject("road"), gate);
            Assert.Empty(Events("ExamAreaChange"));
            // The 50 taken before entry is undone: entering SideParking creates a SideParkingExam
            // and the score reads 100 again.
            Fire("ReduceScore", 50);
            Pass(ExamArea.SideParking);
            Assert.Equal("SideParkingExam", areas.Subject2Base.GetType().Name);
            Assert.Equal(100, score.Score);
            Seconds(2);
            Pass(ExamArea.SideParking);
            Seconds(2);
            // Leaving clears Subject2Base. The SideParking timer covers only the two seconds spent
            // in the area.
            Assert.Null(areas.Subject2Base);
            Assert.Equal("ExamAreaChange:SideParking ExamAreaChange:None", Trail("ExamAreaChange"));
            Assert.Equal("2秒", TimeUtils.GetTimeUseS("SideParking"));
            // Going back to the previous scene writes the log line asserted below.
            Fire("BackToPreviousScene");
            Assert.Contains("已清空", Logged);
        }

        [Fact]
        public void DeathLineUnderAWheel_DeductsThroughScoreManager_RepeatedKeyIgnored()
        {
            Course(CheckMode.Free);
            Pass(ExamArea.Reversing);
            var lines = Create(Ns + "Game.Controller.LineTriggerController");
            var line = new GameObject("rightLine") { tag = "DeathLine" };
            // The same wheel and line key sent twice give one 100-point deduction and one message.
            Call(lines, "OnTriggerEnter", car.FrontLeftWheelTransform.gameObject, line);
            Call(lines, "OnTriggerEnter", car.FrontLeftWheelTransform.gameObject, line);
            Assert.Equal(0, score.Score);
            Assert.Equal(new[] { "汽车压到实线,扣一百分" }, Shown());
        }

        [Fact]
        public void EachTagAndLayer_GivesItsEventPerArea()
        {
            Course(CheckMode.Exam);
            Listen("PushDeathLine", "PushCurveLine", "PushCutLine", "PushBorderLine", "CarBodyOutOfLine");
            var lines = Create(Ns + "Game.Controller.LineTriggerController");
            var wheel = car.FrontLeftWheelTransform.gameObject;
            var death = new GameObject("rightLine") { tag = "DeathLine" };
            var border = new GameObject("edge") { layer = LayerMask.NameToLayer("BorderLine") };
            var push = new GameObject("push") { tag = "PushLine" };
            void Touch()
            {
                Call(lines, "OnTriggerEnter", wheel, death);
                Call(lines, "OnTriggerEnter", wheel, border);
                Call(lines, "OnLineTrigger", death);
            }
            // This Touch comes before any area is entered, and it adds nothing to the trail.
            Touch();
            // Outside the areas below, a CutLine under a wheel gives PushCutLine with the wheel
            // key. A PushLine trigger gives PushBorderLine true on entry and false on exit.
            Call(lines, "OnTriggerEnter", wheel, new GameObject("cut") { tag = "CutLine" });
            Call(lines, "OnLineTrigger", push);
            Call(lines, "OnLineTriggerExit", push);
            // The areas map the same three touches to different events. SideParking gives a death
            // line under FL and CarBodyOutOfLine with the line's name. CurveDriving gives a curve
            // line under FL and a GenerallyCheck death line. SeveralRamps gives two death lines
            // under FL.
            foreach (var area in new[] { ExamArea.SideParking, ExamArea.CurveDriving, ExamArea.SeveralRamps })
            {
                Pass(area);
                Touch();
                Pass(area);
            }
            Assert.Equal("PushCutLine:FL PushBorderLine:True PushBorderLine:False "
                + "PushDeathLine:FL CarBodyOutOfLine:rightLine "
                + "PushCurveLine:FL PushDeathLine:GenerallyCheck "
                + "PushDeathLine:FL PushDeathLine:FL",
                Trail("PushDeathLine", "PushCurveLine", "PushCutLine", "PushBorderLine", "CarBodyOutOfLine"));
        }

        [Fact]
        public void Sign_MovesToTheNamedPoint()
        {
            // SignController is Init'ed inside Course, so it already has the car from
            // ReadyToStart.
            Course(CheckMode.Free, ExamArea.Reversing, "SignController");
            var sign = HotFix_Project.Base.Singleton<SignController>.Instance;
            car.sign.SetActive(false);
            // Moving to a known point shows the sign at that point's local position, here (0.62,
            // 0.084, 2), and turns highlighting on.
            sign.Move("RightPoint");
            Assert.True(car.sign.activeSelf);
            Assert.Equal(new Vector3(0.62f, 0.084f, 2f), car.sign.transform.localPosition);
            Assert.True(sign.IsHighLighting);
        }

        [Fact]
        public void Sign_UnknownNameChangesNothing_CloseHides_AndIsSafeBeforeReadyToStart()
        {
            // This controller is created and Init'ed before any course exists. Calling Close now
            // must not throw, even though there is no car yet.
            var early = (SignController)Create(Ns + "Game.Controller.SignController");
            Call(early, "Init");
            early.Close();
            Course(CheckMode.Free);
            car.sign.SetActive(false);
            // An unknown point name leaves the sign hidden and highlighting off. Close after a
            // valid Move hides it again and clears the flag.
            early.Move("Nope");
            Assert.False(car.sign.activeSelf || early.IsHighLighting);
            early.Move("SteerPoint");
            early.Close();
            Assert.False(car.sign.activeSelf || early.IsHighLighting);
        }

        [Fact]
        public void HintAndBorderHintLines_TrueOnlyFlags_FalseHides()
        {
            HintLineBridge.target = new GameObject("hint").transform;
            BorderHintBridge.target = new GameObject("border").transform;
            // The same steps run for the hint-line and border-hint controllers, each with a line
            // child under its bridge target.
            foreach (var (kind, name, parent) in new[] { ("HintLine", "HintLine", HintLineBridge.target), ("BorderLine", "BorderHintLine", BorderHintBridge.target) })
            {
                var line = Subject2Scene.Child(parent, "line", Vector3.zero).gameObject;
                // dynamic lets IsHighLighting and SetLineActive be reached without naming the
                // controller types.
                dynamic controller = Create(Ns + "Game.Controller." + kind + "Controller");
                Call(controller, "Init");
                // The child is created before Init, so Init is what hides it.
                Assert.False(line.activeSelf);
                // A true highlight only sets the flag and leaves the line hidden. A false one
                // hides the line even after SetLineActive(true) and clears the flag.
                Fire("HighLight" + name, true);
                Assert.True(controller.IsHighLighting);
                Assert.False(line.activeSelf);
                controller.SetLineActive(true);
                Fire("HighLight" + name, false);
                Assert.False(controller.IsHighLighting || line.activeSelf);
            }
        }

        [Fact]
        public void ExamEnd_ShowsTheFailureBox_TearsDownOnce_AndResetRestarts()
        {
            Course(CheckMode.Exam, ExamArea.Reversing, "ExamEndController");
            Listen("ResetUIState");
            Pass(ExamArea.Reversing);
            Fire("ExamEnd");
            // pass is set to true before the frame, so the false read after it was written by the
            // end handling.
            Playback_Settings.Instance.pass = true;
            Frames(1);
            Assert.True(score.isFinish);
            Assert.Null(areas.Subject2Base);
            Assert.Equal(ExamArea.None, areas.ExamArea);
            var box = (ExamMessageEventData)Events("ExamMessageBox")[0];
            // Two boxes are shown: the active Reversing area's box and the overall box, which is
            // read from index 0.
            Assert.Equal(new[] { "科目二", "倒车入库" }, Events("ExamMessageBox").Cast<ExamMessageEventData>().Select(b => b.title));
            Assert.Equal(("考试失败", "科目二", false, "考试时间:0秒"), (box.head, box.title, box.isPass, box.time));
            Assert.Equal(new[] { "未按照规定的路线行驶,扣一百分" }, box.content);
            Assert.False(Playback_Settings.Instance.pass);
            // A second ExamEnd after the finish only logs. It does not clear SideParking, which
            // was entered afterwards, though each ExamEnd still gives one KillEngine, two in all.
            Pass(ExamArea.SideParking);
            Fire("ExamEnd");
            Assert.Contains("isfinishTrue", Logged);
            Assert.Equal(ExamArea.SideParking, areas.ExamArea);
            Assert.Equal(2, Events("KillEngine").Count);
            // The car is moved off the start so the reset's return to the origin can be seen.
            car.transform.position = Vector3.one;
            box.ResetEvnt();
            Assert.Equal((100, false, 0), (score.Score, score.isFinish, score.Messages.Count));
            Assert.Equal(Vector3.zero, car.transform.position);
            Assert.Single(Events("ResetUIState"));
        }

        [Fact]
        public void Reversing_FourCountedStops_PassBox()
        {
            Course(CheckMode.Exam);
            Listen("PlayBackRec");
            // The line at z -0.5 lies under the car at the origin, so stops reported off the line
            // still find a line behind the wheels.
            Line(0, -0.5f);
            Pass(ExamArea.Reversing);
            Stop(true);
            // After the first counted stop the countdown text shows 209 seconds.
            Assert.Equal("倒计时:209秒", countDown.text);
            Stop(false);
            Stop(true);
            Stop(false);
            // Four counted stops and then leaving give a passing 100 box with no messages. The
            // countdown is hidden and PlayBackRec is sent once, with false.
            Pass(ExamArea.Reversing);
            Frames(1);
            var box = LastBox();
            Assert.Equal(("考试完成", "倒车入库", 100, true, "0秒"), (box.head, box.title, box.score, box.isPass, box.currentTime));
            Assert.Empty(box.content);
            Assert.False(countDown.gameObject.activeSelf);
            Assert.Equal("PlayBackRec:False", Trail("PlayBackRec"));
            Assert.True(Playback_Settings.Instance.pass);
            // Even 211 seconds later the score is still 100, so the finished area's countdown
            // costs nothing.
            Seconds(211, 1);
            Assert.Equal(100, score.Score);
        }

        [Fact]
        public void Reversing_StopsOffTheLineOrOutOfTheBayRollBackOrCost100_CountdownRunsOut()
        {
            Course(CheckMode.Exam);
            Pass(ExamArea.Reversing);
            // The only message at this point is the midway-stop one, so the uncounted stop still
            // costs 100.
            Stop(false); // odd, off the line: not counted
            Assert.Single(Shown());
            Stop(true); // 1
            Stop(false); // even, no line behind any wheel: not counted
            var rearOnly = Line(0, -5.5f);
            Stop(false); // 2, a line behind the rear wheels only: not in the bay
            Object.Destroy(rearOnly.gameObject);
            Stop(true); // 3
            Line(-0.8f, 0.75f);
            Stop(false); // 4, the left front wheel 0.5 from the line
            // After 211 seconds the countdown has reached 0 and adds the time-limit deduction. The
            // five messages below come in the order they were raised.
            Seconds(211, 0.5f);
            Assert.Equal("倒计时:0秒", countDown.text);
            Pass(ExamArea.Reversing);
            Frames(1);
            Assert.Equal(new[] { "中途停车,扣一百分", "中途停车,扣一百分", "未完全停入车库,扣一百分", "未完全停入车库,扣一百分", "在规定时间内未完成,扣一百分" }, Shown());
            Assert.Equal(("考试失败", 0), (LastBox().head, LastBox().score));
        }

        [Fact]
        public void SideParking_StopOnTheLine_ReverseIn_SignalledPullOut_PassBox()
        {
            Course(CheckMode.Exam);
            // The line at (-0.8, -3) is behind the car, so the final stop off the line still
            // counts as inside the bay.
            Line(-0.8f, -3);
            Pass(ExamArea.SideParking);
            Fire("PushBorderLine", true);
            Fire("ParkingOrRunning", true);
            // Reverse is selected with the right signal on before the car moves off; the countdown
            // then shows 89 seconds.
            Fire("CurrentGearChange", -1);
            Light(CarTurnLight.Right);
            Fire("ParkingOrRunning", false);
            Assert.Equal("倒计时:89秒", countDown.text);
            Fire("PushBorderLine", false);
            Fire("ParkingOrRunning", true);
            // The left signal is held for 3.5 seconds before forward gear is selected and the car
            // pulls out, so no signal deduction is made.
            Light(CarTurnLight.Left);
            Seconds(3.5f);
            Fire("CurrentGearChange", 1);
            Fire("ParkingOrRunning", false);
            Pass(ExamArea.SideParking);
            Frames(1);
            var box = LastBox();
            Assert.Equal(("考试完成", "侧方停车", 100, true), (box.head, box.title, box.score, box.isPass));
            Assert.Empty(Shown());
            Assert.False(countDown.gameObject.activeSelf);
        }

        [Fact]
        public void SideParking_StopBeforeTheLine_ReversingUnsignalled_NotInTheBay_ThirdStop_Countdown()
        {
            Course(CheckMode.Exam);
            Pass(ExamArea.SideParking);
            // The first stop comes before the line is reached, which costs the midway stop.
            // Reversing without the right signal costs 10. With no line behind the wheels the car
            // is not in the bay.
            Fire("ParkingOrRunning", true);
            Fire("ParkingOrRunning", false);
            Fire("PushBorderLine", true);
            Fire("ParkingOrRunning", true);
            Fire("CurrentGearChange", -1);
            Fire("ParkingOrRunning", false);
            // A third stop is a midway stop again, and the countdown running out after 91 seconds
            // ends the list.
            Fire("ParkingOrRunning", true);
            Fire("ParkingOrRunning", true);
            Seconds(91, 0.5f);
            Assert.Equal(new[] { "中途停车,扣一百分", "倒车未打右转向灯,扣十分", "未完全停入车库,扣一百分", "中途停车,扣一百分", "在规定时间内未完成,扣一百分" }, Shown());
        }

        [Fact]
        public void SideParking_ReversingWithTheRightSignalOnUnder3sCosts10()
        {
            Course(CheckMode.Exam);
            Pass(ExamArea.SideParking);
            Fire("PushBorderLine", true);
            Fire("ParkingOrRunning", true);
            Fire("CurrentGearChange", -1);
            Light(CarTurnLight.Right);
            // The right signal has been on for only one second when the car moves, so the
            // short-signal deduction applies: 100 to 90.
            Seconds(1);
            Fire("ParkingOrRunning", false);
            Assert.Equal(new[] { "打转向灯不足三秒钟,扣十分" }, Shown());
            Assert.Equal(90, score.Score);
        }

        [Fact]
        public void SideParking_PullingAwayWithNoSignalCosts10_ShortSignalCosts10()
        {
            Course(CheckMode.Exam);
            Line(-0.8f, -3);
            Pass(ExamArea.SideParking);
            Stop(true);
            Fire("ParkingOrRunning", true);
            // Forward gear with no signal costs 10 (90). Then the left signal held one second
            // before the next gear costs another 10 (80).
            Fire("CurrentGearChange", 1);
            Assert.Equal(90, score.Score);
            Light(CarTurnLight.Left);
            Seconds(1);
            Fire("CurrentGearChange", 2);
            Assert.Equal(80, score.Score);
            Assert.Equal(new[] { "起步未打左转向灯,扣十分", "打转向灯不足三秒钟,扣十分" }, Shown());
        }

        [Fact]
        public void Ramp_StopOnTheLine_SignalledStart_PassBox()
        {
            Ramp(false, 0.3f);
            Listen("OpenOrCloseBorderCamera");
            // Six steps from z -2.5 to 0 move the bumper up to the stop line without rolling back.
            for (float z = -2.5f; z <= 0; z += 0.5f)
            {
                Drive(z);
            }
            Seconds(0.2f);
            Fire("ParkingOrRunning", true);
            // The stop, then the left signal held 4 seconds, then the start make a clean ramp
            // start. While on the ramp the car's idleSpeed is 50.
            Light(CarTurnLight.Left);
            Seconds(4);
            Fire("ParkingOrRunning", false);
            Frames(2);
            Assert.Equal(50, car.idleSpeed);
            Pass(ExamArea.SeveralRamps);
            Frames(1);
            var cams = Events("OpenOrCloseBorderCamera").Cast<BorderCamEventData>().Select(c => c.isActive + ":" + c.camType);
            // The border camera opens once on entry and is closed twice.
            Assert.Equal("True:Subject2Subject4 False:Subject2Subject4 False:Subject2Subject4", string.Join(" ", cams));
            var box = LastBox();
            Assert.Equal(("考试完成", "坡道起步", 100, true), (box.head, box.title, box.score, box.isPass));
            Assert.Empty(Shown());
            // After leaving, idleSpeed is back to 5.
            Assert.Equal(5, car.idleSpeed);
        }

        [Fact]
        public void Ramp_NearLineAndWideGapCost10Each_UnsignalledStart10_LaterStopMidway()
        {
            Ramp(true, 1f);
            // The bumper stops near the line and the edge gap is 1, which costs 10 each; starting
            // without a signal costs 10 more, leaving 70.
            Drive(0);
            Fire("ParkingOrRunning", true);
            Frames(1);
            Fire("ParkingOrRunning", false);
            Frames(2);
            Assert.Equal(70, score.Score);
            // A second stop on the ramp is a midway stop and costs 100.
            Fire("ParkingOrRunning", true);
            Assert.Equal(new[] { "前保险杠距离停车线前后不超过50厘米,扣十分", "右前轮距边缘线30厘米以上,扣十分", "起步未打左转向灯,扣十分", "中途停车,扣一百分" }, Shown());
        }

        [Fact]
        public void Ramp_RollBack10Once_Then100Past30cm_StopOffTheLine100()
        {
            Ramp(false, 0.3f);
            Drive(-3.1f);
            Assert.Equal(90, score.Score);
            Drive(-3f);
            Drive(-3.25f);
            Assert.Equal(90, score.Score);
            // Staying at -3.25 added nothing. At -3.35 the car has rolled more than 0.3 back from
            // -3, which costs 100, and the stop that follows is off the line.
            Drive(-3.35f);
            Fire("ParkingOrRunning", true);
            Assert.Equal(new[] { "车辆向后溜车,扣十分", "车辆向后溜车超过30厘米,扣一百分", "汽车前保险杠未停到控制线,扣一百分" }, Shown());
        }

        [Fact]
        public void Ramp_LeftWithoutStopping_Costs100_FailBox()
        {
            Ramp(false, 0.3f);
            // Leaving the ramp with no stop at all costs 100 and gives the failure box.
            Pass(ExamArea.SeveralRamps);
            Frames(1);
            Assert.Equal(new[] { "未定点停车,扣一百分" }, Shown());
            Assert.Equal(("考试失败", 0), (LastBox().head, LastBox().score));
        }
    }
}
