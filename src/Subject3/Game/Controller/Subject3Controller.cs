/*
 * Scores driving-rule violations in a road-driving simulation. It reacts to events for speed,
 * gear, clutch, steering, turn signals, collisions and the lane each wheel is on. Each violation
 * fires a "MoadlMessage" event for display and an "OtherDeductScore" event, whose handler here
 * passes the amount to TopRecords once per distinct message text and records that text. Boolean
 * locks stop one lasting fault from deducting on every event; they re-arm when the value returns
 * to range or from a delayed TaskManager callback, and isInitState and isEnd turn most checks off.
 * Timed rules use named TimeUtils timers and ILRuntimeWrapper coroutines, several supplied by
 * StepDetection. Init builds this state and binds Subject3ControllerBridge to this instance, and
 * ILReset clears the per-run flags.
 */
using Ixdelin;
using Ixdelin.UI;
using Ixdelin.HotFix;
using Ixdelin.Tasks;
using Ixdelin.Base;
using System;
using System.Collections.Generic;
using HotFix_Project.Util;
using UnityEngine;
using Random = UnityEngine.Random;
using Ixdelin.Event;
using HotFix_Project.Src.Subject3.Game.Logic.TopRecord;
using System.Linq;
using Ixdelin.Component;
using Ixdelin.Util;
using Ixdelin.Playback;
using Ixdelin.Controller;
using Ixdelin.ExamManager;
using HotFix_Project.Src.Subject3.Game.Logic.StepLogic;

namespace HotFix_Project.Src.Subject3.Game.Controller
{

    /// <summary>
    /// The event handlers share these fields, so the order in which events arrive decides which
    /// previous value each check compares against.
    /// </summary>
    public class Subject3Controller
    {
        /// <summary>
        /// Gear values as the checks treat them: -2 neutral (it drives the 空挡 timer), -1 reverse
        /// (违规倒车), and 0 upward forward gears, with 0 driving the 一挡连续距离 coroutine.
        /// </summary>
        private int currentGear; //车辆档位
        /// <summary>
        /// Written by CarSpeed on every speed event and read through the bridge by GetCurrentSpeed.
        /// </summary>
        public float currentSpeed;//车辆速度
        /// <summary>
        /// While true, Crimping, PitStop, the turn-light checks in HandleLineState, lane-change
        /// timing and the lane-change events of GetCarLineState are skipped; Init and ILReset set
        /// it to true.
        /// </summary>
        public bool isInitState;//是否是初始化状态
        /// <summary>
        /// Once true, ErrorHandGears, PitStop, Crimping and the turn-light checks stop deducting,
        /// and no neutral timer starts.
        /// </summary>
        public bool isEnd;
        /// <summary>
        /// TimeUtils timer key for the left indicator; OpenTurnLight starts it and HandleLineState
        /// reads its elapsed time.
        /// </summary>
        public const string TurnLeftLight = "左转灯";
        public const string TurnRightLight = "右转灯";
        /// <summary>
        /// Steering input limit for SteerChange; zero turns that check off.
        /// </summary>
        private float changeLineAngle;//变道方向盘角度
        /// <summary>
        /// Lower RPM bound used by RpmChange only.
        /// </summary>
        private float minEngineSpeed;
        /// <summary>
        /// Upper RPM bound used by RpmChange only.
        /// </summary>
        private float maxEngineSpeed;
        /// <summary>
        /// Speed limit for CarSpeed; zero turns the limit check off, but the pit-stop and
        /// gear/speed checks still run.
        /// </summary>
        private float maxCarSpeed;
        /// <summary>
        /// Stays true until the first non-neutral gear is selected, so sitting in neutral at the
        /// start is never timed by the 空挡 coroutine.
        /// </summary>
        private bool initGear = true;
        /// <summary>
        /// Last clutch state seen; HandleClutchActive acts only when an event changes it.
        /// </summary>
        private bool clutchState = false;
        /// <summary>
        /// Armed by PitStop once speed exceeds 1 and disarmed when the stop deduction fires;
        /// ILReset clears it.
        /// </summary>
        public bool pitStopSwitch = false;
        /// <summary>
        /// Minimum seconds between lane changes, compared by ChangeLineInterval against the 变道间隔
        /// timer.
        /// </summary>
        private float changeLineInterval = 0;//变道间隔
        /// <summary>
        /// Seconds a gear/speed mismatch may last before HandGearCarSpeedCheck deducts 10.
        /// </summary>
        private int gearRegionTime;
        /// <summary>
        /// Allowed speed window per forward gear, with bounds maxSpeed and mixSpeed, keyed by
        /// currentGear.
        /// </summary>
        private Dictionary<int, GearRegion> gearRegion;
        /// <summary>
        /// Runs the delegated checks (observation, accelerator, collisions, gear-change spacing and
        /// the neutral, clutch, turn-light and gear coroutines); Init creates it, and it must exist
        /// before ILReset or any handler that uses it runs.
        /// </summary>
        private StepDetection detection;
        /// <summary>
        /// Passed to StepDetection.HandChangeGearSpace on every gear event.
        /// </summary>
        private int changeGearTime;
        /// <summary>
        /// Passed to the turn-light coroutine that OpenTurnLight starts.
        /// </summary>
        private int turnLightOpenMaxTime;
        /// <summary>
        /// Passed to the neutral coroutine that HandChangeGear starts.
        /// </summary>
        private int nullGearTime;
        /// <summary>
        /// Passed to the clutch coroutine that HandleClutchActive starts.
        /// </summary>
        private int clutchMaxTime;
        /// <summary>
        /// Set by a gear-0 event during project 6 or 靠边停车; the next gear-0 event in a listed
        /// project restarts the 一挡连续距离 coroutine only while this is true.
        /// </summary>
        private bool lastProjectAround;
        /// <summary>
        /// Read by CollisionCar, which hands it to StepDetection with the message object and the
        /// score.
        /// </summary>
        private string currentPartName;

        /// <summary>
        /// 上一次校验数据
        /// </summary>
        private bool steerChangeLock;
        /// <summary>
        /// Cleared by RpmChange after an out-of-range deduction.
        /// </summary>
        private bool rpmChangeLock;
        /// <summary>
        /// Cleared after a speeding deduction; CarSpeed re-arms it only once speed falls more than
        /// 5 below maxCarSpeed.
        /// </summary>
        private bool carSpeedLock;
        /// <summary>
        /// Set by Crimping and released after a delay of 3; while true, further line crossings are
        /// ignored.
        /// </summary>
        private bool isCrimpingLock;
        /// <summary>
        /// Cleared for a delay of 1 after any turn-light deduction in HandleLineState, which blocks
        /// more turn-light deductions in that span.
        /// </summary>
        private bool turnLightLock;
        /// <summary>
        /// While true, HandleLineState skips all turn-light checks; Init and ILReset start it as
        /// true and SetCrossing changes it.
        /// </summary>
        private bool crossing;
        /// <summary>
        /// Lane of the whole car, or RoadLine.Null while the wheels disagree; HandleLineState and
        /// CheckLine set it from GetCarLineState.
        /// </summary>
        public Ixdelin.Controller.RoadLine currentCarLine;
        /// <summary>
        /// Indicator state kept by OpenTurnLight and compared with what TurnLight expects.
        /// </summary>
        public CarTurnLight currentTurnLight;
        /// <summary>
        /// Road of the last HandleLineState wheel event; TurnLight reads it before it is
        /// overwritten, so there it means the previous position.
        /// </summary>
        public RoadName currentRoadName;
        /// <summary>
        /// Last definition passed in when all four wheels agreed; TurnLight reads its
        /// unwantedLightSortIndex list.
        /// </summary>
        public LineDefinition currentLineDefinition;
        /// <summary>
        /// Direction of the last HandleLineState wheel event, read by TurnLight as the previous
        /// direction.
        /// </summary>
        public DirectionType currentDirectionType;
        /// <summary>
        /// Sort index of the last HandleLineState wheel event; CheckLine does not change it.
        /// </summary>
        public int currentSortindex;
        /// <summary>
        /// Sort index of the last settled lane; -1 means none yet, which stops GetCarLineState from
        /// reporting a lane change on the first settle.
        /// </summary>
        public int oldSortIndex;
        /// <summary>
        /// True from starting the 次高档使用时间累计 coroutine until stopping it, so HandChangeGear never
        /// starts it twice.
        /// </summary>
        public bool isCumulative;
        /// <summary>
        /// When true, HandleLineState checks how long the correct indicator was on once the car
        /// moves with it lit.
        /// </summary>
        public bool activeTurnLightTime;
        /// <summary>
        /// Minimum indicator-on seconds for that check.
        /// </summary>
        public int turnLightTime;

