/*
 * Scores the ramp-start exercise from a per-frame rollback check, a stop-line poll and checks made
 * when the car stops. Init raises the idle speed, hooks Update into TimeManager, finds the
 * RampsMessageData under the car, starts the stop-line polling task and registers StopCar and
 * RestartCar as steps. OnParking counts stops. The first stop checks the bumper against the stop
 * line and the right-front wheel against the border line, and any later stop fires StopMidway.
 * OnDestroy checks the route, applies the no-stop deduction and restores the idle speed. In Exam
 * mode outside playback it also records the pass flag and shows the exam result with a top-camera
 * screenshot. _isParking and _angle are shared between the event handler, the frame check and the
 * steps.
 */
using System.Collections;
using System.Linq;
using Ixdelin.Base;
using Ixdelin.Controller;
using Ixdelin.Entity;
using Ixdelin.Event;
using Ixdelin.ExamManager;
using Ixdelin.Util;
using Ixdelin.Tasks;
using Ixdelin.Times;
using Ixdelin.Playback;
using HotFix_Project.Base;
using HotFix_Project.Subject2.Game.Area;
using HotFix_Project.Subject2.Game.Controller;
using HotFix_Project.Subject2.Manager;
using HotFix_Project.Util;
using Ixdelin.Component;
using Ixdelin.UI;
using UnityEngine;

namespace HotFix_Project.Subject2.Game.Exam
{
    public class SeveralRampsExam : Subject2Base
    {
        /// <summary>
        /// Task key used both to add the polling coroutine and to remove it, either from inside the
        /// coroutine or in OnDestroy.
        /// </summary>
        private const string RAYCAST_DISTANCE = "RAYCAST_DISTANCE";

        private Transform _frontBumper;
        private bool _isParking;
        /// <summary>
        /// Counts every true ParkingOrRunning event. A value of 1 marks the first stop for
        /// RayCastTest and RestartCar.
        /// </summary>
        private int _parkedCount;

        private Transform _rightFrontWheel;
        private RampsMessageData _messageData;

        private RCC_CarControllerV3 _carControllerV3;
        private Transform _car;

        private Vector3 _direction;
        /// <summary>
        /// Recomputed every frame by IsVehicleReverses. RestartCar also reads it to tell whether
        /// the car is moving backward.
        /// </summary>
        private float _angle;

        /// <summary>
        /// Accumulated backward travel. It is cleared by any frame that is not backward and by
        /// every stop.
        /// </summary>
        private float _distance;
        /// <summary>
        /// One-shot guards so each rollback deduction is applied only once.
        /// </summary>
        private bool _isShowMsg;
        private bool _isShowRearMsg;

        public override void Init()
        {
            _car = ExamBase.Instance.car;
            _carControllerV3 = ExamBase.Instance.carControllerV3;
            // The idle speed is raised for this exercise and set back to 5 in OnDestroy.
            _carControllerV3.idleSpeed = 50f;

            // Looked up by child name; Find returns null if the car has no child called
            // frontBumper.
            _frontBumper = _car.Find("frontBumper");
            _rightFrontWheel = _carControllerV3.FrontRightWheelTransform;

            // Unsubscribed in OnDestroy.
            TimeManager.Instance.onUpdate += Update;
            EventManager.RegisterEventListener("ParkingOrRunning", OnParking);

            if (ExamStore.check == CheckMode.Exam)
            {
                // Timing runs only in Exam mode, and OnDestroy ends it.
                TimeUtils.Start(ExamArea.SeveralRamps.ToString());
            }

            GetMessage();

            TaskManager.Instance.AddTask(RaycastDistance(), RAYCAST_DISTANCE, false, true);

            // Registered in this order, the stop check before the restart check, and both return
            // bool.
            StepManager.Instance.AddStep(StopCar);
            StepManager.Instance.AddStep(RestartCar);
        }

        public override void RemoveListener()
        {
            EventManager.RemoveEventListener("ParkingOrRunning", OnParking);
        }

        private void Update(float deltaTime)
        {
            IsVehicleReverses();
        }

