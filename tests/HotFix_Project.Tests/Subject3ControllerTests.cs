/*
 * Tests the 科目三 rules by pairing the Subject3Controller created by name with the main
 * Subject3Controller component, then firing car events, advancing time and checking the deductions
 * and steps that result. Start sets the gearbox and store state, creates and Inits the named
 * controller, and hands it to the bridge singleton. It clears the bridge's records and score
 * listeners before the main component is added, and any scene data is applied before the first
 * frame starts that component. Listening begins only after that frame, so nothing raised during
 * start-up is counted. The results are read from OtherDeductScore actions, MoadlMessage,
 * FinishStep and HandleLine events, and the bridge's record, score and gear getters.
 */
using System;
using System.Collections.Generic;
using Ixdelin.Controller;
using Ixdelin.Event;
using Ixdelin.ExamManager;
using Ixdelin.Playback;
using UnityEngine;
using Xunit;
using Bridge = Ixdelin.HotFix.Subject3ControllerBridge;

namespace HotFix_Project.Tests
{
    /// <summary>The hot-fix 科目三 controller wired to the main one as the scene wires it, started by the first frame.</summary>
    public class Subject3ControllerTests : WorldTest
    {
        /// <summary>
        /// Held as object and reached only through Call, by method name.
        /// </summary>
        private object s3;
        private Ixdelin.Controller.Subject3Controller main;

        /// <summary>The README's 科目三 start: scene data set on the main controller before its first frame.</summary>
        private void Start(bool automatic = true, Action<Ixdelin.Controller.Subject3Controller> scene = null)
        {
            // The gear rules read this setting when an event arrives; the gears test switches it
            // mid-test.
            RCC_Settings.Instance.useAutomaticGear = automatic;
            Subject3Store.exam3 = Exam3Project.未定义;
            Subject3Store.mode = Mode.Free;
            s3 = Create("HotFix_Project.Src.Subject3.Game.Controller.Subject3Controller");
            Call(s3, "Init");
            // The bridge must point at this instance before the main component is added and before
            // its first frame.
            Bridge.Instance.hotfix = s3;
            Bridge.ResetRecords();
            Bridge.RemoveScoreEventListenerAll();
            main = new GameObject().AddComponent<Ixdelin.Controller.Subject3Controller>();
            // The first-gear distance rule follows this object's position, which Drive moves.
            main.Car = new GameObject("car");
            // Runs before Frames(1), so settings and gear bands set here are handed over when the
            // main component starts.
            scene?.Invoke(main);
            Frames(1);
            Listen("OtherDeductScore", "MoadlMessage", "FinishStep", "HandleLine", "QuickStop", "PracticeEndMessageBox", "AbsoultStopCar");
        }

        private List<string> Deducted()
        {
            // The action text of each OtherDeductScore event, in order, including any fired
            // directly by a test.
            return Events("OtherDeductScore").ConvertAll(e => e.action);
        }

        private void Set(string setter, object value)
        {
            // Calls the named setter method on the created controller with one argument.
            Call(s3, setter, value);
        }

        private static void Wheel(CarWheelType wheel, RoadLine line, int sort)
        {
            Wheels(new LineDefinition { roadLine = line, sortIndex = sort }, wheel);
        }

        private static void Wheels(RoadLine line, int sort, params CarWheelType[] wheels)
        {
            Wheels(new LineDefinition { roadLine = line, sortIndex = sort }, wheels);
        }

        private static void Wheels(LineDefinition line, params CarWheelType[] wheels)
        {
            // Passing no wheels means all four, which moves the whole car into the given lane.
            foreach (var wheel in wheels.Length == 0 ? new[] { CarWheelType.FL, CarWheelType.FR, CarWheelType.RL, CarWheelType.RR } : wheels)
            {
                EventManager.FireEvent("HandleRoadLineWheel", new WheelLineData { wheelType = wheel, lineDefinition = line });
            }
        }

        private static void Light(CarTurnLight light)
        {
            Fire("ChangeLightStatus", new LightData { light = light });
        }