        /// <summary>
        /// Lane per wheel, seeded FrontLeft in Init; GetCarLineState reports a lane only when all
        /// four entries match.
        /// </summary>
        public Dictionary<CarWheelType, RoadLine> carLineState;
        /// <summary>
        /// Sort index per wheel; all four must match as well for a settled lane.
        /// </summary>
        public Dictionary<CarWheelType, int> carLineSort;
        private Queue<string> jumpStepName = new Queue<string>();
        /// <summary>
        /// One instance reused for every CollisionCar call.
        /// </summary>
        private PracticeMessageEventData practiceMessage = new PracticeMessageEventData();
        /// <summary>
        /// Highest gear value selected, raised in HandChangeGear; ILReset leaves it as it is.
        /// </summary>
        public int useMaxGear;
        /// <summary>
        /// Cleared when the gear/speed deduction fires and set again once speed is back inside the
        /// window by at least 1 on each side.
        /// </summary>
        private bool HandGearCarSpeedLock = true;

        public Subject3Controller()
        {
        }
        /// <summary>
        /// Registers the callback with TopRecords, which decides when it is called.
        /// </summary>
        public void AddScoreEventListener(Action<float> action)
        {
            TopRecords.AddScoreEventListener(action);
        }
        public void SetChangeLineAngle(float value) { changeLineAngle = value; }
        public void SetMinEngineSpeed(float value) { minEngineSpeed = value; }
        public void SetMaxEngineSpeed(float value) { maxEngineSpeed = value; }
        public void SetMaxCarSpeed(float value) { maxCarSpeed = value; }
        public void SetChangeLineInterval(float value) { changeLineInterval = value; }
        /// <summary>
        /// ErrorHandGears runs before the assignment, so it compares the requested gear with the
        /// previous one.
        /// </summary>
        public void SetCurrentGear(int value) { ErrorHandGears(value); currentGear = value; }
        public void SetIsCrimpingLock(bool value) { isCrimpingLock = value; }
        public void SetGearRegionTime(int value) { gearRegionTime = value; }
        public void SetIsEnd(bool value) { isEnd = value; }
        public void SetCrossing(bool value) { crossing = value; }
        public void SetCurrentTurnLight(CarTurnLight value) { currentTurnLight = value; }
        public void SetCurrentCarLine(Ixdelin.Controller.RoadLine value) { currentCarLine = value; }
        public void SetIsInitState(bool value) { isInitState = value; }
        public void SetTurnLightTime(int value) { turnLightTime = value; }
        public void SetChangeGearTime(int value) { changeGearTime = value; }
        public void SetTurnLightOpenMaxTime(int value) { turnLightOpenMaxTime = value; }
        public void SetNullGearTime(int value) { nullGearTime = value; }
        public void SetCluthMaxTime(int value) { clutchMaxTime = value; }
        public void SetInitGear(bool value) { initGear = value; }
        public void SetCluthState(bool value) { clutchState = value; }
        /// <summary>
        /// OtherDeductScore calls this with each deduction amount; what the score becomes is up to
        /// TopRecords.SetCurrentScore.
        /// </summary>
        public void SetCurrentScore(float value) { TopRecords.SetCurrentScore(value); }

        public int GetCurrentGear() { return currentGear; }
        public float GetCurrentSpeed() { return currentSpeed; }
        public float GetChangeLineInterval() { return changeLineInterval; }
        public bool GetIsEnd() { return isEnd; }
        public bool GetCrossing() { return crossing; }
        public CarTurnLight GetCurrentTurnLight() { return currentTurnLight; }
        public Ixdelin.Controller.RoadLine GetCurrentCarLine() { return currentCarLine; }
        public bool GetIsInitState() { return isInitState; }
        public Dictionary<CarWheelType, RoadLine> GetCarWheelLineState() { return carLineState; }
        public Dictionary<int, GearRegion> GetGearRegion() { return gearRegion; }
        public int GetTurnLightTime() { return turnLightTime; }
        public DirectionType GetCurrentDirectionType() { return currentDirectionType; }
        public int GetCurrentSortindex() { return currentSortindex; }
        public int GetOldSortIndex() { return oldSortIndex; }
        public int GetChangeGearTime() { return changeGearTime; }
        public int GetTurnLightOpenMaxTime() { return turnLightOpenMaxTime; }
        public int GetNullGearTime() { return nullGearTime; }
        public int GetCluthMaxTime() { return clutchMaxTime; }
        public bool GetInitGear() { return initGear; }
        public bool GetCluthState() { return clutchState; }
        /// <summary>
        /// The score lives in TopRecords, not in this class.
        /// </summary>
        public float GetCurrentScore() { return TopRecords.currentScore; }
        public int GetUseMaxGearFun() { return useMaxGear; }
        /// <summary>
        /// Needs detection, so it only works after Init.
        /// </summary>
        public float GetMoreSecondMaxGearTimeFun() { return detection.useMoreSecondGearTime; }
        /// <summary>
        /// Sets the starting state and binds the Subject3ControllerBridge delegates to this
        /// instance, so code that holds only the bridge reads and writes this controller. detection
        /// is created first because the next lines write to it. currentGear starts at 0 here,
        /// whereas ILReset sets -2.
        /// </summary>
        private void Init()
        {
            Logs.Log("热更配置信息--version:1.0.8");
            detection = new StepDetection();
            changeLineAngle = 0;
            currentGear = 0;
            useMaxGear = 0;
            detection.useMoreSecondGearTime = 0;
            oldSortIndex = -1;
            steerChangeLock = true;
            rpmChangeLock = true;
            carSpeedLock = true;
            isCrimpingLock = false;
            turnLightLock = true;
            isInitState = true;
            isEnd = false;
            crossing = true;
            lastProjectAround = false;

            currentTurnLight = CarTurnLight.Null;
            // All four wheels start on the same lane and sort index, so GetCarLineState can return
            // FrontLeft before any wheel event arrives.
            carLineState = new Dictionary<CarWheelType, RoadLine>
            {
                { CarWheelType.FL, RoadLine.FrontLeft },
                { CarWheelType.FR, RoadLine.FrontLeft },
                { CarWheelType.RL, RoadLine.FrontLeft },
                { CarWheelType.RR, RoadLine.FrontLeft },
            };
            carLineSort = new Dictionary<CarWheelType, int>
            {
                { CarWheelType.FL, 0 },
                { CarWheelType.FR, 0 },
                { CarWheelType.RL, 0 },
                { CarWheelType.RR, 0 },
            };
            // Regions exist for gears 0 to 4 only; HandGearCarSpeedCheck indexes this map by
            // currentGear.
            gearRegion = new Dictionary<int, GearRegion>
            {
                { 0, new GearRegion() },
                { 1, new GearRegion() },
                { 2, new GearRegion() },
                { 3, new GearRegion() },
                { 4, new GearRegion() },
            };

            // Method groups capture this instance; running Init on another instance points the
            // bridge at that one instead.
            Subject3ControllerBridge.GetCurrentGearFunc = GetCurrentGear;
            Subject3ControllerBridge.GetCurrentSpeedFunc = GetCurrentSpeed;
            Subject3ControllerBridge.GetChangeLineInterval = GetChangeLineInterval;
            Subject3ControllerBridge.GetIsEndFunc = GetIsEnd;
            Subject3ControllerBridge.GetIsInitState = GetIsInitState;
            Subject3ControllerBridge.GetCurrentTurnLight = GetCurrentTurnLight;
            Subject3ControllerBridge.GetCurrentCarLine = GetCurrentCarLine;
            Subject3ControllerBridge.GetCrossing = GetCrossing;
            Subject3ControllerBridge.GetCarLineState = GetCarWheelLineState;
            Subject3ControllerBridge.GetGearRegion = GetGearRegion;
            Subject3ControllerBridge.GetCurrentDirectionType = GetCurrentDirectionType;
            Subject3ControllerBridge.GetCurrentSortindex = GetCurrentSortindex;
            Subject3ControllerBridge.GetOldSortIndex = GetOldSortIndex;

            Subject3ControllerBridge.GetNullGearTime = GetNullGearTime;
            Subject3ControllerBridge.GetCluthMaxTime = GetCluthMaxTime;
            Subject3ControllerBridge.GetCurrentScore = GetCurrentScore;
            Subject3ControllerBridge.GetErrorRecordFun = GetErrorRecord;
            Subject3ControllerBridge.GetUseMaxGearFun = GetUseMaxGearFun;
            Subject3ControllerBridge.GetMoreSecondMaxGearTimeFun = GetMoreSecondMaxGearTimeFun;
            // Crimping's delayed release calls this delegate, so it needs this binding to reach
            // this instance.
            Subject3ControllerBridge.SetIsCrimpingLock = SetIsCrimpingLock;
            Subject3ControllerBridge.RemoveScoreEventListenerAll = TopRecords.RemoveScoreEventListenerAll;
            // Records added through this delegate carry the amount in the text, so they never
            // equal the plain action texts that OtherDeductScore checks for duplicates.
            Subject3ControllerBridge.AdderrorRecord = AddErrorRecord;
            Subject3ControllerBridge.ResetRecords = TopRecords.ResetRecords;
        }

