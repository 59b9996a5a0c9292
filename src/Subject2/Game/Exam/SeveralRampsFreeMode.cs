/*
 * Runs the ramp-start practice item. Init finds the ramp's RampsMessageData by raycast and starts
 * timed tasks: one blinks the border line until the car nears the stop line, and another then
 * blinks the stop line until the car stops. Update checks for backward roll every frame, and the
 * ParkingOrRunning event drives stop counting and the first-stop position checks. After the
 * stop-line phase, StopCar and RestartCar are queued as steps so the turn-signal check runs when
 * the car pulls away. OnDestroy tears this down and scores missed stops and route errors. Outside
 * Free mode it also shows the result box.
 */
using System.Collections;
using System.Linq;
using Ixdelin.Base;
using Ixdelin.Component;
using Ixdelin.Controller;
using Ixdelin.Entity;
using Ixdelin.Event;
using Ixdelin.ExamManager;
using Ixdelin.Tasks;
using Ixdelin.Times;
using Ixdelin.UI;
using Ixdelin.Util;
using HotFix_Project.Base;
using HotFix_Project.Subject2.Game.Area;
using HotFix_Project.Subject2.Game.Controller;
using HotFix_Project.Subject2.Manager;
using HotFix_Project.Util;
using UnityEngine;

namespace HotFix_Project.Subject2.Game.Exam
{
    public class SeveralRampsFreeMode : Subject2Base
    {
        /// <summary>
        /// Movement since the car's last recorded position, recomputed every frame by
        /// IsVehicleReverses.
        /// </summary>
        private Vector3 _direction;

        /// <summary>
        /// Degrees between the car's forward axis and _direction; above 90 counts as moving
        /// backward. RestartCar reads it too, to tell when the car is moving off forward.
        /// </summary>
        private float _angle;

        /// <summary>
        /// Backward travel summed over consecutive backward frames; set back to 0 on any frame that
        /// is not backward and on each stop.
        /// </summary>
        private float _distance;

        /// <summary>
        /// Set once the small roll-back deduction is made, so it happens at most once until
        /// ResetState clears it.
        /// </summary>
        private bool _isShowMsg;

        /// <summary>
        /// The same once-only guard for the roll-back deduction at 0.3 or more.
        /// </summary>
        private bool _isShowRearMsg;

        private Transform _frontBumper;

        /// <summary>
        /// Written by OnParking from the ParkingOrRunning event; ends the RaycastDistance and
        /// StopLighting loops and gates RestartCar.
        /// </summary>
        private bool _isParking;

        /// <summary>
        /// Counts stops; RayCastTest scores only the first stop, and RestartCar checks the turn
        /// signal only after it.
        /// </summary>
        private int _parkedCount;

        /// <summary>
        /// Holds the border and stop line transforms that the lighting tasks toggle and that
        /// RaycastDistance measures from.
        /// </summary>
        private RampsMessageData _messageData;

        /// <summary>
        /// On or off phase of the blinking border line, flipped once per highLightSpeed interval.
        /// </summary>
        private bool _borderActive;

        /// <summary>
        /// On or off phase of the blinking stop line, flipped the same way by StopLighting.
        /// </summary>
        private bool _stopActive;

        /// <summary>
        /// Set by RaycastDistance once the car is within 2 units of the stop line; it ends the
        /// border-line blinking.
        /// </summary>
        private bool _isNearStop;

        private RCC_CarControllerV3 _carControllerV3;

        private Transform _car;

        private bool _isTeachingMode;

        /// <summary>
        /// Task keys; StopTask removes the tasks by these same names, so they must match the
        /// AddTask calls.
        /// </summary>
        private const string BORDER_LIGHTING = "BORDER_LIGHTING";

        private const string STOP_LIGHTING = "STOP_LIGHTING";

        private const string RACAST_DISTANCE = "RACAST_DISTANCE";