        [Fact]
        public void SceneStart_HandsOverSettingsAndGearBands_RegistersTheListeners()
        {
            // The handed-over limits are a top speed of 40 and a minimum signal time of 3. The
            // gear bands run from gear×10 to gear×10+20, so gear 2 covers 20 to 40 and a speed of
            // 30 fits it.
            Start(false, scene =>
            {
                scene.config.globalConfig.settings["SetMaxCarSpeed"] = 40f;
                scene.config.globalConfig.settings["SetTurnLightTime"] = 3;
                scene.config.globalConfig.settings["SetTurnLightOpenMaxTime"] = 10;
                scene.config.globalConfig.settings["activeTurnLightTime"] = true;
                for (int gear = 0; gear < 5; gear++)
                {
                    scene.gearRegion[gear] = new GearRegion { mixSpeed = gear * 10, maxSpeed = gear * 10 + 20 };
                }
            });
            // All four wheels in lane 1 give the starting lane. Only after that are IsInitState
            // and Crossing cleared so that changes are checked.
            Wheels(RoadLine.FrontLeft, 1);
            main.IsInitState = false;
            main.Crossing = false;
            Fire("HandChangeGear", 1);
            Fire("HandChangeGear", 2);
            Fire("CarSpeed", 30f);
            Seconds(1);
            Fire("CarSpeed", 30f);
            Assert.Empty(Deducted());
            // A speed of 45 is over the 40 limit handed over by the scene.
            Fire("CarSpeed", 45f);
            Assert.Equal(new[] { "不按规定速度行驶，扣100分" }, Deducted());
            Light(CarTurnLight.Right);
            Seconds(1);
            // The right signal has been on for one second when the car changes lanes, which is
            // under the 3-second minimum.
            Wheels(RoadLine.FrontRight, 2);
            Assert.Equal(new[] { "不按规定速度行驶，扣100分", "转向灯开启时间少于3秒，扣100分" }, Deducted());
        }

        [Fact]
        public void Overspeed_DeductsOncePerTextIntoTopRecords()
        {
            Start();
            var scores = new List<float>();
            Call(s3, "AddScoreEventListener", (Action<float>)scores.Add);
            Set("SetMaxCarSpeed", 40f);
            Fire("CarSpeed", 45f);
            // An overspeed takes 100: the score goes to 0, the one registered listener gets 0, and
            // the text goes to the records and to MoadlMessage.
            Assert.Equal(100, Events("OtherDeductScore")[0].data);
            Assert.Equal(new[] { "不按规定速度行驶，扣100分" }, Bridge.GetErrorRecordFun());
            Assert.Equal("不按规定速度行驶，扣100分", Events("MoadlMessage")[0].data);
            Assert.Equal(0, Bridge.GetCurrentScore());
            Assert.Equal(new[] { 0f }, scores);
            Fire("CarSpeed", 38f); // not 5 below the limit: still disarmed
            Fire("CarSpeed", 45f);
            Assert.Single(Deducted());
            // 30 is at least 5 below the 40 limit, so the rule re-arms and the next 45 deducts
            // again.
            Fire("CarSpeed", 30f);
            Fire("CarSpeed", 45f);
            Assert.Equal(2, Deducted().Count);
            Assert.Equal(0, Bridge.GetCurrentScore());
            PlaybackManager.instance.isPlaybackState = true;
            EventManager.FireEvent("OtherDeductScore", new EventData { action = "回放中", data = 10 });
            Assert.Equal(0, Bridge.GetCurrentScore());
            Set("SetMaxCarSpeed", 0f);
            Fire("CarSpeed", 200f);
            // The three entries are the two overspeeds and the event fired by hand above; with the
            // limit at 0, a speed of 200 adds none.
            Assert.Equal(3, Deducted().Count);
        }

        [Fact]
        public void BorderCollision_Deducts100FromTheScore()
        {
            Start();
            Fire("BorderCollision");
            Assert.Equal(new[] { "车辆发生碰撞，成绩不合格" }, Deducted());
            Assert.Equal("车辆发生碰撞，成绩不合格", Events("MoadlMessage")[0].data);
            Assert.Equal(0, Bridge.GetCurrentScore());
            Assert.Equal(new[] { "车辆发生碰撞，成绩不合格" }, Bridge.GetErrorRecordFun());
        }

