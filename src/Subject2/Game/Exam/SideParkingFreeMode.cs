/*
 * Guides and scores the side-parking item as a chain of per-frame step predicates registered with
 * StepManager. The chain covers approaching the push line, a first stop on the right line,
 * reversing while catching the front and back points in the mirrors, nearing the border line,
 * stopping in the bay, moving off with a turn signal, and driving out past the left line. Steps
 * share _isTaskWorked to run their entry actions once, and they share _isStepFinished for their
 * result. ParkingOrRunning events feed _parkedCount, which drives both step progress and
 * deductions. Named highlight tasks blink the bay's lines and points, sharing _isHighLighting.
 * OnDestroy scores the run and, outside exam mode, shows the practice result.
 */
using System.Collections;
using System.Linq;
using Ixdelin.Base;
using Ixdelin.Component;
using Ixdelin.Entity;
using Ixdelin.Event;
using Ixdelin.ExamManager;
using Ixdelin.Tasks;
using HotFix_Project.Subject2.Game.Controller;
using HotFix_Project.Subject2.Manager;
using UnityEngine;
using Ixdelin.Controller;
using Ixdelin.Util;
using Ixdelin.UI;
using Ixdelin.Bridge;
using HotFix_Project.Subject2.Game.Area;
using HotFix_Project.Util;

namespace HotFix_Project.Subject2.Game.Exam
{
    public class SideParkingFreeMode : Subject2Base
    {
        /// <summary>
        /// Set by the PushBorderLine event. A first stop made while it is false counts as stopping
        /// midway.
        /// </summary>
        private bool _pushedLine;

        /// <summary>
        /// Accepted stops: 1 is the stop on the right line, 2 is the stop in the bay, and any
        /// further stop fires StopMidway.
        /// </summary>
        private int _parkedCount;

        /// <summary>
        /// True while the car is stopped, per the last ParkingOrRunning payload. The reversing
        /// steps wait while it is set.
        /// </summary>
        private bool _isParking;

        private SideParkingData _sideParkingData;

        /// <summary>
        /// Blink phase shared by every highlight coroutine and by the steps that switch a highlight
        /// off. Each coroutine except HighLightFrontPoint resets it to false before blinking.
        /// </summary>
        private bool _isHighLighting;

        private bool _isStepFinished;

        /// <summary>
        /// Lets a step run its entry actions (guide dialog, sign, highlight task) once. A finishing
        /// step clears it so the next step's entry actions run.
        /// </summary>
        private bool _isTaskWorked;

        /// <summary>
        /// Distances from the left wheels back to the border line, measured at the second stop.
        /// </summary>
        private float _lfDistance;

        private float _lrDistance;

        private RCC_CarControllerV3 _carControllerV3;

        private Transform _car;

        private bool _isTeachingMode;

        /// <summary>
        /// Names under which the highlight coroutines are added to TaskManager, so a later step or
        /// StopTask can remove them by name.
        /// </summary>
        private const string HIGH_LIGHT_FRONT_POINT = "HIGH_LIGHT_FRONT_POINT";

        private const string HIGH_LIGHT_BACK_POINT = "HIGH_LIGHT_BACK_POINT";

        private const string HIGH_LIGHT_RIGHT_LINE = "HIGH_LIGHT_RIGHT_LINE";

        private const string HIGH_LIGHT_LEFT_LINE = "HIGH_LIGHT_LEFT_LINE";