        /// <summary>
        /// 主工程事件
        /// </summary>
        public void RegisterEventListenerToMain()
        {
            // Handlers are method groups, so RemoveEventListenerToMain can remove the same pairs;
            // CarSpeed alone drives the pit-stop, gear/speed-window and speed-limit checks.
            EventManager.RegisterEventListener("BorderCollision", BorderCollision);
            EventManager.RegisterEventListener(nameof(Subject3EventType.SteerChange), SteerChange);
            EventManager.RegisterEventListener(nameof(Subject3EventType.Crimping), Crimping);
            EventManager.RegisterEventListener(nameof(Subject3EventType.ChangeAutoGear), ErrorAutoGears);
            EventManager.RegisterEventListener(nameof(Subject3EventType.HandleRoadLineWheel), HandleLineState);
            EventManager.RegisterEventListener("ModuleButton", Look_Left_Right);
            EventManager.RegisterEventListener(nameof(Subject3EventType.AcceleratorPedal), AcceleratorPedal);
            EventManager.RegisterEventListener(nameof(Subject3EventType.HandChangeGear), HandChangeGear);
            EventManager.RegisterEventListener(nameof(Subject3EventType.ClutchActive), HandleClutchActive);
            EventManager.RegisterEventListener(nameof(Subject3EventType.ChangeLightStatus), OpenTurnLight);
            EventManager.RegisterEventListener(nameof(Subject3EventType.CollisionCar), CollisionCar);
            EventManager.RegisterEventListener(nameof(Subject3EventType.OtherDeductScore), OtherDeductScore);
            EventManager.RegisterEventListener(nameof(Subject3EventType.ChechRoadLineWheel), CheckLine);
            EventManager.RegisterEventListener(nameof(Subject3EventType.CarSpeed), CarSpeed);
            EventManager.RegisterEventListener(nameof(Subject3EventType.Whistle), Whistle);
        }
        public void RemoveEventListenerToMain()
        {
            // Mirrors the registration list with the same event names and handlers.
            EventManager.RemoveEventListener(nameof(Subject3EventType.BorderCollision), BorderCollision);
            EventManager.RemoveEventListener(nameof(Subject3EventType.SteerChange), SteerChange);
            EventManager.RemoveEventListener(nameof(Subject3EventType.Crimping), Crimping);
            EventManager.RemoveEventListener(nameof(Subject3EventType.ChangeAutoGear), ErrorAutoGears);
            EventManager.RemoveEventListener(nameof(Subject3EventType.HandleRoadLineWheel), HandleLineState);
            EventManager.RemoveEventListener("ModuleButton", Look_Left_Right);
            EventManager.RemoveEventListener(nameof(Subject3EventType.AcceleratorPedal), AcceleratorPedal);
            EventManager.RemoveEventListener(nameof(Subject3EventType.HandChangeGear), HandChangeGear);
            EventManager.RemoveEventListener(nameof(Subject3EventType.ClutchActive), HandleClutchActive);
            EventManager.RemoveEventListener(nameof(Subject3EventType.ChangeLightStatus), OpenTurnLight);
            EventManager.RemoveEventListener(nameof(Subject3EventType.CollisionCar), CollisionCar);
            EventManager.RemoveEventListener(nameof(Subject3EventType.OtherDeductScore), OtherDeductScore);
            EventManager.RemoveEventListener(nameof(Subject3EventType.ChechRoadLineWheel), CheckLine);
            EventManager.RemoveEventListener(nameof(Subject3EventType.CarSpeed), CarSpeed);
            EventManager.RemoveEventListener(nameof(Subject3EventType.Whistle), Whistle);
        }
        /// <summary>
        /// 碰撞边界
        /// </summary>
        /// <param name="data"></param>
        private void BorderCollision(EventData data)
        {
            // The 100-point deduction is sent as an event, so it passes the playback and
            // duplicate-text filter in OtherDeductScore.
            EventManager.FireEvent("MoadlMessage", new EventData() { data = "车辆发生碰撞，成绩不合格" });
            EventManager.FireEvent("OtherDeductScore", new EventData() { action = "车辆发生碰撞，成绩不合格", data = 100 });
        }
        