        [Fact]
        public void StopMidway_OncePerStopOutsideInitStateAndPullingOver()
        {
            Start();
            Fire("CarSpeed", 5f);
            // While the initial state is set, stopping is not a midway stop.
            Fire("CarSpeed", 0f); // still the initial state
            main.IsInitState = false;
            // Slowing from 0.5 to 0 does not count, while stopping at 0.01 after reaching 5 does.
            // The next 0 repeats nothing, and in 靠边停车 a stop is not deducted.
            Fire("CarSpeed", 0.5f);
            Fire("CarSpeed", 0f);
            Assert.Empty(Deducted());
            Fire("CarSpeed", 5f);
            Fire("CarSpeed", 0.01f);
            Assert.Equal(new[] { "中途停车，扣100分" }, Deducted());
            Fire("CarSpeed", 0f);
            Fire("CarSpeed", 5f);
            Subject3Store.exam3 = Exam3Project.靠边停车;
            Fire("CarSpeed", 0f);
            Assert.Single(Deducted());
        }

        [Fact]
        public void SteerAngle_DeductsBeyondTheAngleAndRearmsWithin()
        {
            Start();
            // This steer of 90 comes before the angle is set and adds nothing.
            EventManager.FireEvent("SteerChange", new EventSteerData { steerInput = 90 });
            Set("SetChangeLineAngle", 30f);
            // With a limit of 30: -40 deducts, 50 does not deduct again, 10 re-arms, and 40
            // deducts a second time.
            foreach (var steer in new[] { 20f, -40f, 50f, 10f, 40f })
            {
                EventManager.FireEvent("SteerChange", new EventSteerData { steerInput = steer });
            }
            Assert.Equal(new[] { "超车角度不符合规定，扣100分", "超车角度不符合规定，扣100分" }, Deducted());
        }

        [Fact]
        public void Gears_ManualSkipsAndReverse_AutomaticReverse()
        {
            Start(automatic: false);
            // This manual sequence gives three deductions, two of them with QuickStop, and records
            // 3 as the highest gear used.
            foreach (var gear in new[] { 1, 3, 1, -1, 0, -2, 2, -2, 0 })
            {
                Fire("HandChangeGear", gear);
            }
            Assert.Equal(new[] { "违规加挡，扣100分", "违规倒车，扣100分", "违规加挡，扣100分" }, Deducted());
            Assert.Equal(2, Events("QuickStop").Count);
            Assert.Equal(3, Bridge.GetUseMaxGearFun());
            // R from the automatic gearbox counts only once useAutomaticGear is true; then N
            // followed by R gives the fourth deduction.
            Fire("ChangeAutoGear", CurrentGears.R); // manual gearbox: not this rule
            RCC_Settings.Instance.useAutomaticGear = true;
            Fire("ChangeAutoGear", CurrentGears.N);
            Fire("ChangeAutoGear", CurrentGears.R);
            Assert.Equal(4, Deducted().Count);
            Assert.Equal("违规倒车，扣100分", Deducted()[3]);
        }

        [Fact]
        public void Neutral_TimedOnlyAfterFirstGearAndStoppedByAGear()
        {
            Start();
            Set("SetNullGearTime", 2);
            main.IsInitState = false;
            // Neutral held before any gear 1 is not timed. Only the last neutral, held 3.5 seconds
            // against the 2-second limit, deducts.
            Fire("HandChangeGear", -2);
            Seconds(4);
            Fire("HandChangeGear", 1);
            Fire("HandChangeGear", -2);
            Seconds(2.5f);
            Fire("HandChangeGear", 1);
            Seconds(3);
            Assert.Empty(Deducted());
            Fire("HandChangeGear", -2);
            Seconds(3.5f);
            Assert.Equal(new[] { "空挡滑行，扣100分" }, Deducted());
            Assert.Equal("空档滑行，扣100分", Events("MoadlMessage")[0].data);
        }

        [Fact]
        public void FirstGearDistance_Over55Deducts_PullingOverStopsIt()
        {
            Start();
            // Drive(4) moves the car 40 units in one second. In 靠边停车 a further 80 units add
            // nothing.
            Fire("HandChangeGear", 0);
            Drive(4);
            Subject3Store.exam3 = Exam3Project.靠边停车;
            Fire("HandChangeGear", 0);
            Drive(8);
            Assert.Empty(Deducted());
            Subject3Store.exam3 = Exam3Project.加减档;
            Fire("HandChangeGear", 0); // restarted: the previous gear-0 event came in 靠边停车
            Drive(8);
            // 80 units driven after the gear-0 restart exceed the distance limit and deduct once.
            Assert.Equal(new[] { "行驶中连续使用一挡距离超过50m，扣100分" }, Deducted());
            Fire("HandChangeGear", 0); // not restarted in a listed project
            Drive(8);
            // Without a restart the distance is not counted again, so there is still one
            // deduction.
            Assert.Single(Deducted());
        }