        public override void Init()
        {
            _car = ExamBase.Instance.car;
            _carControllerV3 = ExamBase.Instance.carControllerV3;
            _parkedCount = 0;
            // Both listeners must be removed again through RemoveListener, which OnDestroy calls.
            EventManager.RegisterEventListener("PushBorderLine", OnPushBorderLine);
            EventManager.RegisterEventListener("ParkingOrRunning", OnParking);
            GetData();

            // In free mode the score starts fresh for this item. Other modes leave ScoreManager
            // untouched here.
            if (ExamStore.check == CheckMode.Free) ScoreManager.Instance.ResetState();

            _isTeachingMode = ExamStore.check == CheckMode.Teach;
            if (_isTeachingMode)
            {
                EventManager.FireEvent("InitGuidMessage", new EventData { data = ExamArea.SideParking });
            }

            // Old steps are cleared before the early return, so a failed area lookup leaves no
            // stale steps behind.
            StepManager.Instance.ClearStep();
            // Without parking data there are no lines or points to guide by, so no step is added.
            if (!_sideParkingData) return;
            // Each step relies on state left by the one registered before it. For example,
            // FirstParked removes the right-line task that NearLine started, and StopInGarage
            // waits on the count FirstParked first required.
            StepManager.Instance.AddStep(NearLine);
            StepManager.Instance.AddStep(FirstParked);
            StepManager.Instance.AddStep(CatchLeftFrontPoint);
            StepManager.Instance.AddStep(CatchRightPoint);
            StepManager.Instance.AddStep(NearBorderLine);
            StepManager.Instance.AddStep(StopInGarage);
            StepManager.Instance.AddStep(BeforeStart);
            StepManager.Instance.AddStep(GuidLightLeftLine);
        }

        public override void RemoveListener()
        {
            EventManager.RemoveEventListener("PushBorderLine", OnPushBorderLine);
            EventManager.RemoveEventListener("ParkingOrRunning", OnParking);
        }

        private void OnPushBorderLine(EventData eventData)
        {
            _pushedLine = (bool)eventData.data;
        }

        /// <summary>
        /// Casts up to 5 units from the car toward its previous position on the Area layer, and
        /// takes the lines and points from the hit area's SideParkingData. With no hit, 100 points
        /// are deducted and _sideParkingData stays unset, so Init adds no steps.
        /// </summary>
        private void GetData()
        {
            var carPos = _car.position;
            var area = RaycastUtil.GetRaycastTransformWithLayer(carPos, _carControllerV3.LastPosition - carPos,
                5f, 1 << LayerMask.NameToLayer("Area"));
            if (area)
            {
                _sideParkingData = area.GetComponent<SideParkingData>();
                if (!_sideParkingData) Logs.LogError("未找到SideParkingData组件");
            }
            else ExamBase.Instance.ReduceScore("未按照规定的路线行驶,扣一百分", 100);
        }

        /// <summary>
        /// Car position at the last checked frame. pos - _lastPosition gives the travel direction
        /// for the forward casts. While it is still zero, the first direction is just the car's
        /// position vector, and GuidLightLeftLine treats zero as not yet recorded.
        /// </summary>
        private Vector3 _lastPosition = Vector3.zero;

        private bool NearLine()
        {
            // Entry actions: teaching hint, the sign moved to RightMiddlePoint, and the right line
            // set blinking.
            if (!_isTaskWorked)
            {
                if (_isTeachingMode)
                {
                    EventManager.FireEvent("OpenGuidDialog", new EventData { data = "向右调整方向盘" });
                }

                SignController.Instance.Move("RightMiddlePoint");
                TaskManager.Instance.AddTask(HighLightRightLine(), HIGH_LIGHT_RIGHT_LINE);
                _isTaskWorked = true;
            }

            //每两帧检查一次
            if (Time.frameCount % 2 == 0)
            {
                return false;
            }

            // Even frames return before _lastPosition is updated, so the travel direction spans
            // two frames of movement.
            var pos = _car.position;
            // Casts 10 units along the travel direction. The step finishes once a PushLine-tagged
            // object is hit between 0 and 6 units ahead, for example at 4.5 but not at 7.
            var distanceT = RaycastUtil.GetRaycast(pos, pos - _lastPosition, 10f);
            if (distanceT != null)
            {
                if (distanceT.item.CompareTag("PushLine") && (distanceT.distance > 0 && distanceT.distance < 6f))
                {
                    _isStepFinished = true;
                }
            }

            if (_isStepFinished)
            {
                // Clearing the flag lets FirstParked run its entry actions on its first call.
                _isTaskWorked = false;
            }

            _lastPosition = _car.position;
            return _isStepFinished;
        }

