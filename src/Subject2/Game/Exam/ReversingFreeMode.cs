/*
 * Runs a reverse-parking practice as an ordered chain of bool-returning step checks. Init locates
 * the bay with a raycast from the car toward its controller's LastPosition, then adds thirteen
 * steps to StepManager: a right-side reverse into the bay, a drive out, and a left-side reverse
 * back in. Each step starts one blinking highlight task on its first run, guarded by
 * _isTaskWorked. It returns true once its condition is met: a raycast distance, a mirror-camera
 * visibility test, or the parking and line flags. Those flags arrive through the ParkingOrRunning
 * and PushBorderLine events, and OnParking also counts stops and scores bay alignment. OnDestroy
 * removes listeners, steps and highlights, applies the final deductions and, outside teach mode,
 * opens a result dialog whose restart callback is ResetState.
 */
using System;
using System.Collections;
using System.Linq;
using Ixdelin.Base;
using Ixdelin.Component;
using Ixdelin.Controller;
using Ixdelin.Entity;
using Ixdelin.Event;
using Ixdelin.ExamManager;
using Ixdelin.Tasks;
using Ixdelin.Util;
using HotFix_Project.Subject2.Game.Area;
using HotFix_Project.Subject2.Game.Controller;
using HotFix_Project.Subject2.Manager;
using UnityEngine;

namespace HotFix_Project.Subject2.Game.Exam
{
    /// <summary>
    /// Keeps one bay's lines and points (from ReversingData) plus flags fed by events; every step
    /// method reads and writes these shared fields, so they assume the steps run in the order Init
    /// adds them.
    /// </summary>
    public class ReversingFreeMode : Subject2Base
    {
        #region 私有变量

        /// <summary>
        /// Last value of the ParkingOrRunning event; true while the car is stopped. Steps read it
        /// to tell a stop from motion.
        /// </summary>
        private bool _isParking;

        /// <summary>
        /// Last value of the PushBorderLine event; true while the car is on a border line. A line
        /// stop only counts while this is true.
        /// </summary>
        private bool _isPushLine;

        /// <summary>
        /// Stops kept by OnParking. Odd counts (1, 3) are stops on a side line and even counts (2,
        /// 4) are stops in the bay; a stop judged to be midway is taken back off. OnDestroy expects
        /// at least 4.
        /// </summary>
        private int _parkCount;

        /// <summary>
        /// Distance from the front-left wheel down to the BorderLine layer at a bay stop; a
        /// negative value means the ray hit nothing.
        /// </summary>
        private float _leftDistance;

        private float _rightDistance;

        /// <summary>
        /// Current on/off phase of the blinking. It is shared by every HighLightObj coroutine, so
        /// each toggle flips this one field.
        /// </summary>
        private bool _isHighLighting;

        private RCC_CarControllerV3 _carControllerV3;

        private Transform _car;

        private ReversingData _reversingData;

        /// <summary>
        /// True once the current step has started its highlight task; OnTaskFinished, attached to
        /// each task's onFinished, sets it back to false so the next step can start its own task.
        /// </summary>
        private bool _isTaskWorked;

        /// <summary>
        /// Set once in Init from ExamStore.check; only gates the guide dialogs and never changes
        /// the step conditions.
        /// </summary>
        private bool _isTeachingMode;

        /// <summary>
        /// One payload object reused for every event this class fires, so each fire overwrites the
        /// data left by the previous one.
        /// </summary>
        private EventData _eventData;

        #endregion

        #region Task

        /// <summary>
        /// Task keys: each one names a blinking task when it is added and is used again to remove
        /// it, so the add and remove for a highlight must use the same constant.
        /// </summary>
        private const string HIGH_LIGHT_LEFT_LINE = "HIGH_LIGHT_LEFT_LINE"; //高亮左侧线

        private const string HIGH_LIGHT_LEFT_BORDER_LINE = "HIGH_LIGHT_LEFT_BORDER_LINE"; //高亮左侧边线

        private const string HIGH_LIGHT_RIGHT_BORDER_LINE = "HIGH_LIGHT_RIGHT_BORDER_LINE"; //高亮右侧边线

        private const string HIGH_LIGHT_LEFT_HANDLE_LINE = "HIGH_LIGHT_LEFT_HANDLE_LINE"; //高亮作为线

        private const string HIGH_LIGHT_LEFT_FRONT_POINT = "HIGH_LIGHT_LEFT_FRONT_POINT"; //高亮左前点

