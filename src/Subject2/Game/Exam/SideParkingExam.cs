/*
 * Scores the side-parking exam from three events. ParkingOrRunning counts stops and checks the
 * car's place in the space, CurrentGearChange checks the left signal when leaving, and
 * PushBorderLine records whether the line was touched. The first stop counts only once _pushedLine
 * is set, and moving off after it starts a 90 s countdown and, in reverse, checks the right
 * signal. The second stop checks both left wheels against the border line. OnDestroy checks the
 * route and, in Exam mode outside playback, ends timing and shows the result with a top-camera
 * screenshot.
 */
using System.Collections;
using System.Linq;
using Ixdelin.Base;
using Ixdelin.Component;
using Ixdelin.Controller;
using Ixdelin.Entity;
using Ixdelin.Event;
using Ixdelin.ExamManager;
using Ixdelin.Playback;
using Ixdelin.Tasks;
using Ixdelin.UI;
using Ixdelin.Util;
using HotFix_Project.Base;
using HotFix_Project.Subject2.Game.Area;
using HotFix_Project.Subject2.Manager;
using HotFix_Project.Util;
using UnityEngine;

namespace HotFix_Project.Subject2.Game.Exam
{
    public class SideParkingExam : Subject2Base
    {
        /// <summary>
        /// 是否停车
        /// </summary>
        private bool _isParking;

        /// <summary>
        /// Number of accepted stops; a first stop without _pushedLine is undone, so the count stays
        /// 0 until the line has been touched.
        /// </summary>
        private int _parkedCount;

        private Transform _leftFrontWheel;
        /// <summary>
        /// Distances from the left front and rear wheels back to the border line, measured at the
        /// second stop.
        /// </summary>
        private float _lfDistance;

        private Transform _leftRearWheel;
        private float _lrDistance;

        /// <summary>
        /// Set from the PushBorderLine event; it decides whether the first stop counts.
        /// </summary>
        private bool _pushedLine;

        private RCC_CarControllerV3 _carControllerV3;

        /// <summary>
        /// Task key shared by the AddTask call and the removal in OnDestroy.
        /// </summary>
        private const string WaitTimeCoro = "WaitTimeCoro";

        /// <summary>
        /// Countdown UI object; WaitTime writes to its first child, and OnDestroy hides that child.
        /// </summary>
        private GameObject _countDown;

        /// <summary>
        /// Last gear from CurrentGearChange; the move-off check in OnParking treats -1 as reverse.
        /// </summary>
        private int _gear;

        public override void Init()
        {
            _carControllerV3 = ExamBase.Instance.carControllerV3;
            EventManager.RegisterEventListener("ParkingOrRunning", OnParking);
            EventManager.RegisterEventListener("CurrentGearChange", OnChangeGear);
            EventManager.RegisterEventListener("PushBorderLine", OnPushBorderLine);
            _leftFrontWheel = _carControllerV3.FrontLeftWheelTransform;
            _leftRearWheel = _carControllerV3.RearLeftWheelTransform;
            _parkedCount = 0;
            _countDown = GameObject.FindGameObjectWithTag("countDown");
            //非演示模式下的计时
            if (ExamStore.check == CheckMode.Exam)
            {
                // Timing runs only in Exam mode and is ended in OnDestroy under the same
                // condition.
                TimeUtils.Start(ExamArea.SideParking.ToString());
            }
        }

        public override void RemoveListener()
        {
            EventManager.RemoveEventListener("ParkingOrRunning", OnParking);
            EventManager.RemoveEventListener("PushBorderLine", OnPushBorderLine);
            EventManager.RemoveEventListener("CurrentGearChange", OnChangeGear);
        }