        private bool FirstParked()
        {
            if (!_isTaskWorked)
            {
                if (_isTeachingMode)
                {
                    EventManager.FireEvent("OpenGuidDialog", new EventData { data = "停车到右边线上" });
                }

                // Entry actions: stop the right-line blink, hide the line whatever its phase,
                // start blinking the front point and close the sign.
                TaskManager.Instance.RemoveTask(HIGH_LIGHT_RIGHT_LINE);
                _isHighLighting = false;
                _sideParkingData.rightLine.gameObject.SetActive(_isHighLighting);
                TaskManager.Instance.AddTask(HighLightFrontPoint(), HIGH_LIGHT_FRONT_POINT);
                SignController.Instance.Close();
                _isTaskWorked = true;
            }

            // OnParking rolls back a stop made before PushBorderLine reported true, so the count
            // only reaches 1 for a valid first stop.
            _isStepFinished = _parkedCount == 1;
            if (_isStepFinished)
            {
                TaskManager.Instance.RemoveTask(HIGH_LIGHT_FRONT_POINT);
                _isHighLighting = false;
                // The front point is hidden here, and CatchLeftFrontPoint restarts its blink once
                // it is in the mirror.
                _sideParkingData.frontPoint.gameObject.SetActive(_isHighLighting);
                _isTaskWorked = false;
                if (_isTeachingMode)
                {
                    EventManager.FireEvent("OpenGuidDialog", new EventData { data = "开始倒车" });
                }
            }

            return _isStepFinished;
        }

        private bool CatchLeftFrontPoint()
        {
            // Runs only while the controller's direction is -1 and the car is not stopped.
            if (_carControllerV3.direction != -1 || _isParking) return false;
            if (Time.frameCount % 2 == 0)
            {
                return false;
            }

            // Two conditions are combined. The front point must be visible in the right mirror
            // camera, and a ray from the point toward the rear right wheel must hit the Player
            // layer within 10 units.
            var isInView = Utils.IsVisibleInCamera(_carControllerV3.rightMirrorCamera, _sideParkingData.frontPoint);
            var pos = _sideParkingData.frontPoint.position;
            var distanceRaycast =
                RaycastUtil.GetRaycastWithLayer(pos,
                    _carControllerV3.RearRightWheelTransform.position - pos, 10f,
                    1 << LayerMask.NameToLayer("Player"));
            if (distanceRaycast != null)
            {
                if (isInView)
                {
                    // Restarts the front-point blink once. _isTaskWorked stays set until the step
                    // ends, so the task is not added twice.
                    if (!_isTaskWorked)
                    {
                        TaskManager.Instance.AddTask(HighLightFrontPoint(), HIGH_LIGHT_FRONT_POINT);
                        _isTaskWorked = true;
                    }

                    // For example, a hit at 2.4 units ends the step, while one at 3.5 keeps
                    // waiting.
                    if (distanceRaycast.distance < 3f)
                    {
                        _isTaskWorked = false;
                        return true;
                    }
                }
            }

            return false;
        }

        private bool CatchRightPoint()
        {
            if (_carControllerV3.direction != -1 || _isParking) return false;
            if (Time.frameCount % 2 == 0)
            {
                return false;
            }

            // The step finishes when the back point shows in the left mirror camera, or when a
            // 5-unit cast backwards from the rear right wheel hits the BorderLine layer, whichever
            // happens first.
            var isInView = Utils.IsVisibleInCamera(_carControllerV3.leftMirrorCamera, _sideParkingData.backPoint);
            var rearRightRaycast =
                RaycastUtil.GetRaycastTransformWithLayer(_carControllerV3.RearRightWheelTransform.position,
                    -_car.forward, 5f, 1 << LayerMask.NameToLayer("BorderLine"));
            if (rearRightRaycast != null) isInView = true;
            if (isInView)
            {
                // Swaps the front-point blink for the back-point blink. HighLightRightPoint hides
                // the front point first, so it is not left lit mid-blink.
                TaskManager.Instance.RemoveTask(HIGH_LIGHT_FRONT_POINT);
                if (_isTeachingMode)
                {
                    EventManager.FireEvent("OpenGuidDialog", new EventData { data = "回正" });
                }

                TaskManager.Instance.AddTask(HighLightRightPoint(), HIGH_LIGHT_BACK_POINT);
                return true;
            }

            return false;
        }