        private const string HIGH_LIGHT_LEFT_REAR_POINT = "HIGH_LIGHT_LEFT_REAR_POINT"; //高亮左后点

        private const string HIGH_LIGHT_RIGHT_FRONT_POINT = "HIGH_LIGHT_RIGHT_FRONT_POINT"; //高亮右前点

        private const string HIGH_LIGHT_RIGHT_REAR_POINT = "HIGH_LIGHT_RIGHT_REAR_POINT"; //高亮右后点

        #endregion

        public override void Init()
        {
            // Listeners are registered before any step exists, so _isParking and _isPushLine can
            // already change while the car approaches the bay.
            EventManager.RegisterEventListener("ParkingOrRunning", OnParking);
            EventManager.RegisterEventListener("PushBorderLine", OnPushLine);
            // _car and _carControllerV3 must be set before GetData, which casts its ray from them.
            _car = ExamBase.Instance.car;
            _carControllerV3 = ExamBase.Instance.carControllerV3;
            _parkCount = 0;
            _isHighLighting = false;
            _eventData = new EventData();
            GetData();
            // Teach mode also fires InitGuidMessage with the Reversing area, so the guide panel is
            // prepared before the first OpenGuidDialog.
            _isTeachingMode = ExamStore.check == CheckMode.Teach;
            if (_isTeachingMode)
            {
                _eventData.data = ExamArea.Reversing;
                EventManager.FireEvent("InitGuidMessage", _eventData);
            }

            // Clears any steps left from another mode, so only the sequence below runs.
            StepManager.Instance.ClearStep();
            // Without bay data there are no lines or points to guide by, so no step is added.
            if (!_reversingData) return;
            // First round, right side: drive along, stop on the right line, reverse, pass the
            // right front point, see the left rear point, park, then drive out.
            StepManager.Instance.AddStep(DriveRightSide);
            StepManager.Instance.AddStep(ParkRightLine);
            StepManager.Instance.AddStep(ReversingRight);
            StepManager.Instance.AddStep(HighLightRightFrontPoint);
            StepManager.Instance.AddStep(HighLightLeftRearPoint);
            StepManager.Instance.AddStep(ParkInGarage);
            StepManager.Instance.AddStep(OutGarage);
            // Second round, left side, mirroring the first; ParkInGarage and OutGarage are the
            // same methods and rely on _parkCount to tell the rounds apart.
            StepManager.Instance.AddStep(ParkedOnLeftLine);
            StepManager.Instance.AddStep(ReversingLeft);
            StepManager.Instance.AddStep(HighLightLeftFrontPoint);
            StepManager.Instance.AddStep(HighLightRightRearPoint);
            StepManager.Instance.AddStep(ParkInGarage);
            StepManager.Instance.AddStep(OutGarage);
        }

        /// <summary>
        /// Unhooks the two handlers added in Init; OnDestroy calls it so later events no longer
        /// reach this object.
        /// </summary>
        public override void RemoveListener()
        {
            EventManager.RemoveEventListener("ParkingOrRunning", OnParking);
            EventManager.RemoveEventListener("PushBorderLine", OnPushLine);
        }

        /// <summary>
        /// 获取库数据
        /// </summary>
        private void GetData()
        {
            // The ray runs 5 units from the car toward LastPosition and only hits the Area layer,
            // so a bay is found only when the car sits in or beside one along that line.
            var position = _car.position;
            var transform = RaycastUtil.GetRaycastTransformWithLayer(position, _carControllerV3.LastPosition - position, 5,
                1 << LayerMask.NameToLayer("Area"));
            if (transform != null)
            {
                _reversingData = transform.GetComponent<ReversingData>();
                if (!_reversingData)
                {
                    // A hit on an Area without ReversingData throws; every step reads this
                    // component's transforms.
                    throw new Exception("未找到ReversingData组件");
                }
            }
            else
            {
                // No Area hit costs the full 100 points and leaves _reversingData unset, so Init
                // adds no steps.
                ExamBase.Instance.ReduceScore("未按照规定的路线行驶,扣一百分", 100);
            }
        }

