/*
 * Runs the curve-driving practice item as a chain of guidance steps. Setup finds the curve area
 * behind the car, then queues four step callbacks with StepManager. Each step flashes one part of
 * the course and returns true once a raycast shows the car has reached the matching point. The
 * steps share _isTaskWorked, which each clears on finishing so the next step runs its one-time
 * setup, and _isStepFinished, which the flashing coroutines poll. Parking and line events turn
 * into ScoreManager penalties, and OnDestroy tears everything down and, outside Exam check mode,
 * shows a result dialog whose retry action is ResetState.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixdelin.Base;
using Ixdelin.Component;
using Ixdelin.Controller;
using Ixdelin.Entity;
using Ixdelin.Event;
using Ixdelin.ExamManager;
using Ixdelin.Tasks;
using Ixdelin.Util;
using HotFix_Project.Base;
using HotFix_Project.Subject2.Game.Area;
using HotFix_Project.Subject2.Game.Controller;
using HotFix_Project.Subject2.Manager;
using UnityEngine;
using EventManager = Ixdelin.Event.EventManager;
using EventType = Ixdelin.Event.EventType;
using Logs = HotFix_Project.Util.Logs;
namespace HotFix_Project.Subject2.Game.Exam
{
    public class CurveDrivingFreeMode: Subject2Base
    {
        Transform _car;
        RCC_CarControllerV3 _carControllerV3;
        EventData _eventData;
        bool _isTeachingMode;

        bool _isParking;
        bool _isLock;
        bool _isTaskWorked;
        bool _isRemove;
        bool _isStepFinished;
        bool _isHighLighting;

        float _parkTime;

        CurveDrivingData _curveData;
        Transform _curve;

        const string HighLightCenterLineCoro = "HighLightCenterLineCoro";
        const string HighLightRightLineCoro = "HighLightRightLineCoro";
        const string HighLightLeftLineCoro = "HighLightLeftLineCoro";

        /// <summary>
        /// The car and controller are cached from ExamBase first because GetData raycasts from
        /// them. StepManager is cleared before the early return, so a run without curve data is
        /// left with no steps queued.
        /// </summary>
        public override void Init()
        {
            ExamBase baseInstance = Ixdelin.Base.Singleton<ExamBase>.Instance;
            _car = baseInstance.car;
            _carControllerV3 = baseInstance.carControllerV3;
            _eventData = new EventData();
            // Only Free mode starts from a full score here; in Teach and Exam modes this method
            // leaves the current ScoreManager score as it is.
            if (ExamStore.check == CheckMode.Free)
            {
                ScoreManager.Instance.ResetState();
            }
            GetData();
            _isTeachingMode = ExamStore.check == CheckMode.Teach;
            // Teach mode sends the CurveDriving area with InitGuidMessage; every OpenGuidDialog
            // below is likewise fired only in this mode.
            if (_isTeachingMode)
            {
                _eventData.data = ExamArea.CurveDriving;
                EventManager.FireEvent("InitGuidMessage", _eventData);
            }

            EventManager.RegisterEventListener("ParkingOrRunning", OnParking);
            EventManager.RegisterEventListener("PushCurveLine", OnPushLine);

            Ixdelin.Base.Singleton<StepManager>.Instance.ClearStep();
            // Without curve data there are no lines to guide along, so no step is added.
            if (!_curveData) return;
            // Steps are queued in this order: steer point, right line, left line, right middle
            // point. Each step that returns true has just set _isTaskWorked back to false, so the
            // next step's setup branch fires on its first call.
            Ixdelin.Base.Singleton<StepManager>.Instance.AddStep(HighLightSteerPoint);
            Ixdelin.Base.Singleton<StepManager>.Instance.AddStep(HighLightRightLine);
            Ixdelin.Base.Singleton<StepManager>.Instance.AddStep(HighLightLeftLine);
            Ixdelin.Base.Singleton<StepManager>.Instance.AddStep(HighLightRightMiddlePoint);
        }

        /// <summary>
        /// Removes exactly the two listeners Init registers; OnDestroy calls it.
        /// </summary>
        public override void RemoveListener()
        {
            EventManager.RemoveEventListener("PushCurveLine", OnPushLine);
            EventManager.RemoveEventListener("ParkingOrRunning", OnParking);
        }

        /// <summary>
        /// Last step. On its first call it moves the sign to the right point and, in Teach mode,
        /// opens a dialog. GetCurve keeps the parent of its last hit in _curve, so it returns null
        /// on an odd frame only while no hit has been stored or the stored transform has been
        /// destroyed.
        /// </summary>
        bool HighLightRightMiddlePoint()
        {
            if (!_isTaskWorked)
            {
                SignController.Instance.Move("RightPoint");
                if (_isTeachingMode)
                {
                    _eventData.data = "向右转";
                    EventManager.FireEvent("OpenGuidDialog", _eventData);
                }
                _isTaskWorked = true;
            }
            // Even frames are skipped; on odd frames it finishes once GetCurve yields no curve transform.
            _isStepFinished = Time.frameCount % 2 != 0 && GetCurve() == null;
            if (_isStepFinished)
            {
                _isTaskWorked = false;
            }
            return _isStepFinished;
        }


        /// <summary>
        /// Casts from the car along its last movement (position minus LastPosition), so the ray
        /// points where the car is heading; even frames skip the cast and return null. Any hit
        /// overwrites _curve with the hit's parent.
        /// </summary>
        Transform GetCurve()
        {
            Vector3 carPosition = _car.position;
            if (Time.frameCount % 2 == 0)
            {
                return null;
            }
            RayCastInfo rayCastInfo = RaycastUtil.GetRaycast(carPosition, carPosition - _carControllerV3.LastPosition, 10f);
            if (rayCastInfo != null)
            {
                Transform item = rayCastInfo.item;
                float distance = rayCastInfo.distance;

                _curve = item.parent;

                // Runs at most once until ResetState clears _isRemove. An Area-layer hit closer
                // than 4 removes the endless left-line coroutine by name, closes the sign and
                // hides the left line.
                if (!_isRemove && distance < 4f && item.gameObject.layer == LayerMask.NameToLayer("Area"))
                {
                    TaskManager.Instance.RemoveTask(HighLightLeftLineCoro);
                    _isRemove = true;
                    SignController.Instance.Close();
                    if (_isTeachingMode)
                    {
                        _eventData.data = "离开曲线区域";
                        EventManager.FireEvent("OpenGuidDialog", _eventData);
                    }
                    // Cleared after the coroutine is removed because OnLeftLineLight toggles this
                    // shared flag and may have left it true.
                    _isHighLighting = false;
                    _curveData.leftLine.gameObject.SetActive(false);
                }
            }

            // Unity's bool conversion treats a destroyed transform as false, so a destroyed _curve
            // comes back as a real null.
            return _curve ? _curve : null;
        }

        /// <summary>
        /// 高亮方向盘一下
        /// </summary>
        bool HighLightSteerPoint()
        {
            // First step. On its first call it points the sign at the steer point and starts
            // HighLightObj on the center line under HighLightCenterLineCoro, the name later used
            // to stop it.
            if (!_isTaskWorked)
            {
                SignController.Instance.Move("SteerPoint");
                TaskManager.Instance.AddTask(HighLightObj(_curveData.centerLine.gameObject), HighLightCenterLineCoro, false, true);
                if (_isTeachingMode)
                {
                    _eventData.data = "调整车身";
                    EventManager.FireEvent("OpenGuidDialog", _eventData);
                }
                _isTaskWorked = true;
            }
            // Finishes when the ray from the front-right wheel hits something at more than 0 and
            // less than 8. For example, a hit at 5.2 ends the step, while 8.0 or the even-frame
            // value -1 does not.
            float frontDistance = GetFrontDistance();
            _isStepFinished = frontDistance > 0f && frontDistance < 8f;
            // On finishing, the coroutine is removed by name, the center line is hidden and the
            // sign closed here, whatever the last toggle left shown.
            if (_isStepFinished)
            {
                _isTaskWorked = false;
                TaskManager.Instance.RemoveTask(HighLightCenterLineCoro);
                _curveData.centerLine.gameObject.SetActive(false);
                SignController.Instance.Close();
            }
            return _isStepFinished;
        }

        /// <summary>
        /// Returns -1 on even frames as a "no reading" value that fails every distance check.
        /// Otherwise it casts from the front-right wheel along the car's movement direction.
        /// </summary>
        float GetFrontDistance()
        {
            if (Time.frameCount % 2 == 0)
            {
                return -1f;
            }
            return RaycastUtil.GetRaycastDistance(_carControllerV3.FrontRightWheelTransform.position, _car.position - _carControllerV3.LastPosition, 10f);
        }

        /// <summary>
        /// Casts opposite to the last movement (LastPosition minus position), back the way the car
        /// came, limited to the Area layer by the mask 1 &lt;&lt; layer index. A hit fills
        /// _curveData from the hit's CurveDrivingData. No hit takes 100 points through
        /// ExamBase.ReduceScore and leaves _curveData null, so Init queues no steps.
        /// </summary>
        void GetData()
        {
            Vector3 carPosition = _car.position;
            Transform raycastTransformWithLayer = RaycastUtil.GetRaycastTransformWithLayer(carPosition, _carControllerV3.LastPosition - carPosition, 10f, 1 << LayerMask.NameToLayer("Area"));
            if (raycastTransformWithLayer != null)
            {
                Logs.Log(raycastTransformWithLayer.name);
                _curveData = raycastTransformWithLayer.GetComponent<CurveDrivingData>();
                if (!_curveData)
                {
                    Logs.LogError("未找到CurveDrivingData组件");
                }
            }
            else
            {
                Logs.Log("null");
                Ixdelin.Base.Singleton<ExamBase>.Instance.ReduceScore("未按照规定的路线行驶,扣一百分", 100);
            }
        }

        /// <summary>
        /// The event data must be a boxed bool. Stopping starts CalculateTime under the fixed name
        /// "CalculateTime"; moving again removes it and zeroes _parkTime, so the next stop counts
        /// from 0.
        /// </summary>
        void OnParking(EventData eventData)
        {
            _isParking = (bool)eventData.data;
            if (_isParking)
            {
                TaskManager.Instance.AddTask(CalculateTime(), "CalculateTime", false, true);
            }
            else
            {
                TaskManager.Instance.RemoveTask("CalculateTime");
                _parkTime = 0;
            }
        }

        /// <summary>
        /// Counts whole seconds while parked. Starting at 0, it waits 1s (1), waits 1s again (2),
        /// leaves the loop and fires StopMidway once. In the curve area ScoreManager turns that
        /// into a 5-point deduction. If the task is removed earlier, nothing fires.
        /// </summary>
        IEnumerator CalculateTime() {

            WaitForSeconds waitForSeconds = new WaitForSeconds(1f);
            while (_parkTime < 2f)
            {
                yield return waitForSeconds;
                _parkTime++;
            }
            if (_parkTime >= 2f)
            {
                Logs.Log("停车超过两秒，扣5分");
                EventManager.FireEvent("StopMidway");
            }
        }

        /// <summary>
        /// Turns a PushCurveLine event into one PushDeathLine keyed by this class's name. _isLock
        /// blocks later events for this instance, and ScoreManager also skips a key it has already
        /// recorded until ResetUIState clears its list.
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
        /// Second step. _isStepFinished is reset before the coroutine starts because the previous
        /// step left it true, and HighLightObj loops only while it is false.
        /// </summary>
        bool HighLightRightLine()
        {
            if (!_isTaskWorked)
            {
                SignController.Instance.Move("LeftFront");
                _isStepFinished = false;
                if (_isTeachingMode)
                {
                    EventManager.FireEvent("OpenGuidDialog", new EventData { data = "向左转" });
                }
                TaskManager.Instance.AddTask(HighLightObj(_curveData.rightLine.gameObject), HighLightRightLineCoro, false, true);
                _isTaskWorked = true;
            }
            // Finishes on an odd frame when the Point-layer ray finds the left line point at more
            // than 0 and less than 8. Firing HighLightBorderHintLine with true turns on the border
            // hint that OnLeftLineLight flashes during the next step.
            float leftPointDistance = GetLeftPointDistance();
            _isStepFinished = leftPointDistance > 0 && leftPointDistance < 8f;
            if (_isStepFinished)
            {
                _isTaskWorked = false;
                TaskManager.Instance.RemoveTask(HighLightRightLineCoro);
                _curveData.rightLine.gameObject.SetActive(false);
                SignController.Instance.Close();
                EventManager.FireEvent("HighLightBorderHintLine", new EventData { data = true });
            }
            return _isStepFinished;
        }

        /// <summary>
        /// Even frames return -1. Odd frames cast from the car toward _curveData.leftLinePoint on
        /// the Point layer only, passing 20f where the other casts pass 10f.
        /// </summary>
        float GetLeftPointDistance()
        {
            if (Time.frameCount % 2 == 0)
            {
                return -1f;
            }
            Vector3 carPosition = _car.position;
            return RaycastUtil.GetRaycastDistanceWithLayer(carPosition, _curveData.leftLinePoint.position - carPosition, 20f, 1 << LayerMask.NameToLayer("Point"));
        }

        /// <summary>
        /// Every highLightSpeed seconds it flips the shared _isHighLighting flag and sets obj to
        /// match. The sign follows only while it reports highlighting. The coroutine leaves on the
        /// first check after _isStepFinished turns true and leaves obj hidden.
        /// </summary>
        IEnumerator HighLightObj(GameObject obj)
        {
            WaitForSeconds delay = new WaitForSeconds(highLightSpeed);
            SignController sign = SignController.Instance;
            while (!_isStepFinished)
            {
                yield return delay;
                _isHighLighting = !_isHighLighting;
                obj.SetActive(_isHighLighting);
                if (sign.IsHighLighting)
                {
                    sign.SetSignActive(_isHighLighting);
                }
            }
            _isHighLighting = false;
            obj.SetActive(_isHighLighting);
        }

        /// <summary>
        /// Third step. It starts OnLeftLineLight, which never ends on its own and is stopped by
        /// name in GetCurve during the last step, or by StopTask.
        /// </summary>
        bool HighLightLeftLine()
        {
            if (!_isTaskWorked)
            {
                if (_isTeachingMode)
                {
                    EventManager.FireEvent("OpenGuidDialog", new EventData { data = "回正" });
                }
                TaskManager.Instance.AddTask(OnLeftLineLight(), HighLightLeftLineCoro, false, true);
                _isTaskWorked = true;
            }
            RayCastInfo borderHit = GetDistance();
            // A hit counts only if its parent's name equals the name of the left line's
            // grandparent. The null checks come first, so even frames, which give null, fail here.
            bool isCurveBorder = borderHit != null && borderHit.item != null && borderHit.item.transform.parent.name.Equals(_curveData.leftLine.parent.parent.name);
            // For example, a matching border 6.5 ahead of the front-left wheel ends the step, but
            // one 7.0 ahead does not.
            _isStepFinished = isCurveBorder && borderHit.distance > 0f && borderHit.distance < 7f;
            if (_isStepFinished)
            {
                // Clears _isTaskWorked for the final step and switches the border hint off, but
                // leaves OnLeftLineLight running.
                _isTaskWorked = false;
                EventManager.FireEvent("HighLightBorderHintLine", new EventData { data = false });
            }
            return _isStepFinished;
        }

        /// <summary>
        /// Same toggle as HighLightObj, applied to the left line. The sign follows while
        /// SignController reports highlighting, and the border lines follow while
        /// BorderLineController does. The loop has no exit, so the task must be removed by its
        /// name.
        /// </summary>
        IEnumerator OnLeftLineLight()
        {
            WaitForSeconds delay = new WaitForSeconds(highLightSpeed);
            SignController sign = SignController.Instance;
            BorderLineController border = BorderLineController.Instance;

            while (true)
            {
                yield return delay;
                _isHighLighting = !_isHighLighting;
                _curveData.leftLine.gameObject.SetActive(_isHighLighting);
                if (sign.IsHighLighting)
                {
                    sign.SetSignActive(_isHighLighting);
                }
                if (border.IsHighLighting)
                {
                    border.SetLineActive(_isHighLighting);
                }
            }
        }
        /// <summary>
        /// Returns null on even frames. Otherwise it returns a BorderLine-layer hit from the
        /// front-left wheel along the car's forward axis, not its movement direction as in the
        /// other casts.
        /// </summary>
        RayCastInfo GetDistance()
        {
            if (Time.frameCount % 2 == 0)
            {
                return null;
            }
            return RaycastUtil.GetRaycastWithLayer(_carControllerV3.FrontLeftWheelTransform.position, _car.forward, 10f, 1 << LayerMask.NameToLayer("BorderLine"));
        }

        /// <summary>
        /// Passed as the retry action of the result dialog. It restarts the engine with the
        /// handbrake fully on (1f) and clears _isRemove so GetCurve's leaving branch can run again.
        /// It resets the score only in Free mode, stops every flashing task and hides the lines
        /// before AreaManager moves the car back to the CurveDriving position.
        /// </summary>
        void ResetState()
        {
            EventManager.FireEvent("CancelStopCat");
            EventManager.FireEvent("ResetUIState");
            EventManager.FireEvent("SetSteerCircle", new EventData { data = SteerCircle.empty });
            _carControllerV3.StartEngine();
            _carControllerV3.handbrakeInput = 1f;
            _isRemove = false;
            // The score is reset only in Free mode; in other modes a retry keeps it.
            if (ExamStore.check == CheckMode.Free)
            {
                ScoreManager.Instance.ResetState();
            }
            StopTask();
            HighLightOff();
            AreaManager.Instance.ChangePosition(ExamArea.CurveDriving.ToString());
        }

        /// <summary>
        /// Casts from the front-left wheel toward the rear-left wheel on the Area layer. If that
        /// short ray hits an object carrying CurveDrivingData, 100 points are taken.
        /// </summary>
        void CheckRoute()
        {
            Vector3 carPosition = _carControllerV3.FrontLeftWheelTransform.position;
            Transform raycastTransformWithLayer = RaycastUtil.GetRaycastTransformWithLayer(carPosition, _carControllerV3.RearLeftWheelTransform.position - carPosition, 5f, 1 << LayerMask.NameToLayer("Area"));
            if (raycastTransformWithLayer != null && raycastTransformWithLayer.GetComponent<CurveDrivingData>())
            {
                Logs.LogInfo("未按规定路线行驶-----------");
                Ixdelin.Base.Singleton<ExamBase>.Instance.ReduceScore("未按照规定的路线行驶,扣一百分", 100);
            }
        }

        /// <summary>
        /// Stops the three flashing coroutines by the names they were started under.
        /// </summary>
        void StopTask()
        {
            TaskManager.Instance.RemoveTask(HighLightCenterLineCoro);
            TaskManager.Instance.RemoveTask(HighLightRightLineCoro);
            TaskManager.Instance.RemoveTask(HighLightLeftLineCoro);
        }

        /// <summary>
        /// The flag is cleared before the null check, so it resets even when no curve data was
        /// found. With data present, the sign, the border hint and all three lines are switched
        /// off.
        /// </summary>
        void HighLightOff()
        {
            _isHighLighting = false;
            if (!_curveData)
            {
                return;
            }
            SignController.Instance.Close();
            EventManager.FireEvent("HighLightBorderHintLine", new EventData { data = false });
            _curveData.centerLine.gameObject.SetActive(false);
            _curveData.leftLine.gameObject.SetActive(false);
            _curveData.rightLine.gameObject.SetActive(false);
        }

        /// <summary>
        /// CheckRoute runs before any teardown, so its penalty is already in the score the dialog
        /// reads. Listeners, steps, tasks and highlights are then cleared. In Exam check mode it
        /// stops there; otherwise the car is stopped, the engine killed and the practice dialog
        /// raised.
        /// </summary>
        public override void OnDestroy()
        {
            EventManager.FireEvent("CloseGuidDialog");
            CheckRoute();
            RemoveListener();
            Ixdelin.Base.Singleton<StepManager>.Instance.ClearStep();
            StopTask();
            HighLightOff();
            if (ExamStore.check == CheckMode.Exam)
            {
                return;
            }
            EventManager.FireEvent("AbsoultStopCar");
            _carControllerV3.KillEngine();
            // 80 points or more is a pass.
            if (ScoreManager.Instance.Score >= 80)
            {
                // Both branches build the same dialog apart from isPass. Messages are passed with
                // duplicates removed, and ResetState is passed as the retry action.
                EventManager.FireEvent("PracticeEndMessageBox", new PracticeMessageEventData
                {
                    head = "练习完成",
                    title = "练习项目: 曲线行驶",
                    time = "练习时间:" + TimeUtils.GetTimeUseS(ExamArea.CurveDriving.ToString()),
                    strs = ScoreManager.Instance.Messages.Distinct().ToArray(),
                    ExitEvent = Utils.BackToSubject2Home,
                    ResetEvnt = ResetState,
                    isPass = true
                });
            }
            else
            {
                EventManager.FireEvent("PracticeEndMessageBox", new PracticeMessageEventData
                {
                    head = "练习完成",
                    title = "练习项目: 曲线行驶",
                    strs = ScoreManager.Instance.Messages.Distinct().ToArray(),
                    ExitEvent = Utils.BackToSubject2Home,
                    time = "练习时间:" + Ixdelin.Util.TimeUtils.GetTimeUseS(ExamArea.CurveDriving.ToString()),
                    ResetEvnt = ResetState,
                    isPass = false
                });
            }
        }
    }
}
