/*
 * Drives three Subject3 logic classes by their full type names through the WorldTest helpers and
 * advances time with Seconds and Frames before checking results. The score records are static, so
 * their first test clears records and listeners before it starts. The stop-button test reads the
 * foot-brake values recorded from "HandleFootBrakeActive". The slope test builds a car with a
 * Rigidbody and two wheel transforms, then watches how the slope sets body.drag.
 */
using System;
using System.Collections.Generic;
using Ixdelin.Controller;
using Ixdelin.Entity;
using UnityEngine;
using Xunit;

namespace HotFix_Project.Tests
{
    /// <summary>科目三 score records, the stop button and the slope road.</summary>
    public class Subject3LogicTests : WorldTest
    {
        /// <summary>
        /// Full type name of the static score-record class; CallStatic takes it with a member name
        /// and arguments.
        /// </summary>
        private const string Records = "HotFix_Project.Src.Subject3.Game.Logic.TopRecord.TopRecords";

        [Fact]
        public void TopRecords_DeductsWithoutFloor_ListenersOnce_ResetKeepsListeners()
        {
            // Records and listeners are static and outlive a single test, so both are cleared
            // before anything is counted.
            CallStatic(Records, "ResetRecords");
            CallStatic(Records, "RemoveScoreEventListenerAll");
            var seen = new List<float>();
            Action<float> listener = seen.Add;
            CallStatic(Records, "AddScoreEventListener", listener);
            // A new delegate over the same method is refused with the "已有相同函数" log; seen then gets
            // one entry per score change, not two.
            CallStatic(Records, "AddScoreEventListener", (Action<float>)seen.Add);
            Assert.Contains("已有相同函数", Logged);
            // SetCurrentScore deducts its argument and reports the new total: 100 − 10 = 90, then
            // 90 − 100 = −10, with no floor at zero.
            CallStatic(Records, "SetCurrentScore", 10f);
            CallStatic(Records, "SetCurrentScore", 100f);
            Assert.Equal(new[] { 90f, -10f }, seen);
            CallStatic(Records, "AddErrorRecord", "压线", 100f);
            // An error record is the item, three spaces, "扣" and the amount.
            Assert.Equal(new[] { "压线   扣100" }, CallStatic(Records, "GetErrorRecord"));
            CallStatic(Records, "ResetRecords");
            Assert.Empty((string[])CallStatic(Records, "GetErrorRecord"));
            // ResetRecords puts the score back to 100 but keeps the listener: 100 − 1 = 99 arrives
            // as the last value.
            CallStatic(Records, "SetCurrentScore", 1f);
            Assert.Equal(99f, seen[^1]);
        }

        [Fact]
        public void StopButton_BrakeRisesWhileHeld_QuickRepressKeepsIt()
        {
            // The button reads the scene name, so "Subject3" and "Subject2Menu" give different
            // brake reports.
            GlobalStore.SceneName = "Subject3";
            Listen("HandleFootBrakeActive");
            var button = Create("HotFix_Project.Src.Subject3.Game.Logic.Button_Stop");
            Call(button, "OnPointerDown");
            Seconds(0.9f);
            // After 0.9 s of holding there is exactly one report, 0.2.
            Assert.Equal(new[] { 0.2f }, Brakes());
            Seconds(0.2f);
            Call(button, "OnPointerUp");
            Seconds(0.2f);
            Call(button, "OnPointerDown");
            Seconds(0.5f);
            Call(button, "OnPointerUp");
            // The hold of 1.1 s, release, re-press 0.2 s later and release after 0.5 s leave
            // exactly 0.2, 1 and 0.2, so the releases add no separate 0 here.
            Assert.Equal(new[] { 0.2f, 1f, 0.2f }, Brakes());
            Seconds(0.4f);
            GlobalStore.SceneName = "Subject2Menu";
            Call(button, "OnPointerDown");
            Call(button, "OnPointerUp");
            // Outside Subject3 the 0.4 s wait adds nothing, and a press and release add 0, 1 and
            // 0.
            Assert.Equal(new[] { 0.2f, 1f, 0.2f, 0f, 1f, 0f }, Brakes());
        }

        private List<float> Brakes()
        {
            // The cast requires each recorded payload to be a boxed float, or the conversion
            // throws.
            return Events("HandleFootBrakeActive").ConvertAll(e => (float)e.data);
        }

        [Fact]
        public void SlopeRoad_DragFollowsSlopeWhileAllWheelsOnTheRoad()
        {
            // The car has drag 1 and a front wheel at z 10.5 and a back wheel at z 10, both
            // registered in componentLocationDic so the slope can find them.
            var main = new GameObject().AddComponent<Subject3Controller>();
            main.Car = new GameObject("car");
            var body = main.Car.AddComponent<Rigidbody>();
            body.drag = 1;
            foreach (var (part, z) in new[] { (CarComponentType.frontWheel, 10.5f), (CarComponentType.backWheel, 10f) })
            {
                var wheel = new GameObject(part.ToString()).transform;
                wheel.position = new Vector3(0, 0, z);
                main.componentLocationDic[part] = new ComponentLocation { transform = wheel };
            }
            var slope = Create("HotFix_Project.Src.Subject3.Game.Logic.SceneLogic.SlopeRoad");
            Call(slope, "Init");
            // 0.3 is the up-slope drag and 0.1 the down-slope drag; ZP is judged as up-slope.
            Call(slope, "SetUpSlope", 0.3f);
            Call(slope, "SetDownSlope", 0.1f);
            Call(slope, "SetSlopeDirection", "ZP");
            Call(slope, "UpDataCarLocation", CarComponentType.frontWheel, true);
            Frames(3);
            // With only the front wheel on the road the drag stays at 1.
            Assert.Equal(1f, body.drag); // mixed: nothing changes
            Call(slope, "UpDataCarLocation", CarComponentType.backWheel, true);
            Frames(3);
            // Once both wheels are on the road, the ZP direction applies the up-slope value 0.3.
            Assert.Equal(0.3f, body.drag);
            Call(slope, "SetSlopeDirection", "ZR");
            Seconds(0.6f);
            // ZR switches to the down-slope value 0.1 within 0.6 s.
            Assert.Equal(0.1f, body.drag);
            Call(slope, "SetSlopeDirection", "XP");
            // Under XP the drag is reset by hand and stays at 1, so this direction leaves it
            // alone.
            body.drag = 1;
            Seconds(0.6f);
            Assert.Equal(1f, body.drag);
            Call(slope, "SetSlopeDirection", "ZP");
            Call(slope, "UpDataCarLocation", CarComponentType.frontWheel, false);
            Call(slope, "UpDataCarLocation", CarComponentType.backWheel, false);
            // Once both wheels leave the road the drag drops to 0.05 at once and stays there a
            // second later.
            Assert.Equal(0.05f, body.drag);
            Seconds(1);
            Assert.Equal(0.05f, body.drag);
        }
    }
}
