/*
 * Runs the right-angle turn exercise as a chain of flashing guide lines driven by shared flags.
 * Init registers listeners and calls GetData, which finds the RightTurnData under the car and
 * starts the right-line task. That task measures the car's distance to the front line each tick:
 * under 5.5 it opens the border camera and left handle once, and under 3.6 it hands over to the
 * front-line task. The front-line task flashes leftFrontLine until that line shows in the left
 * mirror camera, then starts a last task that flashes it while _isTurned holds. OnDestroy stops
 * the tasks, checks the route and, outside Free mode, stops the car and shows a result dialog
 * whose retry action is ResetState.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixdelin.Base;
using Ixdelin.Controller;
using Ixdelin.Entity;
using Ixdelin.Event;
using Ixdelin.ExamManager;
using Ixdelin.Util;
using Ixdelin.Tasks;
using HotFix_Project.Base;
using HotFix_Project.Subject2.Game.Area;
using HotFix_Project.Subject2.Game.Controller;
using HotFix_Project.Subject2.Manager;
using HotFix_Project.Util;
using Ixdelin.Times;
using Ixdelin.UI;
using Ixdelin.Component;
using UnityEngine;

namespace HotFix_Project.Subject2.Game.Exam
{
    public class RightAngleTurnFreeMode : Subject2Base
    {
        /// <summary>
        /// Whichever flashing coroutine is running flips this flag each tick and uses it as the
        /// visible state of its line, so each new task clears it first.
        /// </summary>
        private bool _isHighLighting;
        /// <summary>
        /// Set once leftFrontLine is seen in the left mirror camera. It ends the HighLightFrontLine
        /// loop and keeps HighLightLeftFrontLine looping, and it is cleared in OnDestroy.
        /// </summary>
        private bool _isTurned;
        private bool _isTeachingMode;
        /// <summary>
        /// Makes the turn-signal check in SteerChange run only once per attempt. Init and
        /// ResetState clear it.
        /// </summary>
        private bool _isLighted;
        /// <summary>
        /// One-shot guard so the border camera and left handle are opened by the first close
        /// reading only.
        /// </summary>
        private bool _openBorder;

        private RightTurnData _rightTurnData;
        private RCC_CarControllerV3 _carControllerV3;

        /// <summary>
        /// Set when the car comes within 3.6 of the front line, which ends the HighLightRightLine
        /// loop.
        /// </summary>
        private bool _isNearLine;

        /// <summary>
        /// Keys under which the three flashing coroutines are added to TaskManager, so that
        /// StopTask can remove them by name.
        /// </summary>
        private const string HighLightRightLineCoro = "HighLightRightLineCoro";
        private const string HighLightFrontLineCoro = "HighLightFrontLineCoro";
        private const string HighLightLeftFrontLineCoro = "HighLightLeftFrontLineCoro";


        public override void Init()
        {
            // Both listeners are removed in RemoveListener, which OnDestroy calls.
            EventManager.RegisterEventListener("ParkingOrRunning", OnParking);
            EventManager.RegisterEventListener("SteerChange", SteerChange);
            _openBorder = true;
            // Must be assigned before GetData, which reads LastPosition from it.
            _carControllerV3 = ExamBase.Instance.carControllerV3;
            GetData();
            if (ExamStore.check == CheckMode.Exam)
            {
                ScoreManager.Instance.ResetState();
            }

            _isLighted = false;

            _isTeachingMode = ExamStore.check == CheckMode.Teach;

            if (_isTeachingMode)
            {
                EventManager.FireEvent("InitGuidMessage", new EventData {data = ExamArea.RightAngleTurn});
            }
        }

        public override void RemoveListener()
        {
            EventManager.RemoveEventListener("ParkingOrRunning", OnParking);
            EventManager.RemoveEventListener("SteerChange", SteerChange);
        }

        private void GetData()
        {
   
            // Casts a ray of up to 5 units, on the Area layer only, from the tagged Area object's
            // position toward LastPosition minus the car position. A hit must carry RightTurnData.
            // If it does not, the error is logged and no flashing starts, so _rightTurnData stays
            // null. If the ray hits nothing, 100 points are deducted.
            Transform area = GameObject.FindWithTag("Area").transform;
            Transform car = ExamBase.Instance.car;
            Transform raycastTransformWithLayer = RaycastUtil.GetRaycastTransformWithLayer(area.position,
                _carControllerV3.LastPosition - car.position, 5f, 1 << LayerMask.NameToLayer("Area"));
            if (raycastTransformWithLayer != null)
            {
                _rightTurnData = raycastTransformWithLayer.GetComponent<RightTurnData>();
                if (!_rightTurnData)
                {
                    Logs.LogError("未找到RightTurnData组件");
                    return;
                }

                TaskManager.Instance.AddTask(HighLightRightLine(_rightTurnData.rightLine.gameObject),
                    HighLightRightLineCoro, false, true);
            }
            else
            {
                ExamBase.Instance.ReduceScore("未按照规定的路线行驶,扣一百分", 100);
            }
        }

        private IEnumerator HighLightRightLine(GameObject obj)
        {
            // The front line's position is read once, when the coroutine starts.
            Vector3 position = _rightTurnData.frontLine.position;
            if (_isTeachingMode)
            {
                EventManager.FireEvent("OpenGuidDialog", new EventData {data = "向右调整方向盘"});
            }

            SignController sign = SignController.Instance;
            sign.Move("SteerPoint");
            // One WaitForSeconds of highLightSpeed is reused, so the line blinks on and off at
            // that period.
            WaitForSeconds delay = new WaitForSeconds(highLightSpeed);
            Transform car = ExamBase.Instance.car;
            while (!_isNearLine)
            {
                yield return delay;
                _isHighLighting = !_isHighLighting;
                obj.SetActive(_isHighLighting);
                // The sign follows the blink only while it reports IsHighLighting.
                if (sign.IsHighLighting)
                {
                    sign.SetSignActive(_isHighLighting);
                }

                // The ray runs from the front line toward the car on the Player layer, up to 10
                // units. Only a positive distance is passed on, so a reading of zero or less skips
                // the check for that tick.
                float distance = RaycastUtil.GetRaycastDistanceWithLayer(position,
                    car.position - position, 10f, 1 << LayerMask.NameToLayer("Player"));

               
                if (distance > 0)
                {
                    CheckHighLightRight(distance);
                }
            }

            // After the loop ends, the right line is left hidden.
            _isHighLighting = false;
            obj.SetActive(false);
        }

        /// <summary>
        /// Two thresholds give three stages. At 4.0 only the first block runs, and only while
        /// _openBorder is set. At 3.0 the front-line task starts and _isNearLine ends the caller's
        /// loop. If the first reading is already 3.0, both blocks run in the same call.
        /// </summary>
        private void CheckHighLightRight(float distance)
        {
            if (distance < 5.5f && _openBorder)
            {
                SignController.Instance.Close();
                EventManager.FireEvent("OpenOrCloseBorderCamera",
                    new BorderCamEventData {isActive = true, camType = EBorderCamType.Subject2Subject3});
                EventManager.FireEvent("OpenOrCloseLeftHandle", new EventData {data = true});
                // The teaching prompt is delayed by 1 second after the border camera opens.
                TaskManager.Instance.WaitTimeTodo(1f, () =>
                {
                    if (_isTeachingMode)
                    {
                        EventManager.FireEvent("OpenGuidDialog", new EventData {data = "左转"});
                    }
                }, false);
                _openBorder = false;
            }

            if (distance < 3.6f)
            {
                // The shared blink flag is cleared so the new task starts from the hidden state.
                _isHighLighting = false;
                TaskManager.Instance.AddTask(HighLightFrontLine(), HighLightFrontLineCoro, false, true);
                _isNearLine = true;
            }
        }

        private IEnumerator HighLightFrontLine()
        {
            WaitForSeconds delay = new WaitForSeconds(highLightSpeed);

            while (!_isTurned)
            {
                yield return delay;
                _isHighLighting = !_isHighLighting;
                _rightTurnData.leftFrontLine.gameObject.SetActive(_isHighLighting);
                // The mirror check runs after each toggle. Once it succeeds, the border camera and
                // left handle are closed and the last flashing task is added. This loop then exits
                // at its next condition check.
                if (Utils.IsPartInCamera(_carControllerV3.leftMirrorCamera, _rightTurnData.leftFrontLine))
                {
                    _isTurned = true;
                    EventManager.FireEvent("OpenOrCloseBorderCamera",
                        new BorderCamEventData {isActive = false, camType = EBorderCamType.Subject2Subject3});
                    EventManager.FireEvent("OpenOrCloseLeftHandle", new EventData {data = false});
                    TaskManager.Instance.AddTask(HighLightLeftFrontLine(), HighLightLeftFrontLineCoro,
                        false, true);
                }
            }

            _isHighLighting = false;
            _rightTurnData.leftFrontLine.gameObject.SetActive(_isHighLighting);
        }

        private IEnumerator HighLightLeftFrontLine()
        {
            if (_isTeachingMode)
            {
                EventManager.FireEvent("OpenGuidDialog", new EventData {data = "回正"});
            }

            WaitForSeconds delay = new WaitForSeconds(highLightSpeed);
            // Keeps blinking until _isTurned is cleared in OnDestroy or StopTask removes this
            // task.
            while (_isTurned)
            {
                yield return delay;
                _isHighLighting = !_isHighLighting;
                _rightTurnData.leftFrontLine.gameObject.SetActive(_isHighLighting);
            }

            _isHighLighting = false;
            _rightTurnData.leftFrontLine.gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns early when GetData found no RightTurnData, so the line references are never
        /// touched in that case.
        /// </summary>
        private void HighLightOff()
        {
            _isHighLighting = false;
            if (!_rightTurnData)
            {
                return;
            }
            
            SignController.Instance.Close();
            _rightTurnData.frontLine.gameObject.SetActive(false);
            _rightTurnData.leftFrontLine.gameObject.SetActive(false);
            _rightTurnData.rightLine.gameObject.SetActive(false);
        }

        /// <summary>
        /// Passed to the result dialog as the retry action. It restarts the engine with the
        /// handbrake on, moves the car back to the RightAngleTurn start, and stops all three flashing
        /// tasks.
        /// </summary>
        private void ResetState()
        {
            EventManager.FireEvent("CancelStopCat", null);
            EventManager.FireEvent("ResetUIState", null);
            EventManager.FireEvent("SetSteerCircle", new EventData(){data = SteerCircle.NoCircle});
            _carControllerV3.StartEngine();
            _carControllerV3.handbrakeInput = 1f;
            _isLighted = false;

            // Lines are hidden and the sign is closed before the car is moved back to the
            // RightAngleTurn start position.
            HighLightOff();
            AreaManager.Instance.ChangePosition(ExamArea.RightAngleTurn.ToString());

            if (ExamStore.check == CheckMode.Exam)
            {
                ScoreManager.Instance.ResetState();
            }

            EventManager.FireEvent("OpenOrCloseBorderCamera",
                new BorderCamEventData {isActive = false, camType = EBorderCamType.Subject2Subject3});
            EventManager.FireEvent("OpenOrCloseLeftHandle", new EventData {data = false});
            // Removing the tasks last makes sure no coroutine still holding the old flag state
            // keeps blinking after the reset.
            StopTask();
        }

        private void StopTask()
        {
            TaskManager.Instance.RemoveTask(HighLightRightLineCoro);
            TaskManager.Instance.RemoveTask(HighLightFrontLineCoro);
            TaskManager.Instance.RemoveTask(HighLightLeftFrontLineCoro);
        }

        /// <summary>
        /// 检测直角转弯是否按照规定路线行驶
        /// </summary>
        private void CheckRoute()
        {
            // Casts a ray of up to 5 units from the front-left wheel toward the rear-left wheel on
            // the Area layer. If the object it hits carries RightTurnData, 100 points are
            // deducted.
            Vector3 position = _carControllerV3.FrontLeftWheelTransform.position;
            Transform raycastTransformWithLayer = RaycastUtil.GetRaycastTransformWithLayer(position,
                _carControllerV3.RearLeftWheelTransform.position - position, 5f,
                1 << LayerMask.NameToLayer("Area"));
            if (raycastTransformWithLayer != null)
            {
                if (raycastTransformWithLayer.GetComponent<RightTurnData>())
                {
                    Logs.LogInfo("未按规定路线行驶-----------");
                    ExamBase.Instance.ReduceScore("未按照规定的路线行驶,扣一百分", 100);
                }
            }
        }

        public override void OnDestroy()
        {
            // Tasks are stopped and lines hidden before the route check and the listener removal.
            // The result dialog comes last.
            _isTurned = false;
            StepManager.Instance.ClearStep();
            StopTask();
            HighLightOff();
            CheckRoute();
            RemoveListener();
            EventManager.FireEvent("ShowMessage", null);
            // Teach and Exam modes both stop the car and show the dialog. Free mode shows
            // nothing.
            if (ExamStore.check != CheckMode.Free)
            {
                EventManager.FireEvent("AbsoultStopCar", null);
                // The engine is killed here; the dialog's retry action, ResetState, starts it
                // again.
                _carControllerV3.KillEngine();

                PracticeMessageEventData data;
                // 80 points or more gets isPass = true.
                if (ScoreManager.Instance.Score >= 80)
                {
                    // Score messages are deduplicated with Distinct. The two branches differ only
                    // in isPass.
                    data = new PracticeMessageEventData
                    {
                        head = "练习完成", title = "练习项目: 直角转弯",
                        time = "练习时间:" + TimeUtils.GetTimeUseS(ExamArea.RightAngleTurn.ToString()),
                        strs = ScoreManager.Instance.Messages.Distinct().ToArray(),
                        ExitEvent = Utils.BackToSubject2Home,
                        ResetEvnt = ResetState, isPass = true
                    };

                    EventManager.FireEvent("PracticeEndMessageBox", data);
                }
                else
                {
                    data = new PracticeMessageEventData
                    {
                        head = "练习完成", title = "练习项目: 直角转弯",
                        strs = ScoreManager.Instance.Messages.Distinct().ToArray(),
                        ExitEvent = Utils.BackToSubject2Home,
                        time = "练习时间:" + TimeUtils.GetTimeUseS(ExamArea.RightAngleTurn.ToString()),
                        ResetEvnt = ResetState, isPass = false
                    };

                    EventManager.FireEvent("PracticeEndMessageBox", data);
                }
            }
        }

        private void OnParking(EventData eventData)
        {
            // The event payload is cast straight to bool. Every stop, not only the first, fires
            // StopMidway.
            bool isStop = (bool) eventData.data;
            if (isStop)
            {
                EventManager.FireEvent("StopMidway", null);
            }
        }

        private void SteerChange(EventData eventData)
        {
            // A steer input below -180 triggers one check. For example, -200 with no light on
            // deducts 10 points. _isLighted is set either way, so later steering is never checked
            // again until ResetState clears it.
            float steerInput = ((EventSteerData) eventData).steerInput;
            if (steerInput < -180f && !_isLighted)
            {
                if (Subject2LightManager.Instance.IsLighting == false)
                {
                    ExamBase.Instance.ReduceScore("未打转向灯,扣十分", 10);
                }

                _isLighted = true;
            }
        }
    }
}