        public override void Init()
        {
            _car = ExamBase.Instance.car;
            _carControllerV3 = ExamBase.Instance.carControllerV3;
            _carControllerV3.idleSpeed = 50;
            // Found by child name; Find returns null if it is absent, and RayCastTest reads its
            // position.
            _frontBumper = _car.Find("frontBumper");
            // Must come after _car and _carControllerV3 are assigned, since the raycast uses both.
            GetData();
            // Removed again in OnDestroy; otherwise the roll-back check would keep running after
            // the item ends.
            TimeManager.Instance.onUpdate += Update;
            EventManager.RegisterEventListener("ParkingOrRunning", OnParking);
            // Only Exam mode clears earlier scoring here.
            if (ExamStore.check == CheckMode.Exam)
            {
                ScoreManager.Instance.ResetState();
            }

            _isTeachingMode = ExamStore.check == CheckMode.Teach;
            if (_isTeachingMode)
            {
                //演示模式下的文字提示
                EventManager.FireEvent("InitGuidMessage", new EventData() {data = ExamArea.SeveralRamps,});
            }
        }

        public override void RemoveListener()
        {
            EventManager.RemoveEventListener("ParkingOrRunning", OnParking);
        }

        /// <summary>
        /// The ray goes from the car toward its last recorded position, back along the path it came
        /// by. A miss costs 100, and no lighting or distance task is started, so _messageData stays
        /// null. A hit without ramp data starts no task either.
        /// </summary>
        private void GetData()
        {
            Vector3 pos = _car.position;
            const float RAY_CAST_DISTANCE = 10;
            // The shift turns the layer index into a single-bit mask for the raycast.
            int layer = 1 << LayerMask.NameToLayer("Area");
            Transform raycastTransformWithLayer =
                RaycastUtil.GetRaycastTransformWithLayer(pos, _carControllerV3.LastPosition - pos,
                    RAY_CAST_DISTANCE, layer);
            if (raycastTransformWithLayer != null)
            {
                _messageData = raycastTransformWithLayer.GetComponent<RampsMessageData>();
                if (!_messageData) return;
                SignController.Instance.Move("RightMiddlePoint");
                TaskManager.Instance.AddTask(BorderLighting(), BORDER_LIGHTING);
                TaskManager.Instance.AddTask(RaycastDistance(), RACAST_DISTANCE);
            }
            else
            {
                ExamBase.Instance.ReduceScore("未按照规定的路线行驶,扣一百分", 100);
            }
        }

        /// <summary>
        /// Polls every 0.1 s until the car stops. It casts from the stop line toward the car on the
        /// Player layer, at most 20 units. A hit strictly between 0 and 2 switches from the border
        /// phase to the stop-line phase, and the task removes itself. A result of 0 or less never
        /// counts as near.
        /// </summary>
        private IEnumerator RaycastDistance()
        {
            while (!_isParking)
            {
                yield return new WaitForSeconds(0.1f);
                // While the stop line is missing, it waits one extra frame and tries again.
                if (!_messageData.stopLine)
                {
                    yield return null;
                    continue;
                }

                Vector3 pos = _messageData.stopLine.position;
                int layer = 1 << LayerMask.NameToLayer("Player");
                const float RAYCAST_DISTANCE = 20;
                float distance = RaycastUtil.GetRaycastDistanceWithLayer(pos, _car.position - pos,
                    RAYCAST_DISTANCE, layer);
                if (distance > 0 && distance < 2)
                {
                    _isNearStop = true;
                    EventManager.FireEvent("HighLightHintLine",
                        new EventData() {data = true});
                    EventManager.FireEvent("OpenOrCloseBorderCamera",
                        new BorderCamEventData() {isActive = true, camType = EBorderCamType.Left});
                    SignController.Instance.Close();
                    // Setting _isNearStop and starting StopLighting together hand the blinking
                    // over from the border line to the stop line.
                    TaskManager.Instance.AddTask(StopLighting(), STOP_LIGHTING);
                    TaskManager.Instance.RemoveTask(RACAST_DISTANCE);
                }
            }
        }