        private void Drive(int quarterSeconds)
        {
            // Each quarter second moves the car 10 units along z, so n steps cover 10×n units in
            // n/4 seconds.
            for (int i = 0; i < quarterSeconds; i++)
            {
                main.Car.transform.position += new Vector3(0, 0, 10);
                Seconds(0.25f);
            }
        }

        [Fact]
        public void Clutch_HeldPastLimitDeducts_ReleaseStopsIt()
        {
            Start();
            Set("SetCluthMaxTime", 2);
            Fire("ClutchActive", true);
            Seconds(2.5f);
            // Releasing the clutch within the held time stops its timer, so 2.5 seconds followed
            // by a release and 3 more seconds deducts nothing.
            Fire("ClutchActive", false);
            Seconds(3);
            Assert.Empty(Deducted());
            Fire("ClutchActive", true);
            Seconds(1);
            Fire("ClutchActive", true); // a repeat does not restart the timer
            Seconds(2.5f);
            Assert.Equal(new[] { "离合器连续使用时间超过2秒，扣100分" }, Deducted());
        }

        [Fact]
        public void SignalLeftOn_CountsAcrossSidesUntilTurnedOff()
        {
            Start();
            Set("SetTurnLightOpenMaxTime", 3);
            Light(CarTurnLight.Right);
            Seconds(2);
            // The time counts across the change of side: 2 seconds on the right plus 2.5 on the
            // left exceed 3.
            Light(CarTurnLight.Left);
            Seconds(2.5f);
            Assert.Equal(new[] { "转向灯连续开启时间超过3秒，扣100分" }, Deducted());
            Light(CarTurnLight.Null);
            Light(CarTurnLight.Right);
            Seconds(2);
            Light(CarTurnLight.Null);
            Seconds(5);
            // In 靠边停车 a signal left on for 5 seconds is not deducted.
            Subject3Store.exam3 = Exam3Project.靠边停车;
            Light(CarTurnLight.Left);
            Seconds(5);
            Assert.Single(Deducted());
        }

        [Fact]
        public void GearSpeedBand_ManualMismatchForGearRegionTimeDeducts10()
        {
            Start(false, scene => scene.gearRegion[1] = new GearRegion { mixSpeed = 10, maxSpeed = 20 });
            Set("SetGearRegionTime", 2);
            Fire("HandChangeGear", 1);
            Fire("CarSpeed", 25f);
            Seconds(1);
            Fire("CarSpeed", 25f);
            Fire("CarSpeed", 15f); // back inside: the timer is cleared
            Seconds(1.5f);
            // 15 is inside the band and clears the timer. 10 is treated as outside the 10-to-20
            // band: nothing at 1.5 seconds, but after 2.5 seconds it deducts 10, leaving 90.
            Fire("CarSpeed", 10f);
            Seconds(1.5f);
            Fire("CarSpeed", 10f);
            Assert.Empty(Deducted());
            Seconds(1);
            Fire("CarSpeed", 10f);
            Assert.Equal(new[] { "当前档位与车速不匹配，扣10分" }, Deducted());
            Assert.Equal(90, Bridge.GetCurrentScore());
        }

        [Fact]
        public void Crimping_LockedFor3Seconds_Project6IgnoresFR()
        {
            Start();
            // In the initial state a crimp is ignored. In project 6 an FR crimp is ignored too.
            EventManager.FireEvent("Crimping", new EventData { action = "FL" });
            main.IsInitState = false;
            Subject3Store.exam3 = Exam3Project.Exam3Project_6;
            EventManager.FireEvent("Crimping", new EventData { action = "FR" });
            Assert.Empty(Deducted());
            EventManager.FireEvent("Crimping", new EventData { action = "FL" });
            // A repeated FL inside the 3-second lock is ignored. After 3.1 seconds an FR crimp in
            // 未定义 counts.
            EventManager.FireEvent("Crimping", new EventData { action = "FL" });
            Seconds(3.1f);
            Subject3Store.exam3 = Exam3Project.未定义;
            EventManager.FireEvent("Crimping", new EventData { action = "FR" });
            Assert.Equal(new[] { "车轮扎实线，扣100分", "车轮扎实线，扣100分" }, Deducted());
        }