        /// <summary>
        /// 获取到起步不能超过数据的坐标点
        /// </summary>
        private void GetMessage()
        {
            // Casts a ray of up to 10 units from the car toward LastPosition on the Area layer. If
            // the ray hits nothing, 100 points are deducted. If the hit has no RampsMessageData,
            // _messageData stays null and RaycastDistance skips each pass.
            Vector3 position = _car.position;
            Transform raycastTransformWithLayer = RaycastUtil.GetRaycastTransformWithLayer(position,
                _carControllerV3.LastPosition - position, 10f, 1 << LayerMask.NameToLayer("Area"));

            if (raycastTransformWithLayer != null)
            {
                _messageData = raycastTransformWithLayer.GetComponent<RampsMessageData>();
            }
            else
            {
                ExamBase.Instance.ReduceScore("未按照规定的路线行驶,扣一百分", 100);
            }
        }

        private void OnParking(EventData eventData)
        {
            // A true value also satisfies StopCar and ends the RaycastDistance loop.
            _isParking = (bool) eventData.data;
            if (_isParking)
            {
                _parkedCount++;
                // Each stop restarts rollback accumulation from zero.
                _distance = 0;
                EventManager.FireEvent("OpenOrCloseBorderCamera",
                    new BorderCamEventData {isActive = false, camType = EBorderCamType.Subject2Subject4});
                RayCastTest();
            }
        }

        private void IsVehicleReverses()
        {
            // _direction is the displacement since the last position. An angle above 90 degrees to
            // the car's forward vector counts as backward. For example, a car facing +z that moves
            // toward -z gives 180.
            _direction = _car.position - _carControllerV3.LastPosition;
            _angle = Vector3.Angle(_car.forward, _direction);
            if (_angle > 90f)
            {
                _distance += Vector3.Distance(_car.position, _carControllerV3.LastPosition);

                // Rollback of 0.1 deducts 10 points once. If it keeps going to 0.35, a further 100
                // is deducted once. If the first frame past 0.02 is already at 0.3 or more, only
                // the 100 applies.
                if (_distance > 0.02f && _distance < 0.3f && !_isShowMsg)
                {
                    Logs.Log("溜车未超过30厘米  " + _distance);
                    ExamBase.Instance.ReduceScore("车辆向后溜车,扣十分", 10);
                    _isShowMsg = true;
                }

                if (_distance >= 0.3f && !_isShowRearMsg)
                {
                    ExamBase.Instance.ReduceScore("车辆向后溜车超过30厘米,扣一百分", 100);
                    Logs.Log("溜车超过30厘米   " + _distance);
                    _isShowRearMsg = true;
                }
            }
            else
            {
                // Any frame that is not backward clears the total, so only continuous rollback
                // builds up.
                _distance = 0f;
            }
        }


        /// <summary>
        /// Polls every 0.1 s while the car is not parked. Once the car is within 2 units of the
        /// stop line it opens the border camera and removes its own task. If the ramp data or its
        /// stopLine is unset, that pass is skipped.
        /// </summary>
        private IEnumerator RaycastDistance()
        {
            WaitForSeconds delay = new WaitForSeconds(0.1f);
            while (!_isParking)
            {
                yield return delay;

                // On a skipped pass, the extra yield null waits one more frame on top of the
                // delay.
                if (!_messageData || !_messageData.stopLine)
                {
                    yield return null;
                    continue;
                }

                Vector3 pos = _messageData.stopLine.position;

                // The ray runs from the stop line toward the car on the Player layer, up to 20
                // units. A hit under 2 opens the border camera, and the coroutine removes itself
                // by its own key.
                float distance = RaycastUtil.GetRaycastDistanceWithLayer(pos, _car.position - pos, 20f,
                    1 << LayerMask.NameToLayer("Player"));
                if (distance > 0f && distance < 2f)
                {
                    EventManager.FireEvent("OpenOrCloseBorderCamera",
                        new BorderCamEventData {isActive = true, camType = EBorderCamType.Subject2Subject4});
                    TaskManager.Instance.RemoveTask(RAYCAST_DISTANCE);
                }
            }
        }