        private bool NearBorderLine()
        {
            if (Time.frameCount % 2 == 0)
            {
                return false;
            }

            // Distance from the rear left wheel backwards to the BorderLine layer, up to 5 units.
            // The step ends inside 1 unit: 0.8 ends it, but 1.2, or a result of 0 or below, does
            // not.
            var raycastDistance = RaycastUtil.GetRaycastDistanceWithLayer(_carControllerV3.RearLeftWheelTransform.position,
                -_car.forward, 5f, 1 << LayerMask.NameToLayer("BorderLine"));
            if (raycastDistance > 0 && raycastDistance < 1f)
            {
                TaskManager.Instance.RemoveTask(HIGH_LIGHT_BACK_POINT);
                if (_isTeachingMode)
                {
                    EventManager.FireEvent("OpenGuidDialog", new EventData { data = "向左打满" });
                }

                // The right line blinks again while the car swings into the bay, until
                // StopInGarage removes it.
                TaskManager.Instance.AddTask(HighLightRightLine(), HIGH_LIGHT_RIGHT_LINE);
                return true;
            }

            return false;
        }

        private bool StopInGarage()
        {
            // The step completes on the second accepted stop, whose placement OnParking has
            // already scored.
            _isStepFinished = _parkedCount == 2;
            if (!_isTaskWorked)
            {
                if (_isTeachingMode)
                {
                    EventManager.FireEvent("OpenGuidDialog", new EventData { data = "停车" });
                }

                _isTaskWorked = true;
            }

            //倒车入库完成
            if (_isStepFinished)
            {
                if (_isTeachingMode)
                {
                    EventManager.FireEvent("OpenGuidDialog", new EventData { data = "出库" });
                }

                TaskManager.Instance.RemoveTask(HIGH_LIGHT_RIGHT_LINE);
                _isHighLighting = false;
                _sideParkingData.rightLine.gameObject.SetActive(_isHighLighting);
            }

            return _isStepFinished;
        }

        private bool BeforeStart()
        {
            // The step ends once currentGear is 0 or above and the car is no longer stopped.
            _isStepFinished = _carControllerV3.currentGear >= 0 && !_isParking;
            if (_isStepFinished)
            {
                var lightManager = Subject2LightManager.Instance;
                // Signal scoring at move-off. No signal at all (not lighting and LightTime 0 or
                // below) costs 10 points. A lit left signal with LightTime above 0 and under 3,
                // for example 2.1, also costs 10. Any other state costs nothing here.
                if (!lightManager.IsLighting && lightManager.LightTime <= 0)
                {
                    ExamBase.Instance.ReduceScore("起步未打左转向灯,扣十分", 10);
                }
                else if (lightManager.IsLighting && lightManager.Light == CarTurnLight.Left &&
                         lightManager.LightTime > 0 && lightManager.LightTime < 3)
                {
                    ExamBase.Instance.ReduceScore("打转向灯不足三秒钟,扣十分", 10);
                }

                SignController.Instance.Move("MiddlePoint");
                // The left line blinks and the sign moves to MiddlePoint for the drive out.
                TaskManager.Instance.AddTask(HighLightLeftLine(), HIGH_LIGHT_LEFT_LINE);
            }

            return _isStepFinished;
        }

        private bool GuidLightLeftLine()
        {
            // Waits until _lastPosition holds a recorded position and the gear is 0 or above.
            // While it waits, the final lines keep recording the position for the next direction.
            if (_lastPosition != Vector3.zero && _carControllerV3.currentGear >= 0)
            {
                if (Time.frameCount % 2 == 0)
                {
                    return false;
                }

                var pos = _car.position;
                Transform lineT = RaycastUtil.GetRaycastTransform(pos,
                    pos - _lastPosition, 10f);
                // A PushLine-tagged hit within 10 units along the travel direction ends the
                // guidance: the blink task and sign are stopped and the left line is hidden.
                if (lineT != null && lineT.CompareTag("PushLine"))
                {
                    TaskManager.Instance.RemoveTask(HIGH_LIGHT_LEFT_LINE);
                    SignController.Instance.Close();
                    if (_isTeachingMode)
                    {
                        EventManager.FireEvent("OpenGuidDialog", new EventData { data = "向右打一圈" });
                    }

                    _isHighLighting = false;
                    _sideParkingData.leftLine.gameObject.SetActive(_isHighLighting);
                    return true;
                }
            }

            _lastPosition = _car.position;
            return false;
        }