        /// <summary>
        /// 变道违规判断
        /// </summary>
        /// <param name="data"></param>
        private void SteerChange(EventData data)
        {
            // Example with changeLineAngle 30: an input of -35 deducts once, later inputs beyond
            // 30 do nothing, and one at or below 30 re-arms the check.
            if (changeLineAngle == 0) return;
            if (Mathf.Abs(((EventSteerData)data).steerInput) > changeLineAngle)
            {
                if (steerChangeLock)
                {
                    EventManager.FireEvent("OtherDeductScore", new EventData() { action = "超车角度不符合规定，扣100分", data = 100 });
                    EventManager.FireEvent("MoadlMessage", new EventData() { data = "超车角度不符合规定，扣100分" });
                    steerChangeLock = false;
                }
            }
            else
            {
                steerChangeLock = true;
            }
        }
        /// <summary>
        /// 车辆转速判断
        /// </summary>
        /// <param name="data"></param>
        private void RpmChange(EventData data)
        {
            // Fires when the lock is set and the value is above maxEngineSpeed or below
            // minEngineSpeed, then clears the lock; any other call sets it again. data.data must
            // box a float.
            if (rpmChangeLock && (float)data.data > maxEngineSpeed)
            {
                EventManager.FireEvent("OtherDeductScore", new EventData() { action = "发动机转速过高，扣100分", data = 100 });
                EventManager.FireEvent("MoadlMessage", new EventData() { data = "发动机转速过高，扣100分" });
                rpmChangeLock = false;
            }
            else if (rpmChangeLock && (float)data.data < minEngineSpeed)
            {
                EventManager.FireEvent("OtherDeductScore", new EventData() { action = "发动机转速过低，扣100分", data = 100 });
                EventManager.FireEvent("MoadlMessage", new EventData() { data = "发动机转速过低，扣100分" });
                rpmChangeLock = false;
            }
            else
            {
                rpmChangeLock = true;
            }
        }
        /// <summary>
        /// data.data must box a float. The speed limit is tested last, so a maxCarSpeed of 0 turns
        /// off only that test. Example with limit 40: 41 deducts and locks, 38 keeps it locked, 34
        /// re-arms.
        /// </summary>
        public void CarSpeed(EventData data)
        {
            // Stored first so bridge readers and later handlers see the latest speed.
            currentSpeed = (float)data.data;
            PitStop(currentSpeed);
            // The gear window applies to manual gearboxes only, as set in RCC_Settings.
            if (!RCC_Settings.Instance.useAutomaticGear) HandGearCarSpeedCheck(currentSpeed);
            if (maxCarSpeed == 0)
                return;
            if ((float)data.data > maxCarSpeed)
            {
                if (carSpeedLock)
                {
                    EventManager.FireEvent("OtherDeductScore", new EventData() { action = "不按规定速度行驶，扣100分", data = 100 });
                    EventManager.FireEvent("MoadlMessage", new EventData() { data = "不按规定速度行驶，扣100分" });
                    carSpeedLock = false;
                }
            }
            else if ((float)data.data < maxCarSpeed - 5f)
            {
                // Re-arming only below limit minus 5 keeps speed hovering at the limit from
                // repeating the message.
                carSpeedLock = true;
            }
        }
        /// <summary>
        /// Example: speed 5 arms the check, then 0 deducts 中途停车 and disarms it; a later stop fires
        /// the message again, but OtherDeductScore drops the repeated action text until the records
        /// are reset.
        /// </summary>
        private void PitStop(float speed)
        {
            if (isInitState || Subject3Store.exam3 == Exam3Project.靠边停车)
                return;
            if (isEnd)
            {
                return;
            }
            // The check is armed once speed exceeds 1. It deducts when speed falls to 0.01 or
            // below, then disarms, so each stop counts once until the car moves again. It is
            // skipped in the initial state, in 靠边停车 and after the end.
            if (pitStopSwitch)
            {
                if (speed <= 0.01f)
                {
                    pitStopSwitch = false;
                    EventManager.FireEvent("OtherDeductScore", new EventData() { action = "中途停车，扣100分", data = 100 });
                    EventManager.FireEvent("MoadlMessage", new EventData() { data = "中途停车，扣100分" });
                }

            }
            else
            {
                if (speed > 1)
                {
                    pitStopSwitch = true;
                }
            }
        }
        /// <summary>
        /// 手动挡车辆档位
        /// </summary>
        /// <param name="gear"></param>
        private void ErrorHandGears(int gear)
        {
            // Manual gearboxes only. Examples: 0 to 2 deducts (difference 2), 2 to 0 passes, -1 to
            // 1 deducts, -2 to 0 passes, -2 to 1 deducts. Selecting -1 deducts whatever the
            // previous gear was.
            if (isEnd) return;
            if (!RCC_Settings.Instance.useAutomaticGear)
            {
                if (gear == -1)
                {
                    EventManager.FireEvent("OtherDeductScore", new EventData() { action = "违规倒车，扣100分", data = 100 });
                    EventManager.FireEvent("MoadlMessage", new EventData() { data = "违规倒车，扣100分" });
                }
                else
                {
                    if (currentGear == -2)
                    {
                        if (gear == 0 || gear == currentGear)
                        {
                            return;
                        }
                        EventManager.FireEvent("OtherDeductScore", new EventData() { action = "违规加挡，扣100分", data = 100 });
                        EventManager.FireEvent("MoadlMessage", new EventData() { data = "违规加挡，扣100分" });
                    }
                    else
                    {
                        if (gear - currentGear > 1)
                        {
                            EventManager.FireEvent("OtherDeductScore", new EventData() { action = "违规加挡，扣100分", data = 100 });
                            EventManager.FireEvent("MoadlMessage", new EventData() { data = "违规加挡，扣100分" });
                        }
                    }
                }
            }

        }
        /// <summary>
        /// 超车换向
        /// </summary>
        private void ChangeFrontOrBack()
        {
            // Called by HandChangeGear when the gear crosses between reverse and a forward gear.
            EventManager.FireEvent("QuickStop");
        }
        /// <summary>
        /// 车道扎实线
        /// </summary>
        /// <param name="data"></param>
        public void Crimping(EventData data)
        {
            // data.action names the wheel, and in project 6 the FR wheel is exempt. The lock is
            // set at once and released after a delay of 3 by ChangeIsCrimpingLock; the message
            // shows on each unlocked crossing, but the repeated action text is only scored once.
            if (isCrimpingLock || isEnd || isInitState)
                return;
            if (Subject3ControllerBridge.Instance.GetCurrentProject == Exam3Project.Exam3Project_6 && data.action == "FR") return;
            isCrimpingLock = true;
            EventManager.FireEvent("MoadlMessage", new EventData() { data = "车轮扎实线，扣100分" });
            EventManager.FireEvent("OtherDeductScore", new EventData() { action = "车轮扎实线，扣100分", data = 100 });
            TaskManager.Instance.WaitTimeTodo(3, ChangeIsCrimpingLock);
        }
        private void ChangeIsCrimpingLock()
        {
            // Goes through the bridge delegate, which Init binds to this instance's
            // SetIsCrimpingLock.
            Subject3ControllerBridge.SetIsCrimpingLock(false);
        }
        /// <summary>
        /// 手动挡车速与档位
        /// </summary>
        /// <param name="carSpeed"></param>
        public void HandGearCarSpeedCheck(float carSpeed)
        {
            // Neutral and reverse have no speed window. Gears above 4 have no entry in gearRegion.
            if (currentGear < 0)
                return;
            // A mismatch is speed above maxSpeed or at or below mixSpeed. It clears only when
            // speed is inside by at least 1 on both sides, so between those bands the timer
            // neither restarts nor clears.
            if (gearRegion[currentGear].maxSpeed < carSpeed || gearRegion[currentGear].mixSpeed >= carSpeed)
            {
                // Example with mixSpeed 10, maxSpeed 30 and gearRegionTime 3: speed 31 starts the
                // timer, later mismatching calls stop it and read the seconds, deducting 10 once
                // they reach 3; 29.5 changes nothing and 25 removes the timer and re-arms.
                if (TimeUtils.ContainsKey("车速与档位不匹配"))
                {
                    if (HandGearCarSpeedLock)
                    {
                        TimeUtils.Stop("车速与档位不匹配");
                        // GetTimeUseS returns text ending in 秒, which is stripped before parsing.
                        if (float.Parse(TimeUtils.GetTimeUseS("车速与档位不匹配").Replace("秒", "")) >= gearRegionTime)
                        {
                            HandGearCarSpeedLock = false;
                            EventManager.FireEvent("MoadlMessage", new EventData() { data = "当前档位与车速不匹配，扣10分" });
                            EventManager.FireEvent("OtherDeductScore", new EventData() { action = "当前档位与车速不匹配，扣10分", data = 10 });

                        }
                    }
                }
                else
                {
                    TimeUtils.Start("车速与档位不匹配");
                }
            }
            else if (gearRegion[currentGear].maxSpeed - 1 >= carSpeed && gearRegion[currentGear].mixSpeed + 1 <= carSpeed)
            {
                if (TimeUtils.ContainsKey("车速与档位不匹配"))
                {
                    TimeUtils.Remove("车速与档位不匹配");
                    HandGearCarSpeedLock = true;
                }
            }
        }
        /// <summary>
        /// 自动挡档位
        /// </summary>
        /// <param name="data"></param>
        private void ErrorAutoGears(EventData data)
        {
            // Automatic gearboxes only; data.data must box a CurrentGears value, and each R report
            // sends a deduction that OtherDeductScore filters by text.
            if (!RCC_Settings.Instance.useAutomaticGear) return;
            if ((CurrentGears)data.data == CurrentGears.R)
            {
                EventManager.FireEvent("OtherDeductScore", new EventData() { action = "违规倒车，扣100分", data = 100 });
                EventManager.FireEvent("MoadlMessage", new EventData() { data = "违规倒车，扣100分" });
            }
        }
        /// <summary>
        /// 检测车与板子碰撞
        /// </summary>
        /// <param name="data"></param>
        private void HandleLineState(EventData data)
        {
            // Handles one wheel crossing a lane marker. The turn-light checks run first, while the
            // current fields still hold the previous position; then this wheel's lane and sort
            // index are stored and the settled lane is recomputed. The checks need a settled lane
            // before this event, so once the first wheel crosses, the lane turns Null and the
            // other wheels of the same crossing skip them.
            WheelLineData wheelLineData = data as WheelLineData;
            if (!isInitState)
            {
                if (currentCarLine != RoadLine.Null)
                {
                    if (turnLightLock && !crossing && !isEnd)
                    {
                        // No indicator although TurnLight expects one deducts 变道前未开启转向灯.
                        if (currentTurnLight == CarTurnLight.Null && TurnLight(wheelLineData.lineDefinition.roadName, wheelLineData.lineDefinition.directionType, wheelLineData.lineDefinition.roadLine, wheelLineData.lineDefinition.sortIndex) != CarTurnLight.Null)
                        {
                            turnLightLock = false;
                            TaskManager.Instance.WaitTimeTodo(1, () =>
                            {
                                turnLightLock = true;
                            });
                            EventManager.FireEvent("MoadlMessage", new EventData() { data = "变道前未开启转向灯，扣100分" });
                            EventManager.FireEvent("OtherDeductScore", new EventData() { action = "变道前未开启转向灯，扣100分", data = 100 });
                        }
                        else if (currentTurnLight != TurnLight(wheelLineData.lineDefinition.roadName, wheelLineData.lineDefinition.directionType, wheelLineData.lineDefinition.roadLine, wheelLineData.lineDefinition.sortIndex))
                        {
                            // Indicator differs from the expected one; it deducts only when the
                            // expected light is not Null, so an indicator lit for a move that
                            // needs none passes. The logs dump both positions.
                            if (TurnLight(wheelLineData.lineDefinition.roadName, wheelLineData.lineDefinition.directionType, wheelLineData.lineDefinition.roadLine, wheelLineData.lineDefinition.sortIndex) != CarTurnLight.Null)
                            {
                                Logs.Log("当前转向灯方向---------" + currentTurnLight.ToString());
                                Logs.Log("算法转向灯方向---------" + TurnLight(wheelLineData.lineDefinition.roadName, wheelLineData.lineDefinition.directionType, wheelLineData.lineDefinition.roadLine, wheelLineData.lineDefinition.sortIndex).ToString());
                                Logs.Log("当前道路---------" + currentRoadName.ToString());
                                Logs.Log("目标道路---------" + wheelLineData.lineDefinition.roadName.ToString());
                                Logs.Log("当前行驶方向---------" + currentDirectionType.ToString());
                                Logs.Log("目标行驶方向---------" + wheelLineData.lineDefinition.directionType.ToString());
                                Logs.Log("当前车道---------" + currentCarLine.ToString());
                                Logs.Log("目标车道---------" + wheelLineData.lineDefinition.roadLine.ToString());
                                Logs.Log("当前车道排序---------" + currentSortindex.ToString());
                                Logs.Log("目标车道排序---------" + wheelLineData.lineDefinition.sortIndex.ToString());
                                Logs.Log("原本车道排序---------" + oldSortIndex.ToString());
                                turnLightLock = false;
                                TaskManager.Instance.WaitTimeTodo(1, () =>
                                {
                                    turnLightLock = true;
                                });
                                EventManager.FireEvent("MoadlMessage", new EventData() { data = "转向灯与实际转向方向不一致，扣100分" });
                                EventManager.FireEvent("OtherDeductScore", new EventData() { action = "转向灯与实际转向方向不一致，扣100分", data = 100 });
                            }
                        }
                        else if (activeTurnLightTime)
                        {
                            // Reached when the indicator equals the expected one, both Null
                            // included. The lit side's timer is ended (the right one whenever the
                            // light is not Left), and it deducts if fewer than turnLightTime
                            // seconds passed. Example: turnLightTime 3 and left lit for 2 seconds
                            // gives a deduction; a null elapsed time skips it.
                            turnLightLock = false;
                            TaskManager.Instance.WaitTimeTodo(1, () =>
                            {
                               turnLightLock = true;
                            });
                            TimeUtils.End(currentTurnLight == CarTurnLight.Left ? TurnLeftLight : TurnRightLight);
                            if (TimeUtils.GetTimeUseS(currentTurnLight == CarTurnLight.Left ? TurnLeftLight : TurnRightLight) != null && float.Parse(TimeUtils.GetTimeUseS(currentTurnLight == CarTurnLight.Left ? TurnLeftLight : TurnRightLight).Replace("秒", "")) < turnLightTime)
                            {
                                EventManager.FireEvent("MoadlMessage", new EventData() { data = "转向灯开启时间少于" + turnLightTime.ToString() + "秒，扣100分" });
                                EventManager.FireEvent("OtherDeductScore", new EventData() { action = "转向灯开启时间少于" + turnLightTime.ToString() + "秒，扣100分", data = 100 });
                            }
                        }
                    }
                }
            }
            // Must come after the checks above, because TurnLight compares against the values
            // these lines overwrite.
            carLineState[wheelLineData.wheelType] = wheelLineData.lineDefinition.roadLine;
            carLineSort[wheelLineData.wheelType] = wheelLineData.lineDefinition.sortIndex;
            currentRoadName = wheelLineData.lineDefinition.roadName;
            currentDirectionType = wheelLineData.lineDefinition.directionType;
            currentSortindex = wheelLineData.lineDefinition.sortIndex;
            // GetCarLineState also moves oldSortIndex forward and may schedule delayed lane-change
            // events.
            Ixdelin.Controller.RoadLine carLine = GetCarLineState(wheelLineData.lineDefinition);
            if (!isInitState)
            {
                if (carLine != RoadLine.Null)
                {

                    // Any change of settled lane kind restarts 变道间隔, which ChangeLineInterval
                    // later ends and measures.
                    if (currentCarLine != carLine)
                    {
                        TimeUtils.Start("变道间隔");
                    }
                }
            }
            // Null while the wheels straddle a line, which turns off the turn-light checks until
            // all four agree again.
            currentCarLine = carLine;
            // Listeners get the lane and oldSortIndex, which GetCarLineState has just set to
            // currentSortindex if all wheels agreed.
            EventManager.FireEvent("HandleLine", new EventData() { data = new LineDefinition() { roadLine = currentCarLine, sortIndex = oldSortIndex } });
        }
        /// <summary>
        /// 观察判断
        /// </summary>
        /// <param name="data"></param>
        private void Look_Left_Right(EventData data)
        {
            // Forwards the button state to StepDetection.
            EventButtonData eventButtonData = (EventButtonData)data;
            detection.Look_Left_Right(eventButtonData.Bl);
        }
        private void AcceleratorPedal(EventData data)
        {
            // data.data must box a bool.
            detection.AcceleratorPedal((bool)data.data);
        }
        private void CollisionCar(EventData data)
        {
            // Passes a snapshot of the current score taken at event time.
            detection.CollisionCar(practiceMessage, currentPartName, TopRecords.currentScore);
        }
        /// <summary>
        /// 手动挡检测
        /// </summary>
        /// <param name="data"></param>
        private void HandChangeGear(EventData data)
        {
            // The reverse/forward test uses the old gear; SetCurrentGear then checks and assigns,
            // and everything after sees the new gear. Example: -2 to -1 fires no QuickStop, since
            // the old gear is not above -1, but ErrorHandGears still deducts for reverse.
            if ((currentGear == -1 && (int)data.data != -1) || (currentGear > -1 && (int)data.data == -1))
            {
                ChangeFrontOrBack();
            }
            SetCurrentGear((int)data.data);
            if (useMaxGear < currentGear)
            {
                useMaxGear = currentGear;
            }
            // Called on every gear event, including one that repeats the current gear.
            detection.HandChangeGearSpace(changeGearTime);
            if (currentGear != -2)
                initGear = false;
            // Neutral timing starts only after the first non-neutral gear and outside the initial
            // and end states; any other gear removes the timer and stops the coroutine by its
            // name.
            if (currentGear == -2)
            {
                if (!isEnd && !isInitState)
                {
                    if (!initGear)
                    {
                        TimeUtils.Start("空挡");
                        ILRuntimeWrapper.Instance.DoCoroutineHotfix(detection.INullGearTime(nullGearTime), "空挡");
                    }
                }
            }
            else
            {
                TimeUtils.Remove("空挡");
                ILRuntimeWrapper.Instance.StopCoroutineHotfix("空挡");
            }
            // Gear 0 drives the "一挡连续距离" coroutine. Project 6 and 靠边停车 stop it and set
            // lastProjectAround. The listed projects restart it only if the previous gear-0 event
            // came during 6 or 靠边停车. Unlisted projects always start it.
            if (currentGear == 0)
            {
                // The project is read from Ixdelin.Controller.Subject3Controller.instance, which
                // is a different class from this one.
                switch (Ixdelin.Controller.Subject3Controller.instance.currentProject)
                {
                    case Exam3Project.Exam3Project_1:
                    case Exam3Project.Exam3Project_2:
                    case Exam3Project.Exam3Project_3:
                    case Exam3Project.Exam3Project_4:
                    case Exam3Project.Exam3Project_5:
                    case Exam3Project.Exam3Project_7:
                    case Exam3Project.Exam3Project_8:
                    case Exam3Project.Exam3Project_9:
                    case Exam3Project.Exam3Project_10:
                    case Exam3Project.Exam3Project_11:
                    case Exam3Project.Exam3Project_12:
                    case Exam3Project.Exam3Project_13:
                    case Exam3Project.Exam3Project_14:
                    case Exam3Project.Exam3Project_15:
                    case Exam3Project.Exam3Project_17:
                    case Exam3Project.加减档:
                    case Exam3Project.Exam3Project_19:
                    case Exam3Project.Exam3Project_20:
                        if (lastProjectAround) ILRuntimeWrapper.Instance.DoCoroutineHotfix(detection.FirstGearTravelDistance(), "一挡连续距离");
                        lastProjectAround = false;
                        break;
                    case Exam3Project.Exam3Project_6:
                    case Exam3Project.靠边停车:
                        ILRuntimeWrapper.Instance.StopCoroutineHotfix("一挡连续距离");
                        lastProjectAround = true;
                        break;
                    default:
                        ILRuntimeWrapper.Instance.DoCoroutineHotfix(detection.FirstGearTravelDistance(), "一挡连续距离");
                        break;
                }
            }
            else
            {
                ILRuntimeWrapper.Instance.StopCoroutineHotfix("一挡连续距离");
            }
            // In 加减档, gears above 2 add up time under "次高档使用时间累计". isCumulative stops the
            // coroutine from being started twice, or stopped when it is not running.
            if (Subject3Store.exam3 == Exam3Project.加减档)
            {
                if (currentGear > 2)
                {
                    if (!isCumulative)
                    {
                        ILRuntimeWrapper.Instance.DoCoroutineHotfix(detection.CumulativeMoreSecondMaxGearTime(), "次高档使用时间累计");
                        isCumulative = true;
                    }
                }
                else
                {
                    if (isCumulative)
                    {
                        ILRuntimeWrapper.Instance.StopCoroutineHotfix("次高档使用时间累计");
                        isCumulative = false;
                    }
                }
            }
        }
        /// <summary>
        /// 离合状态
        /// </summary>
        /// <param name="data"></param>
        private void HandleClutchActive(EventData data)
        {
            // Repeated events with the same state do nothing, so the timer is not restarted and no
            // second coroutine starts.
            if (clutchState != (bool)data.data)
            {
                clutchState = (bool)data.data;
                if (clutchState)
                {
                    TimeUtils.Start("使用离合");
                    ILRuntimeWrapper.Instance.DoCoroutineHotfix(detection.IClutchMaxTime(clutchMaxTime), "使用离合");
                }
                else
                {
                    TimeUtils.Remove("使用离合");
                    ILRuntimeWrapper.Instance.StopCoroutineHotfix("使用离合");
                }
            }
        }
        /// <summary>
        /// 开启转向灯方向类型
        /// </summary>
        /// <param name="data"></param>
        private void OpenTurnLight(EventData data)
        {
            // data.data must be a LightData. Choosing the lit side again does nothing. Switching
            // sides restarts the new side's timer and removes the other, while 开启转向灯 keeps its
            // first start until the light goes off. isEnd is passed by value, so the coroutine
            // keeps the value from its start.
            LightData lightData = data.data as LightData;
            if (lightData.light == CarTurnLight.Right)
            {
                if (currentTurnLight != lightData.light)
                {
                    TimeUtils.Start(TurnRightLight);
                    TimeUtils.Remove(TurnLeftLight);
                    currentTurnLight = CarTurnLight.Right;
                    if (!TimeUtils.ContainsKey("开启转向灯"))
                        TimeUtils.Start("开启转向灯");
                    // No coroutine runs in 靠边停车.
                    if (Subject3Store.exam3 != Exam3Project.靠边停车)
                        ILRuntimeWrapper.Instance.DoCoroutineHotfix(detection.ITurnLightOpenMaxTime(turnLightOpenMaxTime, isEnd), "开启转向灯");

                }
            }
            else if (lightData.light == CarTurnLight.Left)
            {
                if (currentTurnLight != lightData.light)
                {
                    TimeUtils.Start(TurnLeftLight);
                    TimeUtils.Remove(TurnRightLight);
                    currentTurnLight = CarTurnLight.Left;
                    if (!TimeUtils.ContainsKey("开启转向灯"))
                        TimeUtils.Start("开启转向灯");
                    if (Subject3Store.exam3 != Exam3Project.靠边停车)
                        ILRuntimeWrapper.Instance.DoCoroutineHotfix(detection.ITurnLightOpenMaxTime(turnLightOpenMaxTime, isEnd), "开启转向灯");
                }
            }
            else if (lightData.light == CarTurnLight.Null)
            {
                // Clears the combined timer and the task named 开启转向灯; the 左转灯 and 右转灯 timers stay
                // in place.
                currentTurnLight = CarTurnLight.Null;
                TimeUtils.Remove("开启转向灯");
                TaskManager.Instance.RemoveTask("开启转向灯");
            }
        }
        /// <summary>
        /// 变道频率检测
        /// </summary>
        private void ChangeLineInterval()
        {
            // Example with changeLineInterval 10: a lane change 6 seconds after the previous one
            // deducts, and a null elapsed time skips the check.
            TimeUtils.End("变道间隔");
            if (TimeUtils.GetTimeUseS("变道间隔") != null && float.Parse(TimeUtils.GetTimeUseS("变道间隔").Replace("秒", "")) < changeLineInterval)
            {
                EventManager.FireEvent("MoadlMessage", new EventData() { data = "频繁变道，扣100分" });
                EventManager.FireEvent("OtherDeductScore", new EventData() { action = "频繁变道，扣100分", data = 100 });
            }
        }
        /// <summary>
        /// 左右转向灯计算方式
        /// </summary>
        /// <param name="roadLine"></param>
        /// <returns></returns>
        private CarTurnLight TurnLight(RoadName roadName, DirectionType directionType, Ixdelin.Controller.RoadLine roadLine, int sortIndex = 0)
        {
            // Works out the indicator a move to the given target needs, relative to the current
            // fields, which describe the previous position. On another road the turn between
            // directions decides it, for example Up to Right gives Right, Up to Left gives Left
            // and Right to Down gives Right, while the same or the opposite direction gives Null.
            // Any case not matched falls through to Null.
            if (roadName != currentRoadName)
            {
                // Leaving a PitStop lane for another road needs Left whatever the directions are.
                if (currentCarLine == RoadLine.PitStop) { return CarTurnLight.Left; }
                switch (directionType)
                {
                    case DirectionType.Up:
                        switch (currentDirectionType)
                        {
                            case DirectionType.Right:
                                return CarTurnLight.Left;
                            case DirectionType.Left:
                                return CarTurnLight.Right;
                            default:
                                return CarTurnLight.Null;
                        }
                    case DirectionType.Right:
                        switch (currentDirectionType)
                        {
                            case DirectionType.Up:
                                return CarTurnLight.Right;
                            case DirectionType.Down:
                                return CarTurnLight.Left;
                            default:
                                return CarTurnLight.Null;
                        }
                    case DirectionType.Down:
                        switch (currentDirectionType)
                        {
                            case DirectionType.Right:
                                return CarTurnLight.Right;
                            case DirectionType.Left:
                                return CarTurnLight.Left;
                            default:
                                return CarTurnLight.Null;
                        }
                    case DirectionType.Left:
                        switch (currentDirectionType)
                        {
                            case DirectionType.Up:
                                return CarTurnLight.Left;
                            case DirectionType.Down:
                                return CarTurnLight.Right;
                            default:
                                return CarTurnLight.Null;
                        }
                }
            }
            else
            {
                // On the same road, a change of direction needs Left.
                if (directionType != currentDirectionType) return CarTurnLight.Left;
                if (currentCarLine != roadLine)
                {
                    // Target sort indexes listed in unwantedLightSortIndex need no indicator on a
                    // lane-kind change.
                    if (currentLineDefinition.unwantedLightSortIndex.IndexOf(sortIndex) != -1)
                    {
                        return CarTurnLight.Null;
                    }
                    else
                    {
                        // From FrontLeft, any other lane kind needs Right.
                        if (currentCarLine == RoadLine.FrontLeft)
                            return CarTurnLight.Right;
                        else if (currentCarLine == RoadLine.FrontRight)
                        {
                            switch (roadLine)
                            {
                                case RoadLine.FrontLeft:
                                    return CarTurnLight.Left;
                                case RoadLine.FrontRight:
                                    return CarTurnLight.Null;
                                case RoadLine.FrontRightToLeft:
                                    return CarTurnLight.Left;
                                case RoadLine.FrontRightToRight:
                                    return CarTurnLight.Null;
                                case RoadLine.ThroughLane:
                                    return CarTurnLight.Right;
                                case RoadLine.Null:
                                    return CarTurnLight.Null;
                                case RoadLine.PitStop:
                                    return CarTurnLight.Right;
                            }
                        }
                        else if (currentCarLine == RoadLine.FrontRightToLeft)
                        {
                            // From FrontRightToLeft, only FrontLeft needs Left; FrontRight and
                            // ThroughLane need Right.
                            switch (roadLine)
                            {
                                case RoadLine.FrontLeft:
                                    return CarTurnLight.Left;
                                case RoadLine.FrontRight:
                                    return CarTurnLight.Right;
                                case RoadLine.FrontRightToLeft:
                                    return CarTurnLight.Null;
                                case RoadLine.FrontRightToRight:
                                    return CarTurnLight.Null;
                                case RoadLine.ThroughLane:
                                    return CarTurnLight.Right;
                                case RoadLine.Null:
                                    return CarTurnLight.Null;
                                case RoadLine.PitStop:
                                    return CarTurnLight.Null;
                            }
                        }
                        else if (currentCarLine == RoadLine.ThroughLane)
                        {
                            switch (roadLine)
                            {
                                case RoadLine.FrontLeft:
                                    return CarTurnLight.Left;
                                case RoadLine.FrontRight:
                                    return CarTurnLight.Left;
                                case RoadLine.FrontRightToLeft:
                                    return CarTurnLight.Left;
                                case RoadLine.FrontRightToRight:
                                    return CarTurnLight.Left;
                                case RoadLine.ThroughLane:
                                    return CarTurnLight.Null;
                                case RoadLine.Null:
                                    return CarTurnLight.Null;
                                case RoadLine.PitStop:
                                    return CarTurnLight.Null;
                            }
                        }
                        else if (currentCarLine == RoadLine.FrontRightToRight)
                        {
                            switch (roadLine)
                            {
                                case RoadLine.FrontLeft:
                                    return CarTurnLight.Null;
                                case RoadLine.FrontRight:
                                    return CarTurnLight.Null;
                                case RoadLine.FrontRightToLeft:
                                    return CarTurnLight.Null;
                                case RoadLine.FrontRightToRight:
                                    return CarTurnLight.Null;
                                case RoadLine.ThroughLane:
                                    return CarTurnLight.Right;
                                case RoadLine.Null:
                                    return CarTurnLight.Null;
                                case RoadLine.PitStop:
                                    return CarTurnLight.Right;
                            }
                        }
                        else
                        {
                            // From any other current lane only FrontLeft and FrontRight give a
                            // light; the other targets fall through to Null.
                            switch (roadLine)
                            {
                                case RoadLine.FrontLeft:
                                    return CarTurnLight.Left;
                                case RoadLine.FrontRight:
                                    return CarTurnLight.Right;
                            }
                        }
                    }
                }
                else if (sortIndex != currentSortindex)
                {
                    // Same lane kind on another sort index: a higher index needs Right and a lower
                    // one Left, for example 2 to 3 gives Right and 2 to 1 gives Left, unless the
                    // target index is listed in unwantedLightSortIndex.
                    if (currentLineDefinition.unwantedLightSortIndex.IndexOf(sortIndex) != -1)
                    {
                        return CarTurnLight.Null;
                    }
                    else if (sortIndex > currentSortindex)
                    {
                        return CarTurnLight.Right;
                    }
                    else
                    {
                        return CarTurnLight.Left;
                    }
                }
            }
            return CarTurnLight.Null;
        }
        /// <summary>
        /// 验证车辆移动状态
        /// </summary>
        /// <param name="data"></param>
        private void CheckLine(EventData data)
        {
            // Does the same per-wheel bookkeeping as HandleLineState but runs no turn-light check,
            // starts no lane-change timer and fires nothing directly. It does not update road,
            // direction or currentSortindex, so GetCarLineState compares against the last index
            // set by HandleLineState.
            WheelLineData wheelLineData = data as WheelLineData;
            carLineState[wheelLineData.wheelType] = wheelLineData.lineDefinition.roadLine;
            carLineSort[wheelLineData.wheelType] = wheelLineData.lineDefinition.sortIndex;
            currentCarLine = GetCarLineState(wheelLineData.lineDefinition);

        }
        /// <summary>
        /// 左右偏移
        /// </summary>
        private Ixdelin.Controller.RoadLine GetCarLineState(LineDefinition lineDefinition = null)
        {
            // Returns the shared lane only when all four wheels report the same lane and sort
            // index. The early returns skip the oldSortIndex and currentLineDefinition updates, so
            // those follow settled positions only. Example: moving from index 1 to 2 returns Null
            // while the wheels straddle, and once all four read 2 it reports a change from 1.
            Ixdelin.Controller.RoadLine roadLine = carLineState[CarWheelType.RR];
            foreach (Ixdelin.Controller.RoadLine item in carLineState.Values)
            {
                if (roadLine != item) return Ixdelin.Controller.RoadLine.Null;
            }
            foreach (int item in carLineSort.Values)
            {
                if (carLineSort[CarWheelType.FL] != item) return Ixdelin.Controller.RoadLine.Null;
            }
            // After a delay of 1.5 it fires HandleLine and completes the step 向右变道 if the index
            // rose, or 向左变道 if it fell.
            if ((oldSortIndex != currentSortindex) && !isInitState && oldSortIndex != -1 && roadLine != RoadLine.Null)
            {
                // The callback reads oldSortIndex when it runs, not when it is scheduled.
                // roadLine and direction are locals and keep their values from this call.
                var direction = oldSortIndex < currentSortindex ? "右" : "左";
                TaskManager.Instance.WaitTimeTodo(1.5f, () =>
                {
                    EventManager.FireEvent("HandleLine", new EventData() { data = new LineDefinition() { roadLine = roadLine, sortIndex = oldSortIndex } });
                    EventManager.FireEvent("FinishStep", new EventData() { action = "向" + direction + "变道", data = true });
                });
            }
            else if (roadLine != currentCarLine && !isInitState && oldSortIndex == currentSortindex && roadLine != RoadLine.Null)
            {
                // Same sort index but a new lane kind: it fires after a delay of 0.5, and the
                // direction is worked out inside the callback from the values at that time.
                TaskManager.Instance.WaitTimeTodo(0.5f, () =>
                {
                    EventManager.FireEvent("HandleLine", new EventData() { data = new LineDefinition() { roadLine = roadLine, sortIndex = oldSortIndex } });
                    EventManager.FireEvent("FinishStep", new EventData() { action = "向" + (oldSortIndex < currentSortindex ? "右" : "左") + "变道", data = true });
                });
            }
            // Updated after scheduling, so the direction chosen above still compares against the
            // previous index.
            if (oldSortIndex != currentSortindex)
            {
                oldSortIndex = currentSortindex;
            }
            // A null argument keeps the previous definition.
            if (lineDefinition != null)
            {
                currentLineDefinition = lineDefinition;
            }
            return roadLine;
        }
        private void AddErrorRecord(string content, float value)
        {
            // Example: ("A", 10) stores "A   扣10".
            TopRecords.errorRecords.Add(content + "   扣" + value.ToString());
        }
        private string[] GetErrorRecord()
        {
            // Gives bridge callers the record list as an array.
            return TopRecords.errorRecords.ToArray();
        }
        /// <summary>
        /// 其他事件扣分
        /// </summary>
        /// <param name="data"></param>
        private void OtherDeductScore(EventData data)
        {
            // Nothing is scored during playback. Deduplication uses the action text, so one
            // message deducts once until the records are reset through the bridge's ResetRecords.
            // data.data must box an int; the score is passed before the text is recorded.
            if (PlaybackManager.instance.isPlaybackState)
                return;
            if (!TopRecords.errorRecords.Contains(data.action))
            {
                SetCurrentScore((int)data.data);
                TopRecords.errorRecords.Add(data.action);
            }
        }
        /// <summary>
        /// 鸣笛
        /// </summary>
        /// <param name="data"></param>
        private void Whistle(EventData data)
        {
            // Each whistle reports the 鸣笛 step as finished.
            EventManager.FireEvent("FinishStep", new EventData() { action = "鸣笛", data = true });
        }