        private void RayCastTest()
        {
            //在第一次停车的时候进行判断,当前保险杠是否压到停车线;和右前轮距右侧压线超过30厘米就扣分
            if (_parkedCount == 1)
            {
                // Casts a ray straight down, up to 10 units, from the front bumper on the StopLine
                // layer. A hit tagged NearStopLine deducts 10, a hit with any other tag deducts
                // nothing, and no hit deducts 100.
                Transform raycastTransformWithLayer = RaycastUtil.GetRaycastTransformWithLayer(_frontBumper.position,
                    Vector3.down, 10f, 1 << LayerMask.NameToLayer("StopLine"));
                if (raycastTransformWithLayer != null)
                {
                    if (raycastTransformWithLayer.CompareTag("NearStopLine"))
                    {
                        ExamBase.Instance.ReduceScore("前保险杠距离停车线前后不超过50厘米,扣十分", 10);
                    }
                }
                else
                {
                    ExamBase.Instance.ReduceScore("汽车前保险杠未停到控制线,扣一百分", 100);
                }

                // Vector3.back is a world-space direction, not relative to the car. Only a
                // distance above 0.4 deducts 10, so a reading of 0.4 or less, including zero or
                // below, passes.
                float raycastDistanceWithLayer = RaycastUtil.GetRaycastDistanceWithLayer(_rightFrontWheel.position,
                    Vector3.back, 1000f, 1 << LayerMask.NameToLayer("BorderLine"));
                if (raycastDistanceWithLayer > 0.4f)
                {
                    ExamBase.Instance.ReduceScore("右前轮距边缘线30厘米以上,扣十分", 10);
                }
            }
            else
            {
                // Only the second and later stops reach this branch.
                EventManager.FireEvent("StopMidway", null);
            }
        }