        private void OnParking(EventData eventData)
        {
            // The payload is true when the car stops and false when it moves. Every stop
            // increments the count before the checks below.
            _isParking = (bool)eventData.data;
            if (_isParking) _parkedCount++;
            // A count of 1 is kept only if PushBorderLine has reported true. Otherwise it rolls
            // back to 0 and 100 points are deducted. This check runs for any event while the count
            // is 1.
            if (_parkedCount == 1)
            {
                if (!_pushedLine)
                {
                    _parkedCount--;
                    ExamBase.Instance.ReduceScore("中途停车,扣一百分", 100);
                }
            }

            if (_isParking && _parkedCount == 2)
            {
                // At the second stop both left wheels cast 5 units along world Vector3.back, not
                // the car's own back axis, onto the BorderLine layer. If either distance is 0 or
                // below, 100 points are deducted.
                _lfDistance = RaycastUtil.GetRaycastDistanceWithLayer(_carControllerV3.FrontLeftWheelTransform.position,
                    Vector3.back,
                    5f, 1 << LayerMask.NameToLayer("BorderLine"));
                _lrDistance = RaycastUtil.GetRaycastDistanceWithLayer(_carControllerV3.RearLeftWheelTransform.position,
                    Vector3.back,
                    5f, 1 << LayerMask.NameToLayer("BorderLine"));
                if (_lfDistance <= 0 || _lrDistance <= 0)
                {
                    ExamBase.Instance.ReduceScore("未完全停入车库,扣一百分", 100);
                }
            }

            if (_isParking && _parkedCount > 2)
            {
                // A third or later stop is reported as stopping midway.
                EventManager.FireEvent("StopMidway");
            }
        }

        /// <summary>
        /// Toggles the front point every highLightSpeed seconds until the task is removed. It does
        /// not reset _isHighLighting first, so its phase continues from what the last coroutine
        /// left.
        /// </summary>
        private IEnumerator HighLightFrontPoint()
        {
            WaitForSeconds delay = new WaitForSeconds(highLightSpeed);
            while (true)
            {
                yield return delay;
                _isHighLighting = !_isHighLighting;
                _sideParkingData.frontPoint.gameObject.SetActive(_isHighLighting);
            }
        }

        private IEnumerator HighLightRightPoint()
        {
            // Hides the front point before blinking the back point, so a switch from
            // HighLightFrontPoint never leaves the front point lit.
            _isHighLighting = false;
            _sideParkingData.frontPoint.gameObject.SetActive(_isHighLighting);
            var delay = new WaitForSeconds(highLightSpeed);
            while (true)
            {
                yield return delay;
                _isHighLighting = !_isHighLighting;
                _sideParkingData.backPoint.gameObject.SetActive(_isHighLighting);
            }
        }

        private IEnumerator HighLightRightLine()
        {
            // Hides the back point, then blinks the right line. The sign follows the same phase
            // only while SignController reports it highlighting.
            _isHighLighting = false;
            _sideParkingData.backPoint.gameObject.SetActive(_isHighLighting);
            var delay = new WaitForSeconds(highLightSpeed);
            var sign = SignController.Instance;
            while (true)
            {
                yield return delay;
                _isHighLighting = !_isHighLighting;
                _sideParkingData.rightLine.gameObject.SetActive(_isHighLighting);
                if (sign.IsHighLighting)
                {
                    sign.SetSignActive(_isHighLighting);
                }
            }
        }

        private IEnumerator HighLightLeftLine()
        {
            // Same pattern as the right line, for the left line.
            _isHighLighting = false;
            _sideParkingData.leftLine.gameObject.SetActive(_isHighLighting);
            var delay = new WaitForSeconds(highLightSpeed);
            var sign = SignController.Instance;
            while (true)
            {
                yield return delay;
                _isHighLighting = !_isHighLighting;
                _sideParkingData.leftLine.gameObject.SetActive(_isHighLighting);
                if (sign.IsHighLighting)
                {
                    sign.SetSignActive(_isHighLighting);
                }
            }
        }