        /// <summary>
        /// A stop raises the count and is scored by it. A first stop without _pushedLine is rolled
        /// back and costs 100. The second stop casts 5 units along world Vector3.back from each
        /// left wheel to BorderLine and costs 100 if either distance is 0 or less. Any stop past
        /// the second fires StopMidway.
        /// </summary>
        private void OnParking(EventData eventData)
        {
            _isParking = (bool) eventData.data;
            if (_isParking)
            {
                _parkedCount++;
                if (_parkedCount == 1)
                {
                    //判断是否压线
                    if (!_pushedLine)
                    {
                        _parkedCount--;
                        ExamBase.Instance.ReduceScore("中途停车,扣一百分", 100);
                    }
                }

                if (_parkedCount == 2)
                {
                    int borderLayer = 1 << LayerMask.NameToLayer("BorderLine");
                    _lfDistance = RaycastUtil.GetRaycastDistanceWithLayer(_leftFrontWheel.position, Vector3.back, 5,
                        borderLayer);
                    _lrDistance = RaycastUtil.GetRaycastDistanceWithLayer(_leftRearWheel.position, Vector3.back, 5,
                        borderLayer);
                    if (_lfDistance <= 0 || _lrDistance <= 0)
                    {
                        ExamBase.Instance.ReduceScore("未完全停入车库,扣一百分", 100);
                    }
                }

                if (_isParking&&_parkedCount > 2)
                {
                    EventManager.FireEvent("StopMidway");
                }
            }
            else
            {
                // Every move-off while the count is 1 adds the 90 s countdown. In gear -1 it also
                // checks the right signal: off with no recorded time costs 10, and right on for
                // more than 0 but under 3 s costs 10. So 1.5 s costs 10 and 3 s passes.
                if (_parkedCount == 1)
                {
                    TaskManager.Instance.AddTask(WaitTime(90), WaitTimeCoro);
                    //起步包含倒车
                    if (_gear == -1 && _parkedCount == 1)
                    {
                        //倒车判断是否打开右转向灯
                        Subject2LightManager lightManager = Subject2LightManager.Instance;
                        if (!lightManager.IsLighting && lightManager.LightTime <= 0)
                        {
                            ExamBase.Instance.ReduceScore("倒车未打右转向灯,扣十分", 10);
                        }
                        else if (lightManager.IsLighting && lightManager.Light == CarTurnLight.Right &&
                                 lightManager.LightTime > 0 && lightManager.LightTime < 3)
                        {
                            ExamBase.Instance.ReduceScore("打转向灯不足三秒钟,扣十分", 10);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts down in 1 s steps and shows the remaining seconds after each decrement, so 90
        /// first shows 89. If the task is not removed before the count reaches 0, it costs 100.
        /// </summary>
        IEnumerator WaitTime(float timeWaited)
        {
            if (_countDown == null)
            {
                _countDown = GameObject.FindGameObjectWithTag("countDown");
            }

            GameObject text = _countDown.transform.GetChild(0).gameObject;
            if (text)
            {
                text.SetActive(true);
                var delay = new WaitForSeconds(1);
                while (timeWaited > 0)
                {
                    timeWaited -= 1;
                    Utils.SetTextByGameObject(text, $"倒计时:{timeWaited}秒");
                    yield return delay;
                }

                ExamBase.Instance.ReduceScore("在规定时间内未完成,扣一百分", 100);
            }
        }

        /// <summary>
        /// After the second stop, every change into a gear of 0 or above repeats the leaving check.
        /// No signal at all costs 10, and a left signal on for more than 0 but under 3 s costs 10.
        /// </summary>
        private void OnChangeGear(EventData eventData)
        {
            _gear = (int) eventData.data;
            if (_gear >= 0 && _parkedCount == 2)
            {
                //起步判断是否打开左转向灯(前半段)
                Subject2LightManager lightManager = Subject2LightManager.Instance;
                if (!lightManager.IsLighting && lightManager.LightTime <= 0)
                {
                    ExamBase.Instance.ReduceScore("起步未打左转向灯,扣十分", 10);
                }
                //起步判断是否打开左转向灯(后半段)
                else if (lightManager.IsLighting && lightManager.Light == CarTurnLight.Left &&
                         lightManager.LightTime > 0 && lightManager.LightTime < 3)
                {
                    ExamBase.Instance.ReduceScore("打转向灯不足三秒钟,扣十分", 10);
                }
            }
        }

        private void OnPushBorderLine(EventData eventData)
        {
            _pushedLine = (bool) eventData.data;
        }

        /// <summary>
        /// Reset action for the result box. Restarts the engine with the handbrake set, clears the
        /// score in Exam mode and returns the car to the side-parking area. It also sends
        /// PlayBackRec true, the opposite of the false sent in OnDestroy.
        /// </summary>
        private void ResetState()
        {
            EventManager.FireEvent("CancelStopCat");
            EventManager.FireEvent("ResetUIState");
            EventManager.FireEvent("SetSteerCircle", new EventData() {data = SteerCircle.NONE});
            _carControllerV3.StartEngine();
            _carControllerV3.handbrakeInput = 1;
            if (ExamStore.check == CheckMode.Exam)
            {
                ScoreManager.Instance.ResetState();
            }

            AreaManager.Instance.ChangePosition(ExamArea.SideParking.ToString());
            EventManager.FireEvent("PlayBackRec", new EventData() {data = true});
        }

        /// <summary>
        /// Skipped once ScoreManager reports the run finished. Otherwise it casts from the front
        /// left wheel toward the rear left wheel over 5 units on Area, and a hit on a
        /// SideParkingData collider costs 100.
        /// </summary>
        private void CheckRoute()
        {
            if (ScoreManager.Instance.isFinish)
            {
                return;
            }

            //判断四个轮子的位置是否处于路线外
            Vector3 position = _carControllerV3.FrontLeftWheelTransform.position;
            int layer = 1 << LayerMask.NameToLayer("Area");
            Transform raycastTransformWithLayer =
                RaycastUtil.GetRaycastTransformWithLayer(position,
                    _carControllerV3.RearLeftWheelTransform.position - position, 5, layer);
            if (raycastTransformWithLayer != null)
            {
                if (raycastTransformWithLayer.GetComponent<SideParkingData>())
                {
                    Logs.LogInfo("未按规定路线行驶-----------");
                    ExamBase.Instance.ReduceScore("未按照规定的路线行驶,扣一百分", 100);
                }
            }
        }

        /// <summary>
        /// CheckRoute runs before the score is read for the pass flag and the result. The result
        /// appears only in Exam mode and not during playback, and 80 or more passes.
        /// </summary>
        public override void OnDestroy()
        {
            CheckRoute();
            RemoveListener();
            _parkedCount = 0;
            TaskManager.Instance.RemoveTask(WaitTimeCoro);
            _countDown.transform.GetChild(0).gameObject.SetActive(false);
            if (ExamStore.check == CheckMode.Exam&&!PlaybackManager.instance.isPlaybackState)
            {
                Playback_Settings.Instance.pass = ScoreManager.Instance.Score >= 80;
                EventManager.FireEvent("PlayBackRec", new EventData() {data = false});
                EventManager.FireEvent("AbsoultStopCar");
                _carControllerV3.KillEngine();

                //计时器停
                if (ExamStore.check == CheckMode.Exam)
                {
                    TimeUtils.End(ExamArea.SideParking.ToString());
                }

                if (ScoreManager.Instance.Score >=80)
                {
                    // The screenshot arrives through the callback, so the box is raised there with
                    // the captured texture. Distinct lists each repeated deduction message once.
                    ScreenShotUtil.Instance.GetShot(_carControllerV3.topCamera, texture2D =>
                    {
                        const string key = "ExamMessageBox";
                        var standardMessageData = new ExamMessageEventData
                        {
                            head = "考试完成",
                            title = "侧方停车",
                            currentTime = TimeUtils.GetTimeUseS(ExamArea.SideParking.ToString()),
                            texture = texture2D,
                            score = ScoreManager.Instance.Score,
                            ExitEvent = Utils.BackToSubject2Home,
                            content = ScoreManager.Instance.Messages.Distinct().ToArray(),
                            ResetEvnt = ResetState,
                            isPass = true
                        };
                        EventManager.FireEvent(key, standardMessageData);
                    });
                }
                else
                {
                    ScreenShotUtil.Instance.GetShot(_carControllerV3.topCamera, texture2D =>
                    {
                        const string key = "ExamMessageBox";
                        var standardMessageData = new ExamMessageEventData()
                        {
                            head = "考试失败",
                            title = "侧方停车",
                            score = ScoreManager.Instance.Score,
                            content = ScoreManager.Instance.Messages.Distinct().ToArray(),
                            currentTime = TimeUtils.GetTimeUseS(ExamArea.SideParking.ToString()),
                            texture = texture2D,
                            ExitEvent = Utils.BackToSubject2Home,
                            isPass = false,
                            ResetEvnt = ResetState
                        };
                        EventManager.FireEvent(key, standardMessageData);
                    });
                }
            }
        }
    }
}
