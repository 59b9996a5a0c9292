/*
 * Scores the reversing-into-garage area using stop and start events, border-line raycasts and a
 * countdown, then reports the result when the area ends. Init registers for ParkingOrRunning and
 * PushBorderLine and starts the area timer in exam mode. OnParking counts stops and judges each
 * even-numbered one by the wheels' distance to the BorderLine layer; leaving the first kept stop
 * starts a 210-second countdown. OnDestroy makes a route check, penalises too few kept stops,
 * cancels the countdown and, in exam mode outside playback, screenshots the top camera into the
 * result box with ResetState as its retry callback.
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
using Ixdelin.Util;
using HotFix_Project.Subject2.Game.Area;
using HotFix_Project.Subject2.Manager;
using HotFix_Project.Util;
using UnityEngine;

namespace HotFix_Project.Subject2.Game.Exam
{
    public class ReversingExam : Subject2Base
    {
        private bool _isParking;
        /// <summary>
        /// Latest bool from PushBorderLine; while it is true, an odd-numbered stop stays in the
        /// count instead of being undone.
        /// </summary>
        private bool _pushedLine;
        private Vector3 _leftFrontWheel;
        private Vector3 _rightFrontWheel;
        /// <summary>
        /// Front-wheel distances back to the BorderLine layer at the latest even stop; a negative
        /// value is handled as no hit within 5 units.
        /// </summary>
        private float _leftDistance;
        private float _rightDistance;
        /// <summary>
        /// Stops that stay counted. OnParking takes ordinary stops (isOk) back out, and OnDestroy
        /// expects at least four.
        /// </summary>
        private int _parkCount;
        private RCC_CarControllerV3 _carControllerV3;
        /// <summary>
        /// Task name shared by the countdown's AddTask and RemoveTask calls.
        /// </summary>
        private const string WaitTimeCoro = "WaitTimeCoro";
        /// <summary>
        /// Object tagged countDown; WaitTime shows its first child as the countdown text, and
        /// OnDestroy hides it.
        /// </summary>
        private GameObject _countDown;

        public override void Init()
        {
            EventManager.RegisterEventListener("ParkingOrRunning", OnParking);
            EventManager.RegisterEventListener("PushBorderLine", OnPushBorderLine);
            _carControllerV3 = ExamBase.Instance.carControllerV3;
            _countDown = GameObject.FindGameObjectWithTag("countDown");
            _parkCount = 0;
            if (ExamStore.check == CheckMode.Exam)
            {
                TimeUtils.Start(ExamArea.Reversing.ToString());
            }
        }

        public override void RemoveListener()
        {
            EventManager.RemoveEventListener("ParkingOrRunning", OnParking);
            EventManager.RemoveEventListener("PushBorderLine", OnPushBorderLine);
        }

        private void OnParking(EventData eventData)
        {
            _isParking = (bool) eventData.data;
            if (_isParking)
            {
                _parkCount++;
                bool isOk = false;
                _leftFrontWheel = _carControllerV3.FrontLeftWheelTransform.position;
                _rightFrontWheel = _carControllerV3.FrontRightWheelTransform.position;
                // Even counts are the stops judged against the garage lines; each ray runs 5 units
                // along world back (negative z) on the BorderLine layer.
                if (_parkCount % 2 == 0)
                {
                    _leftDistance = RaycastUtil.GetRaycastDistanceWithLayer(_leftFrontWheel, Vector3.back,
                        5, 1 << LayerMask.NameToLayer("BorderLine"));
                    _rightDistance = RaycastUtil.GetRaycastDistanceWithLayer(_rightFrontWheel, Vector3.back,
                        5, 1 << LayerMask.NameToLayer("BorderLine"));

                    // If neither front wheel has a line behind it in range, the rear wheels
                    // decide: both rear rays hitting costs 100 points, otherwise the stop is
                    // ordinary.
                    if (_leftDistance < 0 && _rightDistance < 0)
                    {
                        var rearleftDistance = -1.0f;
                        var rearrightDistance = -1.0f;
                        rearleftDistance =
                            RaycastUtil.GetRaycastDistanceWithLayer(_carControllerV3.RearLeftWheelTransform.position,
                                Vector3.back, 5, 1 << LayerMask.NameToLayer("BorderLine"));
                        rearrightDistance =
                            RaycastUtil.GetRaycastDistanceWithLayer(_carControllerV3.RearRightWheelTransform.position,
                                Vector3.back, 5, 1 << LayerMask.NameToLayer("BorderLine"));
                        if (rearleftDistance > 0 && rearrightDistance > 0)
                        {
                            ExamBase.Instance.ReduceScore("未完全停入车库,扣一百分", 100);
                        }
                        else
                        {
                            isOk = true;
                        }
                    }

                    // A line less than 0.6 units behind either front wheel also costs 100 points,
                    // for example a left distance of 0.4; 0.6 or more, or no hit, passes.
                    if ((_leftDistance > 0 && _leftDistance < 0.6) || _rightDistance > 0 && _rightDistance < 0.6)
                    {
                        ExamBase.Instance.ReduceScore("未完全停入车库,扣一百分", 100);
                    }
                }
                else
                {
                    // An odd-numbered stop is ordinary unless the border line has been pushed.
                    if (!_pushedLine)
                    {
                        isOk = true;
                    }
                }

                // An ordinary stop leaves the count and raises StopMidway, so the next stop reuses
                // the number: a count of 2 drops back to 1 and the next stop is judged as 2 again.
                if (isOk)
                {
                    _parkCount--;
                    EventManager.FireEvent("StopMidway", null);
                }
            }
            else
            {
                // 离开停车处时计时
                if (_parkCount == 1)
                {
                    // Only a departure while the count is 1 starts the countdown, under the
                    // WaitTimeCoro name.
                    TaskManager.Instance.AddTask(WaitTime(210), WaitTimeCoro);
                }
            }
        }

        /// <summary>
        /// Shows the text, then each second decrements and shows the remainder, so 210 runs from
        /// 209 down to 0 before the 100-point deduction. It ends early only when removed by name.
        /// </summary>
        private IEnumerator WaitTime(int timeWaited)
        {
            // 倒车到规定时间未完成则扣分，离开倒车区时取消协程
            var text = _countDown.transform.GetChild(0).gameObject;
            text.SetActive(true);
            var delay = new WaitForSeconds(1f);
            while (timeWaited > 0)
            {
                timeWaited--;
                Utils.SetTextByGameObject(text, $"倒计时:{timeWaited}秒");
                yield return delay;
            }

            ExamBase.Instance.ReduceScore("在规定时间内未完成,扣一百分", 100);
        }

        private void OnPushBorderLine(EventData eventData)
        {
            _pushedLine = (bool) eventData.data;
        }

        /// <summary>
        /// Retry callback for the result box. It restarts the engine with handbrakeInput 1, resets
        /// the score in exam mode, returns the car to the Reversing position and resumes recording.
        /// </summary>
        private void ResetState()
        {
            EventManager.FireEvent("CancelStopCat", null);
            EventManager.FireEvent("ResetUIState", null);
            _carControllerV3.StartEngine();
            _carControllerV3.handbrakeInput = 1;
            EventManager.FireEvent("SetSteerCircle", new EventData {data = SteerCircle.Stop});
            if (ExamStore.check == CheckMode.Exam)
            {
                ScoreManager.Instance.ResetState();
            }

            AreaManager.Instance.ChangePosition(ExamArea.Reversing.ToString());
            EventManager.FireEvent("PlayBackRec", new EventData {data = true});
        }

        /// <summary>
        /// Uses the same front-left to rear-left wheel cast as GenerallyCheck, but only a
        /// ReversingData wall counts against the route.
        /// </summary>
        private void CheckRoute()
        {
            if (ScoreManager.Instance.isFinish)
            {
                return;
            }

            var wheelPosition = _carControllerV3.FrontLeftWheelTransform.position;
            var target = RaycastUtil.GetRaycastTransformWithLayer(wheelPosition,
                _carControllerV3.RearLeftWheelTransform.position - wheelPosition,
                5, 1 << LayerMask.NameToLayer("Area"));
            if (target != null)
            {
                if (target.GetComponent<ReversingData>())
                {
                    Logs.LogInfo("未按规定路线行驶-----------");
                    ExamBase.Instance.ReduceScore("未按照规定的路线行驶,扣一百分", 100);
                }
            }
        }

        public override void OnDestroy()
        {
            // The route check runs first so its deduction already counts toward the stop rule and
            // pass mark below.
            CheckRoute();
            RemoveListener();
            EventManager.FireEvent("OpenOrCloseBorderCamera", new EventData {data = false});
            // Fewer than four kept stops is scored as an unfinished route, but only while the
            // score is still a pass, so a failing score is not lowered further.
            if (_parkCount < 4 && ScoreManager.Instance.Score >= 80)
            {
                Logs.Log("倒库未按规定行驶" + ScoreManager.Instance.Score);
                ExamBase.Instance.ReduceScore("未按照规定的路线行驶,扣一百分", 100);
            }

            _parkCount = 0;
            // Cancelling the countdown stops it from deducting after the area has ended, and its
            // text is hidden as well.
            TaskManager.Instance.RemoveTask(WaitTimeCoro);
            _countDown.transform.GetChild(0).gameObject.SetActive(false);
            // Result handling matches GenerallyCheck: exam mode only, not during playback, with 80
            // as the pass mark.
            if (ExamStore.check == CheckMode.Exam && !PlaybackManager.instance.isPlaybackState)
            {
                Playback_Settings.Instance.pass = ScoreManager.Instance.Score >= 80;
                EventManager.FireEvent("PlayBackRec", new EventData {data = false});
                EventManager.FireEvent("AbsoultStopCar", null);
                _carControllerV3.KillEngine();
                if (ExamStore.check == CheckMode.Exam)
                {
                    TimeUtils.End(ExamArea.Reversing.ToString());
                }

                if (ScoreManager.Instance.Score >=
                    80) // 分数达到80 通过
                {
                    // The box is built when the screenshot arrives, so score, distinct messages
                    // and elapsed time are read at that moment.
                    ScreenShotUtil.Instance.GetShot(_carControllerV3.topCamera,
                        texture2D =>
                        {
                            var eventName = "ExamMessageBox";
                            var data = new ExamMessageEventData
                            {
                                head = "考试完成",
                                title = "倒车入库",
                                score = ScoreManager.Instance.Score,
                                texture = texture2D,
                                ExitEvent = Utils.BackToSubject2Home,
                                currentTime =
                                    TimeUtils.GetTimeUseS(ExamArea.Reversing.ToString()),
                                content = ScoreManager.Instance.Messages.Distinct().ToArray(),
                                ResetEvnt = ResetState,
                                isPass = true
                            };
                            EventManager.FireEvent(eventName, data);
                        });
                }
                else
                {
                    ScreenShotUtil.Instance.GetShot(_carControllerV3.topCamera,
                        texture2D =>
                        {
                            var eventName = "ExamMessageBox";
                            var data = new ExamMessageEventData
                            {
                                head = "考试失败",
                                title = "倒车入库",
                                score = ScoreManager.Instance.Score,
                                content = ScoreManager.Instance.Messages.Distinct().ToArray(),
                                currentTime =
                                    TimeUtils.GetTimeUseS(ExamArea.Reversing.ToString()),
                                texture = texture2D,
                                ExitEvent = Utils.BackToSubject2Home,
                                isPass = false,
                                ResetEvnt = ResetState
                            };
                            EventManager.FireEvent(eventName, data);
                        });
                }
            }
        }
    }
}