        private void Update(float f)
        {
            IsVehicleReverses();
        }

        /// <summary>
        /// The event carries true on stopping and false on moving off. Each stop clears the
        /// roll-back total, and the count is raised before RayCastTest reads it.
        /// </summary>
        private void OnParking(EventData eventData)
        {
            _isParking = (bool) eventData.data;

            if (_isParking)
            {
                _distance = 0;
                _parkedCount++;
                RayCastTest();
            }
        }

        /// <summary>
        /// First stop: casts 10 units down from the front bumper onto StopLine. A miss costs 100
        /// and skips the rest; a hit tagged NearStopLine costs 10. It then casts from the right
        /// front wheel along world Vector3.back to BorderLine, and a distance above 0.4 costs 10,
        /// so 0.35 passes and 0.5 does not. Any later stop fires StopMidway instead.
        /// </summary>
        private void RayCastTest()
        {
            if (_parkedCount == 1)
            {
                SignController.Instance.Close();
                //判断前保险杠是否在停车线附近
                int layer = 1 << LayerMask.NameToLayer("StopLine");
                Transform raycastTransformWithLayer =
                    RaycastUtil.GetRaycastTransformWithLayer(_frontBumper.position, Vector3.down, 10, layer);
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
                    return;
                }

                //是否压线--->右前轮距边缘线不超过30厘米
                int borderLayer = 1 << LayerMask.NameToLayer("BorderLine");
                float distance = RaycastUtil.GetRaycastDistanceWithLayer(_carControllerV3.FrontRightWheelTransform
                    .position, Vector3.back, 10, borderLayer);
                if (distance > 0.4f)
                {
                    ExamBase.Instance.ReduceScore("右前轮距边缘线30厘米以上,扣十分", 10);
                }

                // Teaching mode prompts the next step here; the return after the 100-point miss
                // skips this prompt.
                if (_isTeachingMode)
                {
                    EventManager.FireEvent("OpenGuidDialog", new EventData() {data = "起步",});
                }
            }
            else
            {
                EventManager.FireEvent("StopMidway");
            }
        }

        /// <summary>
        /// Toggles the border line every highLightSpeed seconds until _isNearStop is set or the
        /// line is gone. It mirrors the sign while the sign is highlighting, then leaves the line
        /// hidden.
        /// </summary>
        private IEnumerator BorderLighting()
        {
            if (_isTeachingMode)
            {
                //边界线高亮
                EventManager.FireEvent("OpenGuidDialog", new EventData() {data = "向右调整方向盘",});
            }

            var delay = new WaitForSeconds(highLightSpeed);
            SignController sign = SignController.Instance;
            while (!_isNearStop && _messageData.borderLine)
            {
                yield return delay;
                _borderActive = !_borderActive;
                _messageData.borderLine.gameObject.SetActive(_borderActive);
                if (sign.IsHighLighting)
                {
                    sign.SetSignActive(_borderActive);
                }
            }

            _messageData.borderLine.gameObject.SetActive(false);
        }

        /// <summary>
        /// Blinks the stop line until the car stops. It then hides the line and turns off the hint
        /// line and left border camera that RaycastDistance turned on.
        /// </summary>
        private IEnumerator StopLighting()
        {
            if (_isTeachingMode)
            {
                EventManager.FireEvent("OpenGuidDialog", new EventData() {data = "观察左后视镜",});
            }

            HintLineController hint = HintLineController.Instance;
            var delay = new WaitForSeconds(highLightSpeed);
            while (!_isParking && _messageData.stopLine)
            {
                yield return delay;
                _stopActive = !_stopActive;
                _messageData.stopLine.gameObject.SetActive(_stopActive);
                if (hint.IsHighLighting)
                {
                    hint.SetLineActive(_stopActive);
                }
            }

            _messageData.stopLine.gameObject.SetActive(false);
            EventManager.FireEvent("HighLightHintLine",
                new EventData() {data = false});
            EventManager.FireEvent("OpenOrCloseBorderCamera",
                new BorderCamEventData() {isActive = false, camType = EBorderCamType.Left});
            // Queued in this order: first the stop itself, then the move-off that RestartCar
            // scores.
            StepManager.Instance.AddStep(StopCar);
            StepManager.Instance.AddStep(RestartCar);
        }