        /// <summary>
        /// 检测车辆是否打左转向灯,起步过程中是否打转向灯
        /// </summary>
        /// <returns></returns>
        private bool RestartCar()
        {
            // Returns true once the car is not parked and is not moving backward. The light checks
            // apply only after the first stop. A light that is off with LightTime at 0 or less
            // deducts 10. A left light on for 3 seconds or less, for example 2, also deducts 10.
            bool isFirstStop = _parkedCount == 1;
            if (_angle < 90f && !_isParking)
            {
                Subject2LightManager lightManager = Subject2LightManager.Instance;
                if (lightManager.IsLighting == false && lightManager.LightTime <= 0 && isFirstStop == true)
                {
                    ExamBase.Instance.ReduceScore("起步未打左转向灯,扣十分", 10);
                }
                else if (lightManager.IsLighting)
                {
                    if (lightManager.Light == CarTurnLight.Left && lightManager.LightTime <= 3 && isFirstStop == true)
                    {
                        ExamBase.Instance.ReduceScore("打转向灯不足三秒钟,扣十分", 10);
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// 检测是否已经停车
        /// </summary>
        /// <returns></returns>
        private bool StopCar()
        {
            return _isParking;
        }

        /// <summary>
        /// Used as the dialog's retry action. It restarts the engine with the handbrake on, resets
        /// the score in Exam mode, moves the car back to the SeveralRamps start and fires
        /// PlayBackRec with true.
        /// </summary>
        private void ResetState()
        {
            EventManager.FireEvent("CancelStopCat", null);
            EventManager.FireEvent("ResetUIState", null);
            EventManager.FireEvent("SetSteerCircle", new EventData(){data = SteerCircle.NoCircle});
            _carControllerV3.StartEngine();
            _carControllerV3.handbrakeInput = 1f;

            if (ExamStore.check == CheckMode.Exam)
            {
                ScoreManager.Instance.ResetState();
            }

            AreaManager.Instance.ChangePosition(ExamArea.SeveralRamps.ToString());
            EventManager.FireEvent("PlayBackRec", new EventData {data = true});
        }

        private void CheckRoute()
        {
            // Skipped once ScoreManager reports isFinish.
            if (ScoreManager.Instance.isFinish)
            {
                return;
            }

            // Casts a ray of up to 5 units from the front-left wheel toward the rear-left wheel on
            // the Area layer. A hit on RampsMessageData deducts 100 points.
            Vector3 position = _carControllerV3.FrontLeftWheelTransform.position;
            Transform raycastTransformWithLayer = RaycastUtil.GetRaycastTransformWithLayer(position,
                _carControllerV3.RearLeftWheelTransform.position - position, 5f,
                1 << LayerMask.NameToLayer("Area"));
            if (raycastTransformWithLayer != null)
            {
                if (raycastTransformWithLayer.GetComponent<RampsMessageData>())
                {
                    Logs.LogInfo("未按规定路线行驶-----------");
                    ExamBase.Instance.ReduceScore("未按照规定的路线行驶,扣一百分", 100);
                }
            }
        }

        public override void OnDestroy()
        {
            CheckRoute();

            // If the car never stopped and the score is still 80 or more, 100 points are deducted.
            // A score below 80 gets no extra deduction here.
            if (_parkedCount < 1 && ScoreManager.Instance.Score >= 80)
            {
                ExamBase.Instance.ReduceScore("未定点停车,扣一百分", 100);
            }

            // TimeManager.Instance is checked for null before unsubscribing.
            if (TimeManager.Instance != null)
            {
                TimeManager.Instance.onUpdate -= Update;
            }

            TaskManager.Instance.RemoveTask(RAYCAST_DISTANCE);
            EventManager.FireEvent("OpenOrCloseBorderCamera",
                new BorderCamEventData {isActive = false, camType = EBorderCamType.Subject2Subject4});

            _carControllerV3.idleSpeed = 5f;
            SignController.Instance.Close();
            RemoveListener();

            if (ExamStore.check == CheckMode.Exam && !PlaybackManager.instance.isPlaybackState)
            {
                // The pass flag is stored before recording is stopped with PlayBackRec false.
                Playback_Settings.Instance.pass = ScoreManager.Instance.Score >= 80;
                EventManager.FireEvent("PlayBackRec", new EventData {data = false});

                EventManager.FireEvent("AbsoultStopCar", null);
                _carControllerV3.KillEngine();

                if (ExamStore.check == CheckMode.Exam)
                {
                    TimeUtils.End(ExamArea.SeveralRamps.ToString());
                }

                if (ScoreManager.Instance.Score >= 80)
                {
                    // The result dialog is built inside the screenshot callback, so it appears
                    // only after the top-camera shot returns. The two branches differ in head and
                    // isPass.
                    ScreenShotUtil.Instance.GetShot(_carControllerV3.topCamera, (texture2D) =>
                    {
                        ExamMessageEventData data = new ExamMessageEventData
                        {
                            head = "考试完成", title = "坡道起步",
                            currentTime = TimeUtils.GetTimeUseS(ExamArea.SeveralRamps.ToString()),
                            content = ScoreManager.Instance.Messages.Distinct().ToArray(), texture = texture2D,
                            score = ScoreManager.Instance.Score,
                            ExitEvent = Utils.BackToSubject2Home, ResetEvnt = ResetState, isPass = true
                        };

                        EventManager.FireEvent("ExamMessageBox", data);
                    }, 0f);
                }
                else
                {
                    ScreenShotUtil.Instance.GetShot(_carControllerV3.topCamera, (texture2D) =>
                    {
                        ExamMessageEventData data = new ExamMessageEventData
                        {
                            head = "考试失败", title = "坡道起步", score = ScoreManager.Instance.Score,
                            content = ScoreManager.Instance.Messages.Distinct().ToArray(),
                            currentTime = TimeUtils.GetTimeUseS(ExamArea.SeveralRamps.ToString()), texture = texture2D,
                            ExitEvent = Utils.BackToSubject2Home,
                            isPass = false, ResetEvnt = ResetState
                        };
                        EventManager.FireEvent("ExamMessageBox", data);
                    }, 0f);
                }
            }
        }
    }
}