        /// <summary>
        /// Hides all four lines and points and closes the sign, whatever blink phase the tasks
        /// stopped in.
        /// </summary>
        private void HighLightOff()
        {
            SignController.Instance.Close();
            _sideParkingData.backPoint.gameObject.SetActive(false);
            _sideParkingData.frontPoint.gameObject.SetActive(false);
            _sideParkingData.leftLine.gameObject.SetActive(false);
            _sideParkingData.rightLine.gameObject.SetActive(false);
        }

        /// <summary>
        /// Reset action offered by the practice result box. It restarts the engine with the
        /// handbrake on, clears highlights and tasks, and moves the car via
        /// AreaManager.ChangePosition for the side-parking area.
        /// </summary>
        private void ResetState()
        {
            EventManager.FireEvent("CancelStopCat");
            EventManager.FireEvent("ResetUIState");
            EventManager.FireEvent("SetSteerCircle", new EventData { data = SteerCircle.INDEX });
            _carControllerV3.StartEngine();
            _carControllerV3.handbrakeInput = 1;
            if (ExamStore.check == CheckMode.Free) ScoreManager.Instance.ResetState();
            HighLightOff();
            StopTask();
            AreaManager.Instance.ChangePosition(ExamArea.SideParking.ToString());
        }

        /// <summary>
        /// Casts from the front left wheel toward the rear left wheel on the Area layer. If that
        /// still hits a side-parking area when the item ends, 100 points are deducted.
        /// </summary>
        private void CheckRoute()
        {
            var wheelPosition = _carControllerV3.FrontLeftWheelTransform.position;
            var area = RaycastUtil.GetRaycastTransformWithLayer(wheelPosition,
                _carControllerV3.RearLeftWheelTransform.position - wheelPosition, 5f,
                1 << LayerMask.NameToLayer("Area"));
            if (area)
            {
                if (area.GetComponent<SideParkingData>())
                {
                    Logs.LogInfo("未按规定路线行驶-----------");
                    ExamBase.Instance.ReduceScore("未按照规定的路线行驶,扣一百分", 100);
                }
            }
        }

        private void StopTask()
        {
            TaskManager.Instance.RemoveTask(HIGH_LIGHT_FRONT_POINT);
            TaskManager.Instance.RemoveTask(HIGH_LIGHT_BACK_POINT);
            TaskManager.Instance.RemoveTask(HIGH_LIGHT_RIGHT_LINE);
            TaskManager.Instance.RemoveTask(HIGH_LIGHT_LEFT_LINE);
        }

        public override void OnDestroy()
        {
            CheckRoute();
            RemoveListener();
            // Fewer than two accepted stops means the in-bay stop was never made, so 100 points
            // are deducted.
            if (_parkedCount < 2)
            {
                ExamBase.Instance.ReduceScore("未按照规定的路线行驶,扣一百分", 100);
            }

            // Steps are cleared before tasks and highlights, so no step can restart a blink after
            // teardown.
            StepManager.Instance.ClearStep();
            StopTask();
            HighLightOff();

            _parkedCount = 0;
            // In exam mode ExamEndController.OnExamEnd already stops the car and shows the exam
            // box. Here only the other modes stop the car and show the practice box.
            if (ExamStore.check != CheckMode.Exam)
            {
                EventManager.FireEvent("AbsoultStopCar");
                _carControllerV3.KillEngine();
                // 80 points or more is a pass. Distinct drops repeated deduction messages.
                if (ScoreManager.Instance.Score >= 80)
                {
                    EventManager.FireEvent("PracticeEndMessageBox", new PracticeMessageEventData
                    {
                        head = "练习完成",
                        title = "练习项目: 侧方停车",
                        time = "练习时间:" +
                               TimeUtils.GetTimeUseS(ExamArea.SideParking.ToString()),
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
                        title = "练习项目: 侧方停车",
                        time = "练习时间:" + TimeUtils.GetTimeUseS(ExamArea.SideParking.ToString()),
                        strs = ScoreManager.Instance.Messages.Distinct().ToArray(),
                        ExitEvent = Utils.BackToSubject2Home,
                        ResetEvnt = ResetState,
                        isPass = false
                    });
                }
            }
        }
    }
}