        [Fact]
        public void RightLaneChange_NoSignalDeductsOnce_ReportedAsRight()
        {
            Start();
            Wheels(RoadLine.FrontLeft, 1);
            main.IsInitState = false;
            main.Crossing = false;
            Assert.Empty(Fired.FindAll(f => f.name == "FinishStep" || f.name == "OtherDeductScore"));
            Wheel(CarWheelType.FL, RoadLine.FrontRight, 2);
            // The first wheel into the new lane triggers the signal check, which deducts once.
            Assert.Equal(new[] { "变道前未开启转向灯，扣100分" }, Deducted());
            Seconds(1.1f);
            // Two wheels in lane 2 while the car straddles the lanes are not checked, and they
            // leave the current lane at Null.
            Wheels(RoadLine.FrontRight, 2, CarWheelType.FR, CarWheelType.RL); // straddling: no check, no lane
            Assert.Single(Deducted());
            Assert.Equal(RoadLine.Null, main.CurrentCarLine);
            // The last wheel in completes the change: HandleLine reports lane 2 right away, and
            // the right lane-change step follows after a further 1.6 seconds.
            Wheel(CarWheelType.RR, RoadLine.FrontRight, 2);
            var line = (LineDefinition)Events("HandleLine")[^1].data;
            Assert.Equal((RoadLine.FrontRight, 2), (line.roadLine, line.sortIndex));
            Assert.Empty(Events("FinishStep"));
            Seconds(1.6f);
            Assert.Equal(new[] { "向右变道" }, Events("FinishStep").ConvertAll(e => e.action));
        }

        [Fact]
        public void SignalSideAndOnTime_CheckedOnTheFirstWheel()
        {
            Start(scene: scene => scene.config.globalConfig.settings["activeTurnLightTime"] = true);
            Set("SetTurnLightOpenMaxTime", 100);
            Set("SetTurnLightTime", 3);
            Wheels(RoadLine.FrontLeft, 1);
            main.IsInitState = false;
            main.Crossing = false;
            Light(CarTurnLight.Right);
            Seconds(3.5f);
            Wheels(RoadLine.FrontRight, 2);
            Seconds(1.1f);
            Light(CarTurnLight.Left);
            // Moving right with the left signal on gives the mismatch. Moving right one second
            // after the right signal comes on gives the short-signal deduction.
            Wheels(RoadLine.FrontRight, 3);
            Seconds(1.1f);
            Light(CarTurnLight.Right);
            Wheels(RoadLine.FrontRight, 4);
            Assert.Equal(new[] { "转向灯与实际转向方向不一致，扣100分", "转向灯开启时间少于3秒，扣100分" }, Deducted());
        }

        [Fact]
        public void TurnLightRules_UnwantedSortNewRoadNewHeadingCrossing()
        {
            Start();
            Set("SetTurnLightOpenMaxTime", 100);
            var lane1 = new LineDefinition { roadLine = RoadLine.FrontLeft, sortIndex = 1 };
            // Sort 2 is listed as needing no signal when coming from lane 1, so the unsignalled
            // change to lane 2 is not deducted.
            lane1.unwantedLightSortIndex.Add(2);
            Wheels(lane1);
            main.IsInitState = false;
            main.Crossing = false;
            Wheels(RoadLine.FrontLeft, 2); // listed in the lane's unwantedLightSortIndex
            Seconds(1.1f);
            Light(CarTurnLight.Left);
            Wheels(new LineDefinition { roadName = RoadName.SideRoad, directionType = DirectionType.Right, roadLine = RoadLine.FrontLeft, sortIndex = 2 });
            Seconds(1.1f);
            Wheels(new LineDefinition { roadName = RoadName.SideRoad, directionType = DirectionType.Down, roadLine = RoadLine.FrontLeft, sortIndex = 2 });
            Seconds(1.1f);
            Light(CarTurnLight.Null);
            // Crossing set to true means this lane change is not checked.
            main.Crossing = true;
            Wheels(new LineDefinition { roadName = RoadName.SideRoad, directionType = DirectionType.Down, roadLine = RoadLine.FrontLeft, sortIndex = 3 });
            main.Crossing = false;
            var handleLines = Events("HandleLine").Count;
            // A ChechRoadLineWheel event leaves the current lane at Null and sends no HandleLine.
            // Across this whole sequence, a single mismatch is the only deduction.
            EventManager.FireEvent("ChechRoadLineWheel", new WheelLineData { lineDefinition = new LineDefinition { roadLine = RoadLine.FrontRight, sortIndex = 4 } });
            Assert.Equal(RoadLine.Null, main.CurrentCarLine);
            Assert.Equal(handleLines, Events("HandleLine").Count);
            Assert.Equal(new[] { "转向灯与实际转向方向不一致，扣100分" }, Deducted());
        }