        /// <summary>
        /// 向右变道是否合法
        /// </summary>
        public static bool GetChangeRightLineLegitimacy(int old, int newLine)
        {
            // Strict comparison: a higher index means right, and equal indexes give false.
            // Example: 2 to 3 is true.
            if (old < newLine)
                return true;
            return false;
        }
        /// <summary>
        /// 向左变道是否合法
        /// </summary>
        public static bool GetChangeLeftLineLegitimacy(int old, int newLine)
        {
            // Example: 3 to 2 is true, and 2 to 2 is false.
            if (newLine < old) return true;
            return false;
        }
        /// <summary>
        /// 向左变道是否合法
        /// </summary>
        public static bool GetChangeLeftLineLegitimacy(RoadLine old, RoadLine newLine)
        {
            // FrontRight may go to FrontLeft or FrontRightToLeft, and FrontRightToLeft to
            // FrontLeft; leaving FrontLeft and all other pairs give false.
            switch (old)
            {
                case RoadLine.FrontLeft:
                    return false;
                case RoadLine.FrontRight:
                    if (newLine == RoadLine.FrontLeft || newLine == RoadLine.FrontRightToLeft)
                    {
                        return true;
                    }
                    break;
                case RoadLine.FrontRightToLeft:
                    if (newLine == RoadLine.FrontLeft)
                    {
                        return true;
                    }
                    break;
                default:
                    break;
            }
            return false;
        }
        /// <summary>
        /// 向右变道是否合法
        /// </summary>
        public static bool GetChangeRightLineLegitimacy(RoadLine old, RoadLine newLine)
        {
            // FrontLeft may go to FrontRight or FrontRightToLeft, and FrontRightToLeft to
            // FrontRight; all other pairs give false, including any move from FrontRight.
            switch (old)
            {
                case RoadLine.FrontLeft:
                    if (newLine == RoadLine.FrontRight || newLine == RoadLine.FrontRightToLeft)
                    {
                        return true;
                    }
                    break;
                case RoadLine.FrontRightToLeft:
                    if (newLine == RoadLine.FrontRight)
                    {
                        return true;
                    }
                    break;
                default:
                    break;
            }
            return false;
        }
        /// <summary>
        /// Resets the per-run flags but keeps detection, the wheel maps, useMaxGear, isCumulative,
        /// TimeUtils timers and the error records; it stops the 车道校验 coroutine by name.
        /// </summary>
        public void ILReset()
        {
            changeLineAngle = 0;
            // With -2 as the previous gear, ErrorHandGears accepts only 0 or -2 as the next manual
            // gear without a deduction.
            currentGear = -2;
            detection.useMoreSecondGearTime = 0;
            oldSortIndex = -1;
            steerChangeLock = true;
            rpmChangeLock = true;
            carSpeedLock = true;
            isCrimpingLock = false;
            turnLightLock = true;
            isInitState = true;
            isEnd = false;
            crossing = true;
            pitStopSwitch = false;
            lastProjectAround = false;
            ILRuntimeWrapper.Instance.StopCoroutineHotfix("车道校验");
        }
    }
}