        /// <summary>
        /// Returns true once the car is moving with _angle under 90 and is not parked. Only the
        /// first stop is scored. No signal at all (off, with no recorded time) costs 10, and a left
        /// signal on for 3 s or less costs 10: LightTime 2.5 costs 10, while 3.5 passes. A light
        /// that is off but has time recorded is not scored.
        /// </summary>
        private bool RestartCar()
        {
            bool isFirstStop = _parkedCount == 1;
            if (_angle < 90 && !_isParking)
            {
                Logs.Log("执行到这里" + _angle + "  --- " + !_isParking);
                //起步判断是否打开左转向灯(前半段)
                Subject2LightManager lightManager = Subject2LightManager.Instance;
                Logs.Log(
                    $"灯光开启{lightManager.IsLighting}  开启时间 {lightManager.LightTime} 开启灯{lightManager.Light} 是否停过车 {isFirstStop}");
                if (!lightManager.IsLighting && lightManager.LightTime <= 0 && isFirstStop)
                {
                    Logs.Log("未打转向灯");
                    ExamBase.Instance.ReduceScore("起步未打左转向灯,扣十分", 10);
                }
                //起步判断是否打开左转向灯(后半段)
                else if (lightManager.IsLighting && lightManager.Light == CarTurnLight.Left &&
                         lightManager.LightTime <= 3 && isFirstStop)
                {
                    Logs.Log("打转向灯未超过三秒");
                    ExamBase.Instance.ReduceScore("打转向灯不足三秒钟,扣十分", 10);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Step condition that is met while the car is stopped.
        /// </summary>
        private bool StopCar()
        {
            return _isParking;
        }

        /// <summary>
        /// An angle above 90 between the car's forward axis and its movement this frame counts as
        /// rolling back, and the frame's distance is added to _distance. A total between 0.02 and
        /// 0.3 costs 10 once; 0.3 or more costs 100 once. A roll that grows from 0.05 to 0.35
        /// therefore takes both deductions.
        /// </summary>
        private void IsVehicleReverses()
        {
            _direction = _car.position - _carControllerV3.LastPosition;
            _angle = Vector3.Angle(_car.forward, _direction);
            if (_angle > 90)
            {
                _distance += Vector3.Distance(_car.position, _carControllerV3.LastPosition);
                if (_distance > 0.02f && _distance < 0.3f && !_isShowMsg)
                    //这里是溜车不超过30 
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
                _distance = 0;
            }
        }

        /// <summary>
        /// Given to the result box as its reset action. Restarts the engine with the handbrake set,
        /// clears both roll-back flags, turns off the stop-line aids, removes the tasks and moves
        /// the car back to the ramp area.
        /// </summary>
        private void ResetState()
        {
            //取消起步前的倒车
            EventManager.FireEvent("CancelStopCat");
            EventManager.FireEvent("ResetUIState");
            EventManager.FireEvent("SetSteerCircle", new EventData() {data = SteerCircle.NONE});
            _carControllerV3.StartEngine();
            _carControllerV3.handbrakeInput = 1;
            _isShowMsg = false;
            _isShowRearMsg = false;
            if (ExamStore.check == CheckMode.Exam)
            {
                ScoreManager.Instance.ResetState();
            }

            EventManager.FireEvent("HighLightHintLine",
                new EventData() {data = false});
            EventManager.FireEvent("OpenOrCloseBorderCamera",
                new BorderCamEventData() {isActive = false, camType = EBorderCamType.Left});
            StopTask();
            AreaManager.Instance.ChangePosition(ExamArea.SeveralRamps.ToString());
        }

        /// <summary>
        /// Removes the three tasks by key; called on reset and on destroy.
        /// </summary>
        private void StopTask()
        {
            TaskManager.Instance.RemoveTask(BORDER_LIGHTING);
            TaskManager.Instance.RemoveTask(STOP_LIGHTING);
            TaskManager.Instance.RemoveTask(RACAST_DISTANCE);
        }

        /// <summary>
        /// Casts from the front left wheel toward the rear left wheel, up to 5 units on the Area
        /// layer. A hit on a collider carrying RampsMessageData costs 100.
        /// </summary>
        private void CheckRoute()
        {
            //判断四个轮子的位置是否处于路线外
            Vector3 position = _carControllerV3.FrontLeftWheelTransform.position;
            int layer = 1 << LayerMask.NameToLayer("Area");
            Transform raycastTransformWithLayer =
                RaycastUtil.GetRaycastTransformWithLayer(position,
                    _carControllerV3.RearLeftWheelTransform.position - position, 5, layer);
            if (raycastTransformWithLayer != null)
            {
                if (raycastTransformWithLayer.GetComponent<RampsMessageData>())
                {
                    Logs.LogInfo("未按规定路线行驶-----------");
                    ExamBase.Instance.ReduceScore("未按照规定的路线行驶,扣一百分", 100);
                }
            }
        }

        /// <summary>
        /// CheckRoute runs first so its deduction is counted in the score shown. Restores the idle
        /// speed raised in Init, stops the three tasks and detaches Update.
        /// </summary>
        public override void OnDestroy()
        {
            CheckRoute();
            _carControllerV3.idleSpeed = 5;
            SignController.Instance.Close();
            StopTask();
            // Without ramp data there are no lines to hide.
            if (_messageData != null)
            {
                _messageData.borderLine.gameObject.SetActive(false);
                _messageData.stopLine.gameObject.SetActive(false);
            }

            if (TimeManager.Instance != null)
            {
                TimeManager.Instance.onUpdate -= Update;
            }

            EventManager.FireEvent("HighLightHintLine",
                new EventData() {data = false});
            EventManager.FireEvent("OpenOrCloseBorderCamera",
                new BorderCamEventData() {isActive = false, camType = EBorderCamType.Left});
            // If the car never stopped, this costs 100 before the score is read for the result
            // box.
            if (_parkedCount < 1)
            {
                ExamBase.Instance.ReduceScore("未定点停车,扣一百分", 100);
            }

            RemoveListener();
            // The result box appears in every mode except practice. 80 points or more is a pass.
            // Distinct lists repeated deduction messages once.
            if (ExamStore.check != CheckMode.Free)
            {
                PracticeMessageEventData data;
                EventManager.FireEvent("AbsoultStopCar");
                if (ScoreManager.Instance.Score >= 80)
                {
                    data = new PracticeMessageEventData
                    {
                        head = "练习完成",
                        title = "练习项目: 坡道起步",
                        time = "练习时间:" + TimeUtils.GetTimeUseS(ExamArea.SeveralRamps.ToString()),
                        strs = ScoreManager.Instance.Messages.Distinct().ToArray(),
                        ExitEvent = Utils.BackToSubject2Home,
                        ResetEvnt = ResetState,
                        isPass = true
                    };
                    EventManager.FireEvent("PracticeEndMessageBox", data);
                }
                else
                {
                    data = new PracticeMessageEventData
                    {
                        head = "练习完成",
                        title = "练习项目: 坡道起步",
                        strs = ScoreManager.Instance.Messages.Distinct().ToArray(),
                        ExitEvent = Utils.BackToSubject2Home,
                        time = "练习时间:" + TimeUtils.GetTimeUseS(ExamArea.SeveralRamps.ToString()),
                        ResetEvnt = ResetState,
                        isPass = false
                    };
                    EventManager.FireEvent("PracticeEndMessageBox", data);
                }
            }
        }
    }
}