        /// <summary>
        /// 步骤一:贴右行驶
        /// </summary>
        private bool DriveRightSide()
        {
            // Setup runs once per step: it moves the sign, shows the guide in teach mode and
            // starts blinking the left line.
            if (!_isTaskWorked)
            {
                SignController.Instance.Move("LeftOutPoint");
                if (_isTeachingMode)
                {
                    _eventData.data = "贴左边线行驶";
                    EventManager.FireEvent("OpenGuidDialog", _eventData);
                }

                TaskManager.Instance.AddTask(HighLightObj(_reversingData.leftLine.gameObject), HIGH_LIGHT_LEFT_LINE, false, true).onFinished
                    .AddListener(OnTaskFinished);
                _isTaskWorked = true;
            }

            // Raycasts run only on odd frames, so this check costs half as many rays; even frames
            // just report not done.
            if (Time.frameCount % 2 == 0)
            {
                return false;
            }

            var right = _reversingData.rightBorderLine.position;

            //判断是否推过边线
            var distance = RaycastUtil.GetRaycastDistanceWithLayer(right, _car.position - right, 5,
                1 << LayerMask.NameToLayer("Player"));
            // A positive distance means the ray from the right border line hit the car on the
            // Player layer; 0 or less is read as no hit. For example, 2.4 completes the step and
            // 3.5 does not.
            if (distance > 0 && _isTaskWorked)
            {
                if (distance < 3)
                {
                    TaskManager.Instance.RemoveTask(HIGH_LIGHT_LEFT_LINE);
                    SignController.Instance.Close();
                    _eventData.data = true;
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// 步骤二:停车在右边线上
        /// </summary>
        private bool ParkRightLine()
        {
            // The highlight waits for _isTaskWorked to be false (the previous task finished) and
            // for the car to be on a line, so it can appear some frames after the step begins.
            if (!_isTaskWorked && _isPushLine)
            {
                if (_isTeachingMode)
                {
                    _eventData.data = "停车到右边线上";
                    EventManager.FireEvent("OpenGuidDialog", _eventData);
                }

                // The right border line blinks and the hint line is switched on through the
                // HighLightHintLine event.
                TaskManager.Instance.AddTask(HighLightObj(_reversingData.rightBorderLine.gameObject),
                    HIGH_LIGHT_RIGHT_BORDER_LINE, false, true).onFinished.AddListener(OnTaskFinished);

                _eventData.data = true;
                EventManager.FireEvent("HighLightHintLine", _eventData);
                _isTaskWorked = true;
            }

            // The step ends only when the car is stopped while on a line; that same stop is the
            // one OnParking counts as 1.
            var result = _isParking && _isPushLine;
            if (result)
            {
                // The hint line is turned off before the reverse begins, and teach mode asks the
                // driver to start reversing.
                _eventData.data = false;
                EventManager.FireEvent("HighLightHintLine", _eventData);
                if (_isTeachingMode)
                {
                    _eventData.data = "开始倒车";
                    EventManager.FireEvent("OpenGuidDialog", _eventData);
                }

                TaskManager.Instance.RemoveTask(HIGH_LIGHT_RIGHT_BORDER_LINE);
            }

            return result;
        }

        /// <summary>
        /// 步骤三:向右侧倒库
        /// </summary>
        private bool ReversingRight()
        {
            // Only checked while moving backward (direction -1); standing still or driving forward
            // never ends this step.
            if (!_isParking &&_carControllerV3.direction == -1)
            {
                if (Time.frameCount % 2 == 0)
                {
               return false;
                }
                var rightBorderLine = _reversingData.rightBorderLine.position;
                var distance = RaycastUtil.GetRaycastDistanceWithLayer(rightBorderLine,
                    _car.position - rightBorderLine, 5, 1 << LayerMask.NameToLayer("Player"));
                // Trace: at 0.8 from the right border line the line blinks and the step waits;
                // once the distance reaches 1.2 or more the blink is removed and the step ends. A
                // miss (distance 0 or less) changes nothing.
                if (distance > 0)
                {
                    if (distance < 1.2f)
                    {
                        if (!_isTaskWorked)
                        {
                            TaskManager.Instance.AddTask(HighLightObj(_reversingData.rightBorderLine.gameObject),
                                HIGH_LIGHT_RIGHT_BORDER_LINE, false, true).onFinished.AddListener(OnTaskFinished);
                            _isTaskWorked = true;
                        }
                    }
                    else
                    {
                        TaskManager.Instance.RemoveTask(HIGH_LIGHT_RIGHT_BORDER_LINE);
                        return true;
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// 步骤四:高亮库右前点
        /// </summary>
        private bool HighLightRightFrontPoint()
        {
            // The right front point starts blinking at once, before any distance is checked.
            if (!_isTaskWorked)
            {
                if (_isTeachingMode)
                {
                    _eventData.data = "高亮库右前点";
                    EventManager.FireEvent("OpenGuidDialog", _eventData);
                }

                TaskManager.Instance.AddTask(HighLightObj(_reversingData.rightFrontPoint.gameObject),
                    HIGH_LIGHT_RIGHT_FRONT_POINT, false, true).onFinished.AddListener(OnTaskFinished);
                _isTaskWorked = true;
            }

            if (Time.frameCount % 2 == 0)
            {
                return false;
            }

            var rightFrontPoint = _reversingData.rightFrontPoint.position;

            //右后轮是否已经接近库右前点
            var distance = RaycastUtil.GetRaycastDistanceWithLayer(rightFrontPoint,
                _carControllerV3.RearRightWheelTransform.position - rightFrontPoint, 5, 1 << LayerMask.NameToLayer("Player"));
            
            // Within 1.5 units of a hit the step ends: for example 1.2 ends it and 1.8 keeps
            // waiting.
            if (distance > 0 && distance < 1.5f)
            {
                TaskManager.Instance.RemoveTask(HIGH_LIGHT_RIGHT_FRONT_POINT);
                return true;
            }

            return false;
        }

        /// <summary>
        /// 步骤五:高亮库左后点
        /// </summary>
        private bool HighLightLeftRearPoint()
        {
            // Nothing happens until the left rear point is visible in the left mirror camera, so
            // this step waits on the driver's view rather than on position.
            if (Ixdelin.Util.Utils.IsVisibleInCamera(_carControllerV3.leftMirrorCamera, _reversingData.leftRearPoint))
            {
                if (!_isTaskWorked)
                {
                    if (_isTeachingMode)
                    {
                        _eventData.data = "高亮库右后点";
                        EventManager.FireEvent("OpenGuidDialog", _eventData);
                    }

                    TaskManager.Instance.AddTask(HighLightObj(_reversingData.leftRearPoint.gameObject),
                        HIGH_LIGHT_LEFT_REAR_POINT, false, true).onFinished.AddListener(OnTaskFinished);
                    _isTaskWorked = true;
                }

                if (Time.frameCount % 2 == 0)
                {
                    return false;
                }

                var leftRearPoint = _reversingData.leftRearPoint.position;

                // This ray tests the CarOutLeft layer instead of Player, with a looser 2.5 limit
                // than the front points' 1.5.
                var distance = RaycastUtil.GetRaycastDistanceWithLayer(leftRearPoint,
                    _carControllerV3.RearLeftWheelTransform.position - leftRearPoint, 5,
                    1 << LayerMask.NameToLayer("CarOutLeft"));
                if (distance > 0 && distance < 2.5f)
                {
                    TaskManager.Instance.RemoveTask(HIGH_LIGHT_LEFT_REAR_POINT);
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// 步骤六:倒车入库中
        /// </summary>
        private bool ParkInGarage()
        {
            // Shared by both rounds: the left handle line blinks and the hint line turns on until
            // a bay stop.
            if (!_isTaskWorked)
            {
                if (_isTeachingMode)
                {
                    _eventData.data = "停车到库中";
                    EventManager.FireEvent("OpenGuidDialog", _eventData);
                }

                _eventData.data = true;
                EventManager.FireEvent("HighLightHintLine", _eventData);

                TaskManager.Instance.AddTask(HighLightObj(_reversingData.leftHandleLine.gameObject),
                    HIGH_LIGHT_LEFT_HANDLE_LINE, false, true).onFinished.AddListener(OnTaskFinished);
                _isTaskWorked = true;
            }

            // Only a stop that OnParking counted as a bay stop (an even count) ends the step.
            var isParked = _isParking && _parkCount % 2 == 0;
            if (isParked)
            {
                if (_isTeachingMode)
                {
                    // A count of 2 is the first bay stop and 4 the second, which picks the
                    // matching exit prompt.
                    _eventData.data = _parkCount == 2
                        ? "第一次出库"
                        : "再次出库";
                    EventManager.FireEvent("OpenGuidDialog", _eventData);
                }

                TaskManager.Instance.RemoveTask(HIGH_LIGHT_LEFT_HANDLE_LINE);
            }

            if (isParked)
            {
                _eventData.data = false;
                EventManager.FireEvent("HighLightHintLine", _eventData);
            }

            // While the car moves or after a line stop (odd count) this returns false, so the step
            // stays active.
            return isParked;
        }

        /// <summary>
        /// 步骤七:第一次出库
        /// </summary>
        private bool OutGarage()
        {
            // Runs only when moving and not in a reverse gear (currentGear below 0); otherwise no
            // highlight starts and the step waits.
            if (!_isParking && !(_carControllerV3.currentGear < 0))
            {
                if (!_isTaskWorked)
                {
                    TaskManager.Instance.AddTask(HighLightObj(_reversingData.leftLine.gameObject),
                        HIGH_LIGHT_LEFT_LINE, false, true).onFinished.AddListener(OnTaskFinished);
                    // Moves the sign to LeftFront while the left line blinks, and closes it when
                    // the car is near that line.
                    SignController.Instance.Move("LeftFront");
                    _isTaskWorked = true;
                }

                if (Time.frameCount % 2 == 0)
                {
                    return false;
                }

                var leftLine = _reversingData.leftLine.position;

                //判断是否推过线
                var distance = RaycastUtil.GetRaycastDistanceWithLayer(leftLine, _car.position - leftLine, 5,
                    1 << LayerMask.NameToLayer("Player"));
                // A hit within 3 units of the left line ends the step.
                if (distance > 0 && distance < 3)
                {
                    TaskManager.Instance.RemoveTask(HIGH_LIGHT_LEFT_LINE);
                    SignController.Instance.Close();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 步骤八:出库后正摆
        /// </summary>
        private bool ParkedOnLeftLine()
        {
            // While moving forward, the left border line is highlighted only once the car is
            // within 2 units of it and on a line.
            if (!_isParking && !(_carControllerV3.currentGear < 0))
            {
                if (Time.frameCount % 2 == 0)
                {
                    return false;
                }
                var leftBorderLine = _reversingData.leftBorderLine.position;
                var distance = RaycastUtil.GetRaycastDistanceWithLayer(leftBorderLine, _car.position - leftBorderLine, 5,
                    1 << LayerMask.NameToLayer("Player"));
                if (distance > 0)
                {
                    if (distance < 2f)
                    {
                        if (!_isTaskWorked && _isPushLine)
                        {
                            if (_isTeachingMode)
                            {
                                _eventData.data = "停到左边线上";
                                EventManager.FireEvent("OpenGuidDialog", _eventData);
                            }
                            _eventData.data = true;
                            EventManager.FireEvent("HighLightHintLine", _eventData);
                            TaskManager.Instance.AddTask(HighLightObj(_reversingData.leftBorderLine.gameObject),
                                HIGH_LIGHT_LEFT_BORDER_LINE, false, true).onFinished.AddListener(OnTaskFinished);
                            _isTaskWorked = true;
                        }
                    }
                }
            }

            // Checked even when the highlight never started, so stopping on a line with the flag
            // set ends the step; this is stop 3 in OnParking.
            if (_isParking && _isPushLine)
            {
                if (_isTeachingMode)
                {
                    _eventData.data = "再次倒车";
                    EventManager.FireEvent("OpenGuidDialog", _eventData);
                }

                TaskManager.Instance.RemoveTask(HIGH_LIGHT_LEFT_BORDER_LINE);
                _eventData.data = false;
                EventManager.FireEvent("HighLightHintLine", _eventData);
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// 步骤九:向左侧倒库
        /// </summary>
        private bool ReversingLeft()
        {
            // Mirror of ReversingRight on the left border line: under 1.2 it blinks, 1.2 or more
            // ends the step.
            if (!_isParking &&_carControllerV3.direction == -1)
            {
                if (Time.frameCount % 2 == 0)
                {
               return false;
                }
                var leftBorderLine = _reversingData.leftBorderLine.position;
                var distance = RaycastUtil.GetRaycastDistanceWithLayer(leftBorderLine,
                    _car.position - leftBorderLine, 5, 1 << LayerMask.NameToLayer("Player"));
                if (distance > 0)
                {
                    if (distance < 1.2f)
                    {
                        if (!_isTaskWorked)
                        {
                            TaskManager.Instance.AddTask(HighLightObj(_reversingData.leftBorderLine.gameObject),
                                HIGH_LIGHT_LEFT_BORDER_LINE, false, true).onFinished.AddListener(OnTaskFinished);
                            _isTaskWorked = true;
                        }
                    }
                    else
                    {
                        TaskManager.Instance.RemoveTask(HIGH_LIGHT_LEFT_BORDER_LINE);
                        return true;
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// 步骤十:高亮库左前点
        /// </summary>
        private bool HighLightLeftFrontPoint()
        {
            // Same as HighLightRightFrontPoint but on the left: starts blinking right away and
            // measures from the left front point to the rear-left wheel.
            if (!_isTaskWorked)
            {
                if (_isTeachingMode)
                {
                    _eventData.data = "高亮左前点";
                    EventManager.FireEvent("OpenGuidDialog", _eventData);
                }

                TaskManager.Instance.AddTask(HighLightObj(_reversingData.leftFrontPoint.gameObject),
                    HIGH_LIGHT_LEFT_FRONT_POINT, false, true).onFinished.AddListener(OnTaskFinished);
                _isTaskWorked = true;
            }

            if (Time.frameCount % 2 == 0)
            {
                return false;
            }

            var leftFrontPoint = _reversingData.leftFrontPoint.position;
            var distance = RaycastUtil.GetRaycastDistanceWithLayer(leftFrontPoint, _carControllerV3.RearLeftWheelTransform.position - leftFrontPoint, 5, 1 << LayerMask.NameToLayer("Player"));

            // For example, a hit at 1.0 completes the step and 2.0 does not.
            if (distance > 0 && distance < 1.5f)
            {
                TaskManager.Instance.RemoveTask(HIGH_LIGHT_LEFT_FRONT_POINT);
                return true;
            }

            return false;
        }

        /// <summary>
        /// 步骤十一:高亮库右后点
        /// </summary>
        private bool HighLightRightRearPoint()
        {
            // Waits until the right rear point shows in the right mirror camera, then uses the
            // CarOutRight layer with a 2.5 limit.
            if (Ixdelin.Util.Utils.IsVisibleInCamera(_carControllerV3.rightMirrorCamera, _reversingData.rightRearPoint))
            {
                if (!_isTaskWorked)
                {
                    if (_isTeachingMode)
                    {
                        _eventData.data = "高亮右后点";
                        EventManager.FireEvent("OpenGuidDialog", _eventData);
                    }

                    TaskManager.Instance.AddTask(HighLightObj(_reversingData.rightRearPoint.gameObject),
                        HIGH_LIGHT_RIGHT_REAR_POINT, false, true).onFinished.AddListener(OnTaskFinished);
                    _isTaskWorked = true;
                }

                if (Time.frameCount % 2 == 0)
                {
                    return false;
                }

                var rightRearPoint = _reversingData.rightRearPoint.position;
                var distance = RaycastUtil.GetRaycastDistanceWithLayer(rightRearPoint,
                    _carControllerV3.RearRightWheelTransform.position - rightRearPoint, 5,
                    1 << LayerMask.NameToLayer("CarOutRight"));
                if (distance > 0 && distance < 2.5f)
                {
                    TaskManager.Instance.RemoveTask(HIGH_LIGHT_RIGHT_REAR_POINT);
                    return true;
                }
            }
            return false;
        }

        #region 事件

        /// <summary>
        /// Runs on every ParkingOrRunning event; only a change to stopped counts, and each stop
        /// first raises _parkCount.
        /// </summary>
        private void OnParking(EventData eventData)
        {
            _isParking = (bool) eventData.data;
            if (_isParking)
            {
                _parkCount++;
                var isStop = false;
                //检测库位是否正对
                if (_parkCount % 2 == 0)
                {
                    // Looks the controller up again if the field is null, since this handler can
                    // run before the cached reference is usable.
                    if (_carControllerV3 == null)
                    {
                        _carControllerV3 = UnityEngine.Object.FindObjectOfType<RCC_CarControllerV3>();
                    }
                    // Rays from each front wheel go 5 units along world Vector3.back and only hit
                    // BorderLine.
                    _leftDistance = RaycastUtil.GetRaycastDistanceWithLayer(_carControllerV3.FrontLeftWheelTransform.position, Vector3.back, 5, 1 << LayerMask.NameToLayer("BorderLine"));
                    _rightDistance = RaycastUtil.GetRaycastDistanceWithLayer(_carControllerV3.FrontRightWheelTransform.position, Vector3.back, 5, 1 << LayerMask.NameToLayer("BorderLine"));
                    // When neither front wheel is over a border line: if both rear wheels are, the
                    // stop costs 100 points; otherwise it is treated as a stop outside the bay and
                    // taken back.
                    if (_leftDistance < 0 && _rightDistance < 0)
                    {
                        //车辆前轮超出库区
                        float leftDis = -1;
                        float rightDis = -1;
                        leftDis=RaycastUtil.GetRaycastDistanceWithLayer(_carControllerV3.RearLeftWheelTransform.position, Vector3.back, 5,
                            1 << LayerMask.NameToLayer("BorderLine"));
                        rightDis=RaycastUtil.GetRaycastDistanceWithLayer(_carControllerV3.RearRightWheelTransform.position, Vector3.back, 5,
                            1 << LayerMask.NameToLayer("BorderLine"));

                        if (leftDis>0 && rightDis>0)
                        {
                            ExamBase.Instance.ReduceScore("未完全停入车库,扣一百分", 100);
                        }
                        else
                        {
                            isStop = true;
                        }
                    }
                    // A front wheel hit closer than 0.6 also costs 100 points. For example, a left
                    // distance of 0.4 deducts while 0.9 does not.
                    if ((_leftDistance>0 && _leftDistance<0.6) || _rightDistance>0 && _rightDistance<0.6)
                    {
                        ExamBase.Instance.ReduceScore("未完全停入车库,扣一百分", 100);
                    }
                }
                else
                {
                    // A line stop only counts while the car is on a line; otherwise it is undone.
                    if (!_isPushLine)
                    {
                        isStop = true;
                    }
                }

                // An undone stop is subtracted again and fires StopMidway, so the count parity
                // stays as expected. For example, with a count of 1, a stop off the line goes to
                // 2, is marked a stop, and returns to 1.
                if (isStop)
                {
                    _parkCount--;
                    EventManager.FireEvent("StopMidway", null);
                }
            }
        }

        /// <summary>
        /// Just caches the flag; the step methods and OnParking read it.
        /// </summary>
        private void OnPushLine(EventData eventData)
        {
            _isPushLine = (bool) eventData.data;
        }

        #endregion

        /// <summary>
        /// Endless blink loop: it never ends by itself and keeps running until its task is removed
        /// by key.
        /// </summary>
        private IEnumerator HighLightObj(GameObject obj)
        {
            // One WaitForSeconds object is reused for every wait, with highLightSpeed as the
            // half-period of each blink.
            var delay = new WaitForSeconds(highLightSpeed);
            var sign = SignController.Instance;
            var hint = HintLineController.Instance;
            while (true)
            {
                yield return delay;
                // Flips the shared phase, so several of these coroutines running at once would
                // each flip it.
                _isHighLighting = !_isHighLighting;
                obj.SetActive(_isHighLighting);
                // The sign and hint line blink in step with the object, but only when their
                // controllers report they are highlighting.
                if (sign.IsHighLighting)
                {
                    sign.SetSignActive(_isHighLighting);
                }

                if (hint.IsHighLighting)
                {
                    hint.SetLineActive(_isHighLighting);
                }
            }
        }

        /// <summary>
        /// The isFinished value is ignored; any finish turns off every highlight and lets the next
        /// step start its task.
        /// </summary>
        private void OnTaskFinished(bool isFinished)
        {
            HighLightOff();
            _isTaskWorked = false;
        }

        /// <summary>
        /// Resets the phase and hides all eight bay objects, plus the sign and the hint line.
        /// </summary>
        private void HighLightOff()
        {
            _isHighLighting = false;
            // Without bay data the transforms below would be unreachable, so it only resets the
            // phase.
            if (!_reversingData)
            {
                return;
            }

            SignController.Instance.Close();
            _eventData.data = false;
            EventManager.FireEvent("HighLightHintLine", _eventData);
            _reversingData.leftLine.gameObject.SetActive(false);
            _reversingData.leftFrontPoint.gameObject.SetActive(false);
            _reversingData.leftRearPoint.gameObject.SetActive(false);
            _reversingData.rightFrontPoint.gameObject.SetActive(false);
            _reversingData.rightRearPoint.gameObject.SetActive(false);
            _reversingData.leftHandleLine.gameObject.SetActive(false);
            _reversingData.leftBorderLine.gameObject.SetActive(false);
            _reversingData.rightBorderLine.gameObject.SetActive(false);
        }

        /// <summary>
        /// Restart from the result dialog. The score is reset only in Free mode, then blinking
        /// tasks and highlights are stopped and the car goes back to the start of area A.
        /// </summary>
        private void ResetState()
        {
            // Restores the car and UI first: engine on and handbrake fully applied before the
            // score and tasks are reset.
            EventManager.FireEvent("CancelStopCat", null);
            EventManager.FireEvent("ResetUIState", null);
            EventManager.FireEvent("SetSteerCircle",
                new EventData() {data = SteerCircle.CarHaveNotStarted});
            _carControllerV3.StartEngine();
            _carControllerV3.handbrakeInput = 1;
            if (ExamStore.check == CheckMode.Free)
            {
                ScoreManager.Instance.ResetState();
            }

            // Blinking is stopped and objects hidden before moving the car, and _isTaskWorked is
            // cleared so a new step sequence could start its tasks.
            StopTask();
            HighLightOff();
            _isTaskWorked = false;
            // Moves the car to the Reversing area's start position.
            AreaManager.Instance.ChangePosition(ExamArea.Reversing.ToString());
        }

        /// <summary>
        /// Casts from the front-left wheel toward the rear-left wheel; if the car still lies over a
        /// bay with ReversingData, it costs 100 points.
        /// </summary>
        private void CheckRoute()
        {
            var position = _carControllerV3.FrontLeftWheelTransform.position;
            var transform = RaycastUtil.GetRaycastTransformWithLayer(position,
                _carControllerV3.RearLeftWheelTransform.position - position, 5,
                1 << LayerMask.NameToLayer("Area"));
            if (transform != null)
            {
                if (transform.GetComponent<ReversingData>())
                {
                    HotFix_Project.Util.Logs.LogInfo("未按规定路线行驶-----------");
                    ExamBase.Instance.ReduceScore("未按照规定的路线行驶,扣一百分", 100);
                }
            }
        }

        /// <summary>
        /// Removes every task key this class uses, whichever step was active.
        /// </summary>
        private void StopTask()
        {
            TaskManager.Instance.RemoveTask(HIGH_LIGHT_LEFT_LINE); //高亮左侧线
            TaskManager.Instance.RemoveTask(HIGH_LIGHT_LEFT_BORDER_LINE); //高亮左侧边线
            TaskManager.Instance.RemoveTask(HIGH_LIGHT_RIGHT_BORDER_LINE); //高亮右侧边线
            TaskManager.Instance.RemoveTask(HIGH_LIGHT_LEFT_HANDLE_LINE); //高亮作为线
            TaskManager.Instance.RemoveTask(HIGH_LIGHT_LEFT_FRONT_POINT); //高亮左前点
            TaskManager.Instance.RemoveTask(HIGH_LIGHT_LEFT_REAR_POINT); //高亮左后点
            TaskManager.Instance.RemoveTask(HIGH_LIGHT_RIGHT_FRONT_POINT); //高亮右前点
            TaskManager.Instance.RemoveTask(HIGH_LIGHT_RIGHT_REAR_POINT); //高亮右后点
            
        }

        /// <summary>
        /// CheckRoute runs first, while the car is still where it stopped; steps, tasks and
        /// highlights are then cleared.
        /// </summary>
        public override void OnDestroy()
        {
            CheckRoute();
            RemoveListener();
            StepManager.Instance.ClearStep();
            StopTask();
            HighLightOff();
            // A passing score with fewer than 4 kept stops means the full route was not driven, so
            // 100 points are taken off. This has to come before _parkCount is reset to 0.
            if (_parkCount < 4 && ScoreManager.Instance.Score >= 80)
            {
                ExamBase.Instance.ReduceScore("未按照规定的路线行驶,扣一百分", 100);
            }

            _parkCount = 0;
            // Teach mode leaves the car running and shows no result dialog.
            if (ExamStore.check != CheckMode.Teach)
            {
                // Outside teach mode the car is halted and the engine killed before the dialog
                // appears.
                EventManager.FireEvent("AbsoultStopCar", null);
                _carControllerV3.KillEngine();
                // 80 points or more is a pass, the same threshold as the check above.
                if (ScoreManager.Instance.Score >= 80)
                {
                    var eventName = "PracticeEndMessageBox";
                    var data = new PracticeMessageEventData()
                    {
                        head = "练习完成",
                        title = "练习项目: 倒车入库",
                        time = "练习时间:" + TimeUtils.GetTimeUseS(ExamArea.Reversing.ToString()),
                        strs = ScoreManager.Instance.Messages.Distinct().ToArray(),
                        ExitEvent = Utils.BackToSubject2Home,
                        ResetEvnt = ResetState,
                        isPass = true
                    };
                    EventManager.FireEvent(eventName, data);
                }
                else
                {
                    var eventName = "PracticeEndMessageBox";
                    var data = new PracticeMessageEventData()
                    {
                        head = "练习完成",
                        title = "练习项目: 倒车入库",
                        strs = ScoreManager.Instance.Messages.Distinct().ToArray(),
                        ExitEvent = Utils.BackToSubject2Home,
                        time = "练习时间:" + TimeUtils.GetTimeUseS(ExamArea.Reversing.ToString()),
                        ResetEvnt = ResetState,
                        isPass = false
                    };
                    EventManager.FireEvent(eventName, data);
                }
            }
        }
    }
}