        [Fact]
        public void GearChangeGap_UnderLimitDeducts_NotAfterEnd()
        {
            Start();
            Set("SetChangeGearTime", 2);
            Fire("HandChangeGear", 1);
            Seconds(1);
            Fire("HandChangeGear", 2);
            Seconds(2.5f);
            // The change to gear 2 came one second after gear 1, under the 2-second gap, so it
            // deducts. The change to gear 3, 2.5 seconds later, does not.
            Fire("HandChangeGear", 3);
            Assert.Equal(new[] { "换挡间隔少于2秒，扣100分" }, Deducted());
            Set("SetIsEnd", true);
            // Once SetIsEnd is true, gear changes are no longer checked.
            Fire("HandChangeGear", 2);
            Assert.Single(Deducted());
        }

        [Fact]
        public void LookPedalWhistle_FinishSteps()
        {
            Start();
            // ModuleButton false gives the left look back and true gives the right one.
            // AcceleratorPedal false gives no step, true gives one, and each Whistle gives one.
            EventManager.FireEvent("ModuleButton", new EventButtonData { Bl = false });
            EventManager.FireEvent("ModuleButton", new EventButtonData { Bl = true });
            Fire("AcceleratorPedal", false);
            Fire("AcceleratorPedal", true);
            Fire("Whistle");
            Assert.Equal(new[] { "左回看", "右回看", "踩油门", "鸣笛" }, Events("FinishStep").ConvertAll(e => e.action));
        }

        [Fact]
        public void CollisionCar_PracticeShowsPracticeBoxAndStops_ExamMessage()
        {
            Start();
            Subject3Store.mode = Mode.Exam;
            // In exam mode a collision shows the modal message but no practice box.
            Fire("CollisionCar");
            Assert.Equal("车辆发生碰撞损坏，扣100分", Events("MoadlMessage")[0].data);
            Assert.Empty(Events("PracticeEndMessageBox"));
            Bridge.ResetRecords();
            // In teach mode the collision gives a practice box listing the collision and one
            // AbsoultStopCar, but no second modal message.
            Subject3Store.mode = Mode.Teach;
            Fire("CollisionCar");
            Assert.Equal(new[] { "车辆发生碰撞损坏", "车辆发生碰撞损坏" }, Deducted());
            var box = (PracticeMessageEventData)Events("PracticeEndMessageBox")[0];
            Assert.Equal("练习项目:", box.title);
            Assert.Equal(new[] { "车辆发生碰撞损坏" }, box.strs);
            Assert.Single(Events("AbsoultStopCar"));
            Assert.Single(Events("MoadlMessage"));
        }

        [Fact]
        public void SecondHighGearTime_AddsUpAbove2InGearShifting()
        {
            Start();
            Subject3Store.exam3 = Exam3Project.加减档;
            Fire("HandChangeGear", 3);
            Seconds(1);
            // The one second in gear 3 counts toward the total. Once the car is in gear 2, the
            // total stops growing.
            Fire("HandChangeGear", 2);
            var total = Bridge.GetMoreSecondMaxGearTimeFun();
            Seconds(1);
            Assert.Equal(total, Bridge.GetMoreSecondMaxGearTimeFun());
            Assert.InRange(total, 0.7f, 1.2f);
        }
    }
}
