/*
 * Holds the running subject-two score and the penalty messages shown at the end. Init sets the
 * score to 100 and subscribes to penalty events. Each handler fires ShowMessage, which
 * OnShowMessage stores once, and lowers Score. The Score setter clamps the value to 0–100 and, in
 * Playback mode outside a replay, ends the exam once it falls below 80. Line penalties are charged
 * once per line key until ResetUIState clears the keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdelin.Bridge;
using Ixdelin.Component;
using Ixdelin.Event;
using Ixdelin.ExamManager;
using Ixdelin.Playback;
using Ixdelin.Util;
using HotFix_Project.Base;
using HotFix_Project.Subject2.Game.Area;
using UnityEngine;
using EventManager = Ixdelin.Event.EventManager;
using EventType = Ixdelin.Event.EventType;
using Logs = HotFix_Project.Util.Logs;
namespace HotFix_Project.Subject2.Manager
{
    public class ScoreManager : Singleton<ScoreManager>
    {
        int score;
        /// <summary>
        /// Every write through the setter is clamped: 95 minus 100 gives -5, stored as 0. Below 80,
        /// Exam mode only logs, and only under Exam check. Playback mode outside a replay stops the
        /// timer (under Exam check) and fires ExamEnd. Writing the field directly skips all of
        /// this.
        /// </summary>
        public int Score
        {
            get { return score; }
            set
            {
                value = Mathf.Clamp(value, 0, 100);
                score = value;
                if (value < 80)
                {
                    if (ExamStore.mode == Mode.Exam)
                    {
                        if (ExamStore.check == CheckMode.Exam)
                        {
                            Logs.Log("扣除" + value);
                        }
                    }
                    else if (ExamStore.mode == Mode.Playback)
                    {
                        if (!PlaybackManager.instance.isPlaybackState)
                        {
                            Logs.Log("考试结束");
                            if (ExamStore.check == CheckMode.Exam)
                            {
                                TimeUtils.End("subject2");
                            }
                            EventManager.FireEvent("ExamEnd");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the latest ParkingOrRunning value for readers of IsParking.
        /// </summary>
        bool _isParking;
        public bool IsParking
        {
            get { return _isParking; }
        }

        /// <summary>
        /// Penalty text in arrival order, with no repeats or empty strings. It is null until Init,
        /// hence the null checks in ResetState and ClearMessage.
        /// </summary>
        List<string> messages;
        public List<string> Messages { get { return messages; } }

        /// <summary>
        /// Keys of lines already charged. The list is shared by death-line and cut-line events, so
        /// a key recorded by either suppresses both.
        /// </summary>
        List<string> pushedLines;

        /// <summary>
        /// Assigns instance, then sets Score to 100 through the setter, which has no side effect
        /// since 100 is not below 80. The bridge lambda reads the field on each call, so it always
        /// returns the current list. Nine listeners are registered here and the same nine are
        /// removed in OnDestroy.
        /// </summary>
        public void Init()
        {
            instance = this;
            Score = 100;
            messages = new List<string>();
            ExamScoreBridge.GetMessages = ()=> messages;
            pushedLines = new List<string>();
            EventManager.RegisterEventListener("PushDeathLine", OnPushDeathLine);
            EventManager.RegisterEventListener("PushWall", OnPushWall);
            EventManager.RegisterEventListener("ParkingOrRunning", OnParking);
            EventManager.RegisterEventListener("ResetUIState", OnReset);
            EventManager.RegisterEventListener("PushCutLine", OnPushCutLine);
            EventManager.RegisterEventListener("CarBodyOutOfLine", OnCarOut);
            EventManager.RegisterEventListener("StopMidway", OnStopMidway);
            EventManager.RegisterEventListener("ShowMessage", OnShowMessage);
            EventManager.RegisterEventListener("ReduceScore", OnReduceScore);

        }

        /// <summary>
        /// A collision always drops the score to 0 through the clamp. Unlike line events, it has no
        /// per-key check.
        /// </summary>
        private void OnPushWall(EventData obj)
        {
            string message = "汽车发生碰撞损坏,扣一百分";
            EventManager.FireEvent("ShowMessage", new EventData { data = message });
            Score -= 100;
        }

        void OnCarOut(EventData obj)
        {
            string message = "车身出线,扣一百分";
            EventManager.FireEvent("ShowMessage", new EventData { data = message });
            Score -= 100;
        }

        /// <summary>
        /// Clears only the line keys; score and messages are left for ResetState.
        /// </summary>
        void OnReset(EventData obj) {

            pushedLines.Clear();
        }

        /// <summary>
        /// Returns an empty string for None or any area not listed.
        /// </summary>
        string GetAreaName()
        {
            switch (AreaManager.Instance.ExamArea)
            {
                case ExamArea.Reversing:
                    return "倒车入库";
                case ExamArea.SideParking:
                    return "侧方停车";
                case ExamArea.CurveDriving:
                    return "曲线行驶";
                case ExamArea.RightAngleTurn:
                    return "直角转弯";
                case ExamArea.SeveralRamps:
                    return "坡道起步";
            }
            return "";
        }


        /// <summary>
        /// Ignores null data, empty text and text already stored.
        /// </summary>
        void OnShowMessage(EventData obj)
        {
            if (obj?.data != null)
            {
                string message = obj.data.ToString();
                if (!message.Equals("") && !messages.Contains(message))
                {
                    messages.Add(message);
                }
            }
        }

        void Back()
        {
            TimeUtils.End("subject2");
            Utils.BackToSubject2Home();
        }

        /// <summary>
        /// Cleared by ResetState; nothing else in this class writes it.
        /// </summary>
        public bool isFinish = false;

        /// <summary>
        /// Writes the field directly, so the setter's clamp and below-80 handling do not run.
        /// Messages are cleared only if Init has created the list.
        /// </summary>
        public void ResetState()
        {
            score = 100;
            isFinish = false;
            if (messages != null)
            {
                messages.Clear();
            }
        }

        /// <summary>
        /// The data must be non-null because ToString is called on it; CurveDrivingFreeMode sends
        /// its class name. For example, the first event with a given key costs 100 points, and a
        /// repeat before ResetUIState costs nothing.
        /// </summary>
        void OnPushDeathLine(EventData eventData)
        {
            string lineKey = eventData.data.ToString();
            if (pushedLines.Contains(lineKey))
            {
                return;
            }
            pushedLines.Add(lineKey);
            string message = "汽车压到实线,扣一百分";
            EventManager.FireEvent("ShowMessage", new EventData { data = message });
            Score -= 100;
        }

        void OnParking(EventData eventData)
        {
            _isParking = (bool)eventData.data;
        }

        /// <summary>
        /// Ignored while no exam area is active; otherwise charged once per key like death lines.
        /// </summary>
        void OnPushCutLine(EventData eventData)
        {
            if (AreaManager.Instance.ExamArea == ExamArea.None)
            {
                return;
            }
            string lineKey = eventData.data.ToString();
            if (pushedLines.Contains(lineKey))
            {
                return;
            }
            pushedLines.Add(lineKey);
            string message = "汽车压到库位边线,扣一百分";
            EventManager.FireEvent("ShowMessage", new EventData { data = message });
            Score -= 100;
        }

        /// <summary>
        /// Ignored while no exam area is active. In curve driving it costs 5 points (100 becomes
        /// 95); in other areas it costs 100.
        /// </summary>
        void OnStopMidway(EventData eventData)
        {
            if (AreaManager.Instance.ExamArea == ExamArea.None)
            {
                return;
            }
            string message = AreaManager.Instance.ExamArea == ExamArea.CurveDriving
                ? "中途停车,扣五分"
                : "中途停车,扣一百分";
            EventManager.FireEvent("ShowMessage", new EventData { data = message });
            if (AreaManager.Instance.ExamArea == ExamArea.CurveDriving)
            {
                Score -= 5;
            }
            else
            {
                Score -= 100;
            }
        }

        /// <summary>
        /// The data must be a boxed int, or the unboxing cast throws. The amount goes through the
        /// setter, so the result is clamped.
        /// </summary>
        void OnReduceScore(EventData eventData)
        {
            int score = (int)eventData.data;
            Score -= score;
        }

        /// <summary>
        /// Empties the messages like ResetState but leaves the score untouched.
        /// </summary>
        public void ClearMessage()
        {
            if (messages != null)
            {
                messages.Clear();
            }
        }

        /// <summary>
        /// Removes each of the nine listeners Init registers.
        /// </summary>
        public void OnDestroy()
        {
            EventManager.RemoveEventListener("PushDeathLine", OnPushDeathLine);
            EventManager.RemoveEventListener("ParkingOrRunning", OnParking);
            EventManager.RemoveEventListener("PushCutLine", OnPushCutLine);
            EventManager.RemoveEventListener("StopMidway", OnStopMidway);
            EventManager.RemoveEventListener("ReduceScore", OnReduceScore);
            EventManager.RemoveEventListener("ShowMessage", OnShowMessage);
            EventManager.RemoveEventListener("ResetUIState", OnReset);
            EventManager.RemoveEventListener("CarBodyOutOfLine", OnCarOut);
            EventManager.RemoveEventListener("PushWall", OnPushWall);
        }
    }
}
