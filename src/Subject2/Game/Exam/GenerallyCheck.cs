/*
 * Scores the curve-driving and right-angle-turn exam areas using engine events, a per-frame
 * reversing check and raycasts against walls on the Area layer, then reports the result when the
 * area ends. Init reads the area from AreaManager, registers the event handlers and hooks Update.
 * For a right-angle turn it also finds the turn wall and starts a coroutine chain: the top border
 * camera opens as the car nears the front line and closes once the left front line shows in the
 * left mirror. OnDestroy depends on the controller and area cached in Init. It makes a last route
 * check, ends the coroutines and, in exam mode outside playback, screenshots the top camera into a
 * result box whose retry callback is ResetState.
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
using Ixdelin.Times;
using Ixdelin.Util;
using HotFix_Project.Subject2.Game.Controller;
using HotFix_Project.Subject2.Game.Area;
using HotFix_Project.Subject2.Manager;
using HotFix_Project.Util;
using UnityEngine;

namespace HotFix_Project.Subject2.Game.Exam
{
    /// <summary>
    /// Exam check for the curve-driving and right-angle-turn areas. Init subscribes to events
    /// and the per-frame update. OnDestroy unsubscribes, applies the final route check and shows
    /// the result box.
    /// </summary>
    public class GenerallyCheck : Subject2Base
    {
        /// <summary>
        /// Latest bool from ParkingOrRunning; when true, OnParking starts its stop handling.
        /// </summary>
        private bool _isParking;
        /// <summary>
        /// Set after the first reverse movement, so Update deducts the 100 points only once per
        /// instance.
        /// </summary>
        private bool _isSendLock;
        private RCC_CarControllerV3 _carControllerV3;
        private ExamArea _area;
        /// <summary>
        /// Set the first time steering goes below -180, so SteerChange checks the turn signal at
        /// most once; ResetState clears it.
        /// </summary>
        private bool _isLighted;
        /// <summary>
        /// Lets OnPushLine forward only the first PushCurveLine event; nothing in this class clears
        /// it.
        /// </summary>
        private bool _isLock;
        private RightTurnData _rightTurnData;
        private bool _isTurned;
        private EventData _eventData;
        /// <summary>
        /// Ends the HighLightRightLine loop; set once the car is within 3.6 units of the front
        /// line, or by OnDestroy.
        /// </summary>
        private bool _isNearLine;
        /// <summary>
        /// Transform of the object tagged Area, used as the ray origin when looking for the turn
        /// wall.
        /// </summary>
        private Transform _areaTest;
        /// <summary>
        /// Whole seconds counted by CalculateTime during a stop in the curve area; zeroed when the
        /// car moves again.
        /// </summary>
        private float _parkTime;

        public override void Init()
        {
            EventManager.RegisterEventListener("ParkingOrRunning", OnParking);
            TimeManager.Instance.onUpdate += Update;
            _isTurned = false;
            _carControllerV3 = ExamBase.Instance.carControllerV3;
            _area = AreaManager.Instance.ExamArea;
            _eventData = new EventData();
            // Only the right-angle turn needs steering events and the turn wall data, and GetData
            // relies on _carControllerV3 cached just above.
            if (_area == ExamArea.RightAngleTurn)
            {
                EventManager.RegisterEventListener("SteerChange", SteerChange);
                GetData();
            }

            // Exam mode times the area under its enum name; OnDestroy ends and reads the same key.
            if (ExamStore.check == CheckMode.Exam)
            {
                TimeUtils.Start(_area.ToString());
            }

            EventManager.RegisterEventListener("PushCurveLine", OnPushLine);
        }

        /// <summary>
        /// Mirrors the registrations in Init and drops SteerChange only for the area that added it;
        /// the Update hook is removed separately in OnDestroy.
        /// </summary>
        public override void RemoveListener()
        {
            EventManager.RemoveEventListener("ParkingOrRunning", OnParking);
            EventManager.RemoveEventListener("PushCurveLine", OnPushLine);
            if (_area == ExamArea.RightAngleTurn)
            {
                EventManager.RemoveEventListener("SteerChange", SteerChange);
            }
        }

        private void GetData()
        {
            _areaTest = GameObject.FindWithTag("Area").transform;
            // Casts up to 5 units from the Area-tagged object, in the direction from the car's
            // current position toward its LastPosition, hitting only the Area layer.
            var target = RaycastUtil.GetRaycastTransformWithLayer(_areaTest.position,
                _carControllerV3.LastPosition - ExamBase.Instance.car.position, 5.0f,
                1 << LayerMask.NameToLayer("Area"));
            if (target != null)
            {
                _rightTurnData = target.GetComponent<RightTurnData>();
                if (!_rightTurnData)
                {
                    Logs.LogError("未找到RightTurnData组件");
                    return;
                }

                // The highlight coroutine is started only when a wall with its data was hit,
                // because it reads _rightTurnData.frontLine.
                TaskManager.Instance.AddTask(HighLightRightLine());
            }
            else
            {
                Logs.LogError("未找到RightTurnData墙");
                // If no wall is found, it is scored as leaving the set route, with the full
                // 100-point deduction.
                ExamBase.Instance.ReduceScore("未按照规定的路线行驶,扣一百分", 100);
            }
        }

        /// <summary>
        /// Polls every highLightSpeed seconds with a 10-unit ray from the front line toward the car
        /// on the Player layer, and only a positive distance counts as a hit. Under 6 units the top
        /// border camera opens once, guarded by openBorder. Under 3.6 units HighLightFrontLine is
        /// queued and the loop ends. A first hit at 3.5 units does both in the same pass.
        /// </summary>
        private IEnumerator HighLightRightLine()
        {
            var position = _rightTurnData.frontLine.position;
            var delay = new WaitForSeconds(ExamBase.Instance.highLightSpeed);
            var openBorder = true;
            var car = ExamBase.Instance.car;
            while (!_isNearLine)
            {
                yield return delay;
                var distance = RaycastUtil.GetRaycastDistanceWithLayer(position,
                    car.position - position, 10.0f, 1 << LayerMask.NameToLayer("Player"));
                if (distance > 0)
                {
                    if (distance < 6.0f && openBorder)
                    {
                        EventManager.FireEvent("OpenOrCloseBorderCamera", new BorderCamEventData
                        {
                            isActive = true,
                            camType = EBorderCamType.Top
                        });
                        openBorder = false;
                    }

                    if (distance < 3.6f)
                    {
                        TaskManager.Instance.AddTask(HighLightFrontLine());
                        _isNearLine = true;
                    }
                }
            }
        }


        /// <summary>
        /// Runs until the left front line shows in the left mirror camera, then closes the top
        /// border camera. _isTurned is only cleared in Init and set again in OnDestroy, so this
        /// completes at most once per instance.
        /// </summary>
        private IEnumerator HighLightFrontLine()
        {
            SignController.Instance.Close();
            var carControllerV3 = ExamBase.Instance.carControllerV3;
            var delay = new WaitForSeconds(ExamBase.Instance.highLightSpeed);
            while (!_isTurned)
            {
                yield return delay;
                // Completion depends only on the left mirror camera and leftFrontLine, and is
                // checked after each delay, so detection can lag by up to one interval.
                if (Utils.IsPartInCamera(carControllerV3.leftMirrorCamera, _rightTurnData.leftFrontLine))
                {
                    _isTurned = true;
                    EventManager.FireEvent("OpenOrCloseBorderCamera",
                        new BorderCamEventData {isActive = false, camType = EBorderCamType.Top});
                }
            }
        }

        /// <summary>
        /// Retry callback for the result box. It restarts the engine with handbrakeInput 1 and
        /// moves the car to the position registered under the area's name. It also re-arms the
        /// turn-signal check, resets the score in exam mode and resumes recording.
        /// </summary>
        private void ResetState()
        {
            EventManager.FireEvent("CancelStopCat", null);
            EventManager.FireEvent("ResetUIState", null);
            EventManager.FireEvent("SetSteerCircle", new EventData {data = SteerCircle.Stop});
            _carControllerV3.StartEngine();
            _carControllerV3.handbrakeInput = 1;
            AreaManager.Instance.ChangePosition(_area.ToString());
            _isLighted = false;
            if (ExamStore.check == CheckMode.Exam)
            {
                ScoreManager.Instance.ResetState();
            }

            EventManager.FireEvent("PlayBackRec", new EventData {data = true});
        }

        /// <summary>
        /// Runs each frame through TimeManager.onUpdate. A direction of -1 counts as reversing,
        /// which these areas score as leaving the route.
        /// </summary>
        private void Update(float f)
        {
            if (_carControllerV3.direction == -1 && !_isSendLock)
            {
                Logs.Log("开始倒车");
                ExamBase.Instance.ReduceScore("未按照规定的路线行驶,扣一百分", 100);
                _isSendLock = true;
            }
        }

        /// <summary>
        /// In the curve area, a stop starts the named CalculateTime task and moving again cancels
        /// it and clears the count, so only an unbroken two-second stop is penalised. In any other
        /// area a stop raises StopMidway at once. The area is read live from AreaManager, not from
        /// _area.
        /// </summary>
        private void OnParking(EventData eventData)
        {
            _isParking = (bool) eventData.data;
            if (AreaManager.Instance.ExamArea == ExamArea.CurveDriving)
            {
                if (_isParking)
                {
                    TaskManager.Instance.AddTask(CalculateTime(), "CalculateTime");
                }
                else
                {
                    TaskManager.Instance.RemoveTask("CalculateTime");
                    _parkTime = 0;
                }
            }
            else
            {
                if (_isParking)
                {
                    EventManager.FireEvent("StopMidway", null);
                }
            }
        }

        /// <summary>
        /// Counts in whole seconds: after the first and second waits _parkTime is 1, then 2, so
        /// StopMidway fires about two seconds after the stop began.
        /// </summary>
        private IEnumerator CalculateTime()
        {
            var waitForSeconds = new WaitForSeconds(1.0f);
            while (_parkTime < 2.0f)
            {
                yield return waitForSeconds;
                _parkTime++;
            }

            if (_parkTime >= 2.0f)
            {
                Logs.Log("停车超过两秒，扣5分");
                EventManager.FireEvent("StopMidway", null);
            }
        }

        /// <summary>
        /// Turns the first PushCurveLine event into PushDeathLine, carrying this class's type name
        /// in the reused _eventData; later events are ignored.
        /// </summary>
        private void OnPushLine(EventData obj)
        {
            if (!_isLock)
            {
                _eventData.data = GetType().Name;
                EventManager.FireEvent("PushDeathLine", _eventData);
                _isLock = true;
            }
        }

        /// <summary>
        /// The event data must be an EventSteerData, or the cast throws. When steerInput first goes
        /// below -180, 10 points are taken if Subject2LightManager shows no light. _isLighted then
        /// blocks further checks either way: -200 with no signal deducts 10 once, and a later -250
        /// does nothing.
        /// </summary>
        private void SteerChange(EventData eventData)
        {
            var steerData = ((EventSteerData) eventData).steerInput;
            if (steerData < -180 && !_isLighted)
            {
                if (!Subject2LightManager.Instance.IsLighting)
                {
                    ExamBase.Instance.ReduceScore("未打转向灯,扣十分", 10);
                }

                _isLighted = true;
            }
        }

        /// <summary>
        /// Does nothing once ScoreManager reports the exam finished. Otherwise it casts up to 5
        /// units from the front-left wheel toward the rear-left wheel on the Area layer. A hit on
        /// the current area's own wall (CurveDrivingData for curve driving, RightTurnData
        /// otherwise) costs 100 points.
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
                if (_area == ExamArea.CurveDriving)
                {
                    if (target.GetComponent<CurveDrivingData>())
                    {
                        Logs.LogInfo("未按规定路线行驶-----------");
                        ExamBase.Instance.ReduceScore("未按照规定的路线行驶,扣一百分", 100);
                    }
                }
                else
                {
                    if (target.GetComponent<RightTurnData>())
                    {
                        Logs.LogInfo("未按规定路线行驶-----------");
                        ExamBase.Instance.ReduceScore("未按照规定的路线行驶,扣一百分", 100);
                    }
                }
            }
        }

        public override void OnDestroy()
        {
            // The route check runs first because the pass decision below reads the score it may
            // lower.
            CheckRoute();
            RemoveListener();
            // Both highlight polls end on their next pass and the stop timer is dropped, so none
            // of them acts after the area has ended.
            _isNearLine = true;
            _isTurned = true;
            TaskManager.Instance.RemoveTask("CalculateTime");
            // The unhook is skipped if TimeManager is already gone during teardown.
            if (TimeManager.Instance != null)
            {
                TimeManager.Instance.onUpdate -= Update;
            }

            EventManager.FireEvent("OpenOrCloseBorderCamera", new EventData {data = false});
            // The timing end, engine stop and result box happen only in exam mode and not while
            // replaying a recording.
            if (ExamStore.check == CheckMode.Exam && !PlaybackManager.instance.isPlaybackState)
            {
                // 80 is the pass mark, and the same threshold chooses the passed or failed box
                // below.
                Playback_Settings.Instance.pass = ScoreManager.Instance.Score >= 80;
                EventManager.FireEvent("PlayBackRec", new EventData {data = false});
                EventManager.FireEvent("AbsoultStopCar", null);
                _carControllerV3.KillEngine();
                if (ExamStore.check == CheckMode.Exam)
                {
                    TimeUtils.End(_area.ToString());
                }

                // Any area other than curve driving is titled as the right-angle turn.
                string areaName = _area == ExamArea.CurveDriving ? "曲线行驶" : "直角转弯";
                if (ScoreManager.Instance.Score >=
                    80) // 分数达到80 通过
                {
                    // The box is built inside the screenshot callback, so score, messages and
                    // elapsed time are read when the shot completes; Distinct drops repeated
                    // deduction messages.
                    ScreenShotUtil.Instance.GetShot(_carControllerV3.topCamera,
                        texture2D =>
                        {
                            var data = new ExamMessageEventData
                            {
                                head = "考试完成",
                                title = areaName,
                                score = ScoreManager.Instance.Score,
                                content = ScoreManager.Instance.Messages.Distinct().ToArray(),
                                currentTime = TimeUtils.GetTimeUseS(_area.ToString()),
                                texture = texture2D,
                                ExitEvent = Utils.BackToSubject2Home,
                                ResetEvnt = ResetState,
                                isPass = true
                            };
                            EventManager.FireEvent("ExamMessageBox", data);
                        });
                }
                else
                {
                    ScreenShotUtil.Instance.GetShot(_carControllerV3.topCamera,
                        texture2D =>
                        {
                            var data = new ExamMessageEventData
                            {
                                head = "考试失败",
                                title = areaName,
                                score = ScoreManager.Instance.Score,
                                content = ScoreManager.Instance.Messages.Distinct().ToArray(),
                                currentTime = TimeUtils.GetTimeUseS(_area.ToString()),
                                ExitEvent = Utils.BackToSubject2Home,
                                texture = texture2D,
                                isPass = false,
                                ResetEvnt = ResetState
                            };
                            EventManager.FireEvent("ExamMessageBox", data);
                        });
                }
            }
        }
    }
}
