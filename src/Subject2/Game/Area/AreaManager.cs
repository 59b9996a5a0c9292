/*
 * Runs the exam-area flow for the second subject. It places the car at named points and builds or
 * ends the per-area checker held in _subject2Base. Each EnterExamArea event toggles state: with no
 * area running it starts one, and with one running it finishes that area. In full exam mode a poll
 * blinks each area once, and finishing all five ends the run with a pass at 80 points or a fail.
 * Init must run before OnReady, and OnReady before any area event.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixdelin.Base;
using Ixdelin.Bridge;
using Ixdelin.Component;
using Ixdelin.Controller;
using Ixdelin.Event;
using Ixdelin.ExamManager;
using Ixdelin.Tasks;
using Ixdelin.Util;
using HotFix_Project.Subject2.Entity;
using HotFix_Project.Subject2.Game.Exam;
using HotFix_Project.Subject2.Manager;
using HotFix_Project.Util;
using UnityEngine;
using EventManager = Ixdelin.Event.EventManager;

namespace HotFix_Project.Subject2.Game.Area
{
    public class AreaManager : HotFix_Project.Base.Singleton<AreaManager>
    {
        /// <summary>
        /// The car, its controller and its top camera are all taken from the ReadyToStart payload
        /// in OnReady.
        /// </summary>
        private Transform _car;
        private RCC_CarControllerV3 _carControllerV3;
        private Camera _topCamera;
        /// <summary>
        /// Holds one state for each of the five exam areas, created in OnReady. isHighLighted stops
        /// the poll from blinking an area twice, and isFinished counts toward the end of a full
        /// exam.
        /// </summary>
        private Dictionary<ExamArea, Ixdelin.Entity.ExamState> _areaMsg;
        /// <summary>
        /// None means no area is running. OnEnterExamArea reads this to choose between starting an
        /// area and finishing one.
        /// </summary>
        private ExamArea _examArea = ExamArea.None;
        /// <summary>
        /// The highlight object found by the placement raycast in single-area teach mode.
        /// AfterSwitchExam compares its parent with the parent of the area the car enters.
        /// </summary>
        private Transform _area;
        /// <summary>
        /// Keeps AreaLighting blinking. The ParkingOrRunning event overwrites it, and a false value
        /// ends the blink loop.
        /// </summary>
        private bool _isParking = true;
        /// <summary>
        /// The current blink phase. It is never reset, so a new AreaLighting loop starts from the
        /// phase the last one stopped in.
        /// </summary>
        private bool _areaActive;
        /// <summary>
        /// The task key shared by the adds in OnReady and ResetStatus and the removals in
        /// IsFinished and OnDestroy.
        /// </summary>
        const string RaycastExamAreaCoro = "RaycastExamAreaCoro";
        /// <summary>
        /// Car start points keyed by child name under the object tagged Points. It is filled once
        /// in OnReady and never cleared.
        /// </summary>
        private Dictionary<string, Transform> _pointDictionary = new Dictionary<string, Transform>();

        public ExamArea ExamArea
        {
            get => _examArea;
        }

        Subject2Base _subject2Base;

        public Subject2Base Subject2Base
        {
            get => _subject2Base;
        }

        public void Init()
        {
            // Publishes the current area through the bridge as a closure, so every read sees the
            // latest _examArea rather than a value captured here.
            instance = this;

            AreaManagerBridge.GetExamArea = () => _examArea;
            EventManager.RegisterEventListener("EnterExamArea", OnEnterExamArea);
            EventManager.RegisterEventListener("ParkingOrRunning", OnParking);
            EventManager.RegisterEventListener("BackToPreviousScene", OnBackToPreviousScene);
            EventManager.RegisterEventListener("ReadyToStart", OnReady);
        }

        private void OnBackToPreviousScene(EventData obj)
        {
            // Only removes the checker's listeners. Unlike finishing an area, this does not call
            // OnDestroy and does not touch timers or area states.
            if (_subject2Base != null)
            {
                Logs.LogInfo( "返回场景前清空数据----");
                _subject2Base.RemoveListener();
                _subject2Base = null;
            }
            else
            {
                Logs.Log("已清空");
            }
        }

        private void OnReady(EventData obj)
        {
            // The event payload must be the car controller; any other type makes this cast throw.
            _carControllerV3 = (RCC_CarControllerV3) obj.data;
            _car = _carControllerV3.transform;
            _topCamera = _carControllerV3.topCamera;

            //找到所有区域的点位
            var points = GameObject.FindGameObjectWithTag("Points").transform;
            // Child names become keys. Two children with the same name make Add throw, and a
            // second ReadyToStart on the same manager fails on the first name, which is already
            // present.
            for (int i = 0; i < points.childCount; i++)
            {
                _pointDictionary.Add(points.GetChild(i).name, points.GetChild(i).transform);
            }
            _areaMsg = new Dictionary<ExamArea, Ixdelin.Entity.ExamState>(5);
           
            _areaMsg.Add(ExamArea.Reversing, new Ixdelin.Entity.ExamState());
            _areaMsg.Add(ExamArea.RightAngleTurn, new Ixdelin.Entity.ExamState());
            _areaMsg.Add(ExamArea.CurveDriving, new Ixdelin.Entity.ExamState());
            _areaMsg.Add(ExamArea.SeveralRamps, new Ixdelin.Entity.ExamState());
            _areaMsg.Add(ExamArea.SideParking, new Ixdelin.Entity.ExamState());
            
            Logs.LogInfo("check  "+ExamStore.check);
            // Exam runs every area in one session: start the overall timer, poll for areas
            // to highlight, and place the car at the default point. Otherwise the car starts at
            // the point named after the chosen area.
            if (ExamStore.check == CheckMode.Exam)
            {
                TimeUtils.Start("subject2");
                TaskManager.Instance.AddTask(RaycastExamArea(), RaycastExamAreaCoro);
                ChangePosition();
            }
            else
            {
                ChangePosition(ExamStore.area.ToString());
            }
        }

        private void OnParking(EventData eventData)
        {
            _isParking = (bool) eventData.data;
        }

        /// <summary>
        /// 改变汽车的位置
        /// </summary>
        /// <param name="pointName"></param>
        public void ChangePosition(string pointName = "")
        {
            // Unknown names, including the default empty string, fall back to the Reversing point,
            // so that point must exist. For example, ExamStore.area SideParking picks the child
            // named SideParking when there is one.
            var point = _pointDictionary.ContainsKey(pointName)
                ? _pointDictionary[pointName]
                : _pointDictionary["Reversing"];
            _car.position = point.position;
            _car.localEulerAngles = point.localEulerAngles;

            // Only single-area teach mode blinks its target area. A ray of length 10 on the Area
            // layer runs from the rear-left wheel toward the front-left wheel. The sibling named
            // Area of the trigger it hits is the object that blinks.
            if (ExamStore.check != CheckMode.Exam && ExamStore.mode == Mode.Teach)
            {
                var position = _carControllerV3.RearLeftWheelTransform.position;
                var raycastWithLayer = RaycastUtil.GetRaycastWithLayer(position,
                    _carControllerV3.FrontLeftWheelTransform.position - position,
                    10, 1 << LayerMask.NameToLayer("Area"));
                if (raycastWithLayer != null)
                {
                    _area = raycastWithLayer.item.parent.Find("Area");
                }
                else
                {
                    Logs.LogError("未找到需要高亮的区域");
                }

                // Sets parking to true so the blink loop keeps running until a ParkingOrRunning
                // event reports false.
                _isParking = true;
                TaskManager.Instance.AddTask(AreaLighting(), "AreaLighting");
            }
        }

        /// <summary>
        /// In single-area practice, entering an area whose parent differs from the one found at
        /// placement fails the run for 100 points. Without an area found by ChangePosition there
        /// is nothing to compare.
        /// </summary>
        private void AfterSwitchExam(AreaChange area)
        {
            if (ExamStore.check == CheckMode.Free && ExamStore.mode == Mode.Teach)
            {
                //当方向不正确
                if (_area && area.transform.parent != _area.parent)
                {
                    //失败
                    Logs.LogError("检测高亮出错");
                    ExamBase.Instance.ReduceScore(ExamFailedMessage.NotDrivingOnFixedRoute,100);
                }
            }
        }

        public void ResetStatus()
        {
            // Called from the end-of-run message boxes. It clears the running area first, so the
            // next trigger starts an area instead of finishing one. It then puts the car back at
            // the Reversing point.
            _examArea = ExamArea.None;
            
            ChangePosition(ExamArea.Reversing.ToString());
            
            EventManager.FireEvent("CancelStopCat", null);
            EventManager.FireEvent("ResetUIState", null);
            EventManager.FireEvent("StartEngine", null);
            EventManager.FireEvent("HandleBrakeActive", new EventData
            {
                data = true
            });
            EventManager.FireEvent("SetSteerCircle", new EventData()
            {
                data = SteerCircle.AngleOnly
            });
            
            ScoreManager.Instance.ResetState();
            
            // Clearing both flags lets every area blink again and count toward a fresh total of
            // five.
            foreach (var examArea in _areaMsg.Keys)
            {
                _areaMsg[examArea].isFinished = false;
                _areaMsg[examArea].isHighLighted = false;
            }

            // IsFinished ended the overall timer and the highlight poll, so the new run starts
            // both again.
            TimeUtils.Start("subject2");
            TaskManager.Instance.AddTask(RaycastExamArea(), RaycastExamAreaCoro);
        }
        
        void OnEnterExamArea(EventData eventData)
        {
            // During replay, area triggers are ignored entirely: no state changes and no
            // ExamAreaChange fires.
            if (Ixdelin.Entity.ReplayStore.IsReplay) return;
            var areaChange = (AreaChange) eventData.data;
            var examArea = areaChange.examArea;
            // With no area running this event starts one. Otherwise it finishes the running area,
            // whatever examArea the event carries.
            if (_examArea == ExamArea.None)
            {
                if (ExamStore.check != CheckMode.Exam)
                {
                    // Single-area modes ignore every area except the chosen one. This early return
                    // also skips the ExamAreaChange event below.
                    if (ExamStore.area != examArea) return;
                    //清空信息
                    ScoreManager.Instance.ClearMessage();
                    ScoreManager.Instance.ResetState();
                    TimeUtils.Start(examArea.ToString());
                }
                else
                {
                    // A full exam does not restart an area that is already finished, so driving
                    // back through it changes nothing.
                    if (ExamStore.check == CheckMode.Exam && _areaMsg[examArea].isFinished) return;
                }

                _examArea = examArea;

                //考核模式下重复进入
                if (_areaMsg[examArea].isFinished && ExamStore.mode == Mode.Exam &&
                    ExamStore.check == CheckMode.Exam)
                {
                    Logs.Log("重复进入");
                    ExamBase.Instance.ReduceScore(ExamFailedMessage.NotDrivingOnFixedRoute,100);
                }

                // SwitchExam fills _subject2Base, which the finishing branch later ends with
                // OnDestroy.
                SwitchExam(areaChange);
                AfterSwitchExam(areaChange);
            }
            else
            {
                if (ExamStore.check != CheckMode.Exam)
                {
                    // Single-area modes time each area on its own, under the area's name, from the
                    // start made when it was entered.
                    TimeUtils.End(_examArea.ToString());
                    ModalMessageController.Instance.ClearMsgHistory();
                }

                // This branch relies on a checker existing, which SwitchExam creates for each of
                // the five areas.
                _subject2Base.OnDestroy();
                _subject2Base = null;

                if (_areaMsg.ContainsKey(_examArea))
                {
                    _areaMsg[_examArea].isFinished = true;
                }

                // IsFinished may end the whole exam here, before _examArea goes back to None.
                IsFinished();
                
                _examArea = ExamArea.None;
            }
            
            // Listeners receive the new state: either the area just entered, or None after an area
            // has finished.
            Ixdelin.Event.EventManager.FireEvent("ExamAreaChange",
                new Ixdelin.Event.EventData
                {
                    data = _examArea
                });
        }

        /// <summary>
        /// 切换考试区域
        /// </summary>
        /// <param name="area"></param>
        void SwitchExam(AreaChange area)
        {
            // In Exam mode each area gets its strict checker, with CurveDriving and RightAngleTurn
            // sharing GenerallyCheck. Any other mode uses the free-mode class. Each checker is
            // initialised at once, and a value outside these five cases leaves _subject2Base as it
            // was.
            switch (area.examArea)
            {
                case ExamArea.Reversing:
                    if (ExamStore.mode != Mode.Exam)
                    {
                        _subject2Base = new ReversingFreeMode();
                        _subject2Base.Init();
                    }
                    else
                    {
                        _subject2Base = new ReversingExam();
                        _subject2Base.Init();
                    }

                    break;

                case ExamArea.SideParking:
                    if (ExamStore.mode != Mode.Exam)
                    {
                        _subject2Base = new SideParkingFreeMode();
                        _subject2Base.Init();
                    }
                    else
                    {
                        _subject2Base = new SideParkingExam();
                        _subject2Base.Init();
                    }

                    break;
                case ExamArea.CurveDriving:
                    if (ExamStore.mode != Mode.Exam)
                    {
                        _subject2Base = new CurveDrivingFreeMode();
                        _subject2Base.Init();
                    }
                    else
                    {
                        _subject2Base = new GenerallyCheck();
                        _subject2Base.Init();
                    }

                    break;
                case ExamArea.RightAngleTurn:
                    if (ExamStore.mode != Mode.Exam)
                    {
                        _subject2Base = new RightAngleTurnFreeMode();
                        _subject2Base.Init();
                    }
                    else
                    {
                        _subject2Base = new GenerallyCheck();
                        _subject2Base.Init();
                    }

                    break;
                case ExamArea.SeveralRamps:
                    if (ExamStore.mode != Mode.Exam)
                    {
                        _subject2Base = new SeveralRampsFreeMode();
                        _subject2Base.Init();
                    }
                    else
                    {
                        _subject2Base = new SeveralRampsExam();
                        _subject2Base.Init();
                    }

                    break;
            }
        }
        /// <summary>
        /// 判断是否考试完成
        /// </summary>
        void IsFinished()
        {
            // Only the full exam checks for completion. Single-area runs never reach a result box
            // from here.
            if (ExamStore.check == CheckMode.Exam)
            {
                var count = 0;
                foreach (var area in _areaMsg.Keys)
                {
                    if (_areaMsg[area].isFinished)
                    {
                        count++;
                    }
                }

                // Five is the number of entries in _areaMsg, so this holds once every area has
                // been finished.
                if (count >= 5)
                {
                    // Stops the area poll, the overall timer and the car before any result box is
                    // shown.
                    TaskManager.Instance.RemoveTask(RaycastExamAreaCoro);
                    ModalMessageController.Instance.ClearMsgHistory();
                    TimeUtils.End("subject2");
                    EventManager.FireEvent("AbsoultStopCar", null);
                    EventManager.FireEvent("KillEngine", null);
                    // 80 is the pass mark: a run ending at 90 passes, and one ending at 70 fails.
                    // Passing boxes list no messages. Exam mode also sends its
                    // ExamMessageEventData under the PracticeEndMessageBox event.
                    if (ScoreManager.Instance.Score >= 80)
                    {
                        //练习模式
                        if (ExamStore.mode == Mode.Teach)
                        {
                            EventManager.FireEvent("PracticeEndMessageBox",
                                new PracticeMessageEventData()
                                {
                                    head = "练习完成",
                                    title = "科目二",
                                    ExitEvent = Ixdelin.Util.Utils.BackToSubject2Home,
                                    time = "练习时间:" + TimeUtils.GetTimeUseS("subject2"),
                                    ResetEvnt = ResetStatus,
                                    isPass = true
                                });
                        }
                        else
                        {
                            EventManager.FireEvent("PracticeEndMessageBox",
                                new ExamMessageEventData()
                                {
                                    head = "考试完成",
                                    title = "科目二",
                                    ExitEvent = Ixdelin.Util.Utils.BackToSubject2Home,
                                    time = "考试时间:" + TimeUtils.GetTimeUseS("subject2"),
                                    ResetEvnt = ResetStatus,
                                    isPass = true
                                });
                        }
                    }
                    else
                    {
                        //成绩未达到80
                        //练习模式
                        if (ExamStore.mode == Mode.Teach)
                        {
                            // Distinct keeps one copy of each message, so a ten-point message
                            // scored twice is listed only once.
                            EventManager.FireEvent("PracticeEndMessageBox",
                                new PracticeMessageEventData()
                                {
                                    head = "练习完成",
                                    title = "科目二",
                                    strs = ScoreManager.Instance.Messages.Distinct().ToArray(),
                                    ExitEvent = Ixdelin.Util.Utils.BackToSubject2Home,
                                    time = "练习时间:" + TimeUtils.GetTimeUseS("subject2"),
                                    ResetEvnt = ResetStatus,
                                    isPass = false
                                });
                        }
                        else
                        {
                            // A failed exam first captures the top camera image. ExamMessageBox
                            // fires only when the screenshot callback runs, and it carries that
                            // texture.
                            Ixdelin.Base.Singleton<ScreenShotUtil>.Instance.GetShot(_topCamera, (texture2D) =>
                            {
                                EventManager.FireEvent("ExamMessageBox", new ExamMessageEventData
                                {
                                    head = "考试失败",
                                    title = "科目二",
                                    content = ScoreManager.Instance.Messages.Distinct().ToArray(),
                                    time = "考试时间:" + TimeUtils.GetTimeUseS("subject2"),
                                    texture = texture2D,
                                    isPass = false,
                                    ExitEvent = Ixdelin.Util.Utils.BackToSubject2Home,
                                    ResetEvnt = ResetStatus
                                });
                            });
                        }
                    }
                }
            }
        }

        public void ResetArea()
        {
            // Clears the running area without ending its checker or marking it finished, so the
            // next trigger starts a new area.
            _examArea = ExamArea.None;
        }

        IEnumerator RaycastExamArea()
        {
            // Polls five times a second while no area is running. The ray starts at the car's
            // position, points along the left wheels from rear to front, and reaches 5 units on
            // the Area layer.
            var delay = new WaitForSeconds(0.2f);
            while (true)
            {
                yield return delay;

                if (_examArea == ExamArea.None)
                {
                    Logs.LogInfo("raycast -----");
                    var position = _car.position;
                    var info = RaycastUtil.GetRaycastWithLayer(position,
                        _carControllerV3.FrontLeftWheelTransform.position -
                        _carControllerV3.RearLeftWheelTransform.position, 5, 1 << LayerMask.NameToLayer("Area"));
                    if (info != null)
                    {
                        var area = info.item.GetComponent<AreaChange>();
                        // Each area blinks only once per run, and a hit without an AreaChange
                        // component is ignored.
                        if (area != null && _areaMsg[area.examArea].isHighLighted == false)
                        {
                            Logs.LogInfo($"info : {info.item.name}  ---- ishighlighted : {_areaMsg[area.examArea].isHighLighted}");
                            _areaMsg[area.examArea].isHighLighted = true;
                            // The hit object's parent must have a child named Area; otherwise the
                            // lookup fails before the task is added.
                            TaskManager.Instance.AddTask(HighLightArea(info.item.parent.Find("Area").gameObject));
                        }
                    }
                }
            }
        }

        IEnumerator HighLightArea(GameObject obj)
        {
            // Toggles every 0.2 seconds until the counter passes 2, which is about two seconds of
            // blinking. Afterwards it leaves the object hidden, whatever phase it reached.
            var time = 0f;
            var active = false;
            var delay = new WaitForSeconds(0.2f);
            while (time <= 2)
            {
                yield return delay;
                active = !active;
                obj.SetActive(active);
                time+=0.2f;
            }
            obj.SetActive(false);
        }

        public void OnDestroy()
        {
            // Unregisters the four listeners added in Init and stops the area poll. A running
            // checker is not ended here.
            EventManager.RemoveEventListener("EnterExamArea", OnEnterExamArea);
            EventManager.RemoveEventListener("ParkingOrRunning", OnParking);
            EventManager.RemoveEventListener("ReadyToStart", OnReady);
            EventManager.RemoveEventListener("BackToPreviousScene", OnBackToPreviousScene);
            TaskManager.Instance.RemoveTask(RaycastExamAreaCoro);
        }
        
        IEnumerator AreaLighting()
        {
            var delay = new WaitForSeconds(0.3f);
            // Blinks every 0.3 seconds until parking turns false or the area object is gone, then
            // hides the object if it still exists.
            while (_isParking && _area)
            {
                yield return delay;
                _areaActive = !_areaActive;
                _area.gameObject.SetActive(_areaActive);
            }

            if (_area)
                _area.gameObject.SetActive(false);
        }

        public void ClearSubjectBase()
        {
            // Drops the checker without calling its OnDestroy or RemoveListener, unlike the finish
            // path and OnBackToPreviousScene.
            if (_subject2Base != null)
            {
                _subject2Base = null;
            }
        }
    }
}
