/*
 * Turns menu button clicks into shared store state, page switches and scene loads. Init subscribes
 * OnClick to "ModuleButton" events. OnClick maps the button's label to an ExamStore.area or
 * Subject3Store.exam3 value and a video name, then usually switches to the "Video" page. The menu
 * buttons later read that stored state to choose the check mode, the mode and which scene to load.
 * The menu is treated as subject two only when GlobalStore.SceneName is "Subject2Menu". Each scene
 * load in this class is followed by OnDestroy, which undoes what Init set up.
 */
using System;
using Ixdelin.Entity;
using Ixdelin.Event;
using Ixdelin.ExamManager;
using Ixdelin.Controller;
using Ixdelin.Manager;
using HotFix_Project.Util;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace HotFix_Project.Controller
{
    public class ModuleBtnClick
    {
        //菜单按钮注册事件
        public void Init()
        {
            // Must run before any menu click is handled; OnDestroy removes this listener and turns
            // multi-touch back on.
            Logs.LogInfo("register");
            EventManager.RegisterEventListener("ModuleButton", OnClick);
            Input.multiTouchEnabled = false;
        }

        /// <summary>
        /// Sets the playback subject folder name from the menu scene: "subject2" for Subject2Menu,
        /// otherwise "subject3", with the subject three mode also reset to Free.
        /// </summary>
        private void OnFinish()
        {
            Logs.Log("OnFinish");
            bool isSubject2 = GlobalStore.SceneName.Equals("Subject2Menu");
            Playback_Settings.Instance.subjectName = isSubject2 ? "subject2" : "subject3";
            if (!isSubject2) Subject3Store.mode = Mode.Free;
        }

        /// <summary>
        /// Receives every "ModuleButton" event and dispatches on the button's text. Most labels
        /// only record a selection and fall through to the Video page. Exam and exam-room labels
        /// return early instead, either loading a scene or firing their own page events.
        /// </summary>
        private void OnClick(EventData eventData)
        {
            //复用的添加事件需要在点击事件中进行判断,请不要随意更改
            EventButtonData buttonData = eventData as EventButtonData;

            bool isSubject2 = GlobalStore.SceneName.Equals("Subject2Menu");

            // Outside subject two, every click first resets the mode to Free, so only the exam
            // branches below leave Exam mode in place.
            if (!isSubject2) Subject3Store.mode = Mode.Free;

            string videoName = "";
            // A click with no label stops here, after the mode reset above but before projectName
            // is changed.
            if (string.IsNullOrEmpty(buttonData.Str)) return;
            // Stored before the switch, so even an unrecognised label is kept as the playback
            // project name.
            Playback_Settings.Instance.projectName = buttonData.Str;
            Logs.LogInfo(buttonData.Str);
            switch (buttonData.Str)
            {
                // 科目二 && 科目三 共用按钮
                case "倒车入库":
                    ExamStore.area = ExamArea.Reversing;
                    videoName = "倒车入库";
                    break;
                case "曲线行驶":
                    ExamStore.area = ExamArea.CurveDriving;
                    videoName = "曲线行驶";
                    break;
                case "直角转弯":
                    ExamStore.area = ExamArea.RightAngleTurn;
                    videoName = "直角转弯";
                    break;
                // The shared labels set only the area, and the clip name can differ from the
                // label; for example 坡道起步 maps to the clip 坡道定点停车与起步.
                case "坡道起步":
                    ExamStore.area = ExamArea.SeveralRamps;
                    videoName = "坡道定点停车与起步";
                    break;
                case "侧方停车":
                    ExamStore.area = ExamArea.SideParking;
                    videoName = "侧方位停车";
                    break;
                case "模拟考场":
                    // In subject two this enters the exam directly: check Exam, mode Teach, load
                    // Subject2, then release the listener. It returns before VideoName and the
                    // Video page are touched.
                    if (isSubject2)
                    {
                        ExamStore.area = ExamArea.ZongHeTeach;
                        ExamStore.check = CheckMode.Exam;
                        ExamStore.mode = Mode.Teach;
                        SceneManager.LoadScene("Subject2");
                        videoName = "模拟考场";
                        OnDestroy();
                        return;
                    }
                    else
                    {
                        Logs.Log("------------------");
                        // When CheckVersion is true no scene is loaded here. The page shown
                        // depends on whether VideoTeachName has been set on GlobalStore by an
                        // exam-room click below: VideoTeach if it has, Exam if it is empty.
                        if (HotFixUtils.CheckVersion())
                        {
                            if (!string.IsNullOrEmpty(ReflexUtil.GetModelValue("VideoTeachName",
                                typeof(GlobalStore))))
                            {
                                EventManager.FireEvent("SwitchPage", new EventData { data = "VideoTeach" });
                            }
                            else
                            {
                                EventManager.FireEvent("SwitchPage", new EventData { data = "Exam" });
                            }
                        }
                        else
                        {
                            // Otherwise subject three is started at once in Exam mode with the
                            // combined area, the same state that StartSubject3Exam sets.
                            Subject3Store.exam3 = Exam3Project.模拟考场;
                            Subject3Store.mode = Mode.Exam;
                            ExamStore.area = ExamArea.ZongHeTeach;
                            SceneManager.LoadScene("Subject3");
                            videoName = "模拟考场";
                            OnDestroy();
                        }

                        // Both subject three branches end here, so no video page is shown for the
                        // mock exam.
                        return;
                    }

                //科目三 考场 (正式版入口)
                case "科目三考场":
                    EventManager.FireEvent("SwitchExamPlace");
                    return;
                case "所有考场":
                    EventManager.FireEvent("SwitchExamPlace");
                    return;

                // 科目三 项目按钮
                case "上车准备":
                    // Subject three project labels set only exam3 and fall through to the Video
                    // page. Several labels share one clip; 路口左转, 路口直行 and 路口右转 all play 通过路口.
                    Subject3Store.exam3 = Exam3Project.上车准备;
                    videoName = "上车准备";
                    break;
                case "起步":
                    Subject3Store.exam3 = Exam3Project.起步;
                    videoName = "起步";
                    break;
                case "掉头":
                    Subject3Store.exam3 = Exam3Project.掉头;
                    videoName = "掉头";
                    break;
                case "会车":
                    Subject3Store.exam3 = Exam3Project.会车;
                    videoName = "会车";
                    break;
                case "直线行驶":
                    Subject3Store.exam3 = Exam3Project.直线行驶;
                    videoName = "直线行驶";
                    break;
                case "变更车道":
                    Subject3Store.exam3 = Exam3Project.变更车道;
                    videoName = "变更车道";
                    break;
                case "超车":
                    Subject3Store.exam3 = Exam3Project.超车;
                    videoName = "超车";
                    break;
                case "路口左转":
                    Subject3Store.exam3 = Exam3Project.路口左转;
                    videoName = "通过路口";
                    break;
                case "人行横道":
                    Subject3Store.exam3 = Exam3Project.人行横道;
                    videoName = "通过人行横道";
                    break;
                case "路口直行":
                    Subject3Store.exam3 = Exam3Project.路口直行;
                    videoName = "通过路口";
                    break;
                case "路口右转":
                    Subject3Store.exam3 = Exam3Project.路口右转;
                    videoName = "通过路口";
                    break;
                case "学校区域":
                    Subject3Store.exam3 = Exam3Project.学校区域;
                    videoName = "学校区域";
                    break;
                case "靠边停车":
                    Subject3Store.exam3 = Exam3Project.靠边停车;
                    videoName = "靠边停车";
                    break;
                case "公共汽车站":
                    Subject3Store.exam3 = Exam3Project.公共汽车站;
                    videoName = "通过公共汽车站";
                    break;
                case "加减档":
                    Subject3Store.exam3 = Exam3Project.加减档;
                    videoName = "加减档操作";
                    break;
                //科目三考场 (开发版第二层ui)
                case "临沂长城三号线":
                case "临沂长城一号线":
                case "临沂罗庄线":
                case "临沂华建三号线":
                case "临沂兰陵三号线":
                case "临沂沂水一号线":
                case "临沂沂水三号线":
                case "临沂郯城线":
                case "临沂费县三号线":
                case "临沂费县二号线":
                case "临沂莒南线":
                case "临沂正通三号线":
                    Subject3Store.ExamRoom = buttonData.Str;
                    ReflexUtil.SetModelValue("VideoTeachName", buttonData.Str, typeof(GlobalStore));
                    EventManager.FireEvent("BackToMenu");

                    if (HotFixUtils.CheckVersion())
                    {
                        //显示dashboard界面
                        EventManager.FireEvent("SwitchPage", new EventData { data = "Exam" });
                    }

                    return;
                case "蒙阴一号线":
                case "蒙阴二号线":
                case "蒙阴三号线":
                    // These three labels get a "临沂" prefix only in ExamRoom, so 蒙阴一号线 becomes
                    // 临沂蒙阴一号线, while VideoTeachName keeps the bare label.
                    Subject3Store.ExamRoom = "临沂" + buttonData.Str;
                    ReflexUtil.SetModelValue("VideoTeachName", buttonData.Str, typeof(GlobalStore));
                    EventManager.FireEvent("BackToMenu");

                    if (HotFixUtils.CheckVersion())
                    {
                        // Unlike the rooms above, these open the VideoTeach page instead of the
                        // Exam page.
                        EventManager.FireEvent("SwitchPage", new EventData { data = "VideoTeach" });
                    }

                    return;
                default:
                    // An unknown label in subject three marks exam3 as 未定义, which later makes
                    // OnStartBtnClick and OnStartExamBtnClick return without loading a scene. It
                    // still falls through with an empty videoName.
                    if (!isSubject2) Subject3Store.exam3 = Exam3Project.未定义;
                    Logs.LogError("未定义的类型" + buttonData.Str);
                    break;
            }

            // Reached only by cases that break; every exam, exam-place and exam-room case returned
            // earlier.
            GlobalStore.VideoName = videoName;
            EventManager.FireEvent("SwitchPage", new EventData { data = "Video" });
        }

        /// <summary>
        /// Undoes Init and puts Time.timeScale back to 1. It runs right after each LoadScene call
        /// in this class, so the handler stops reacting once the menu is being left.
        /// </summary>
        private void OnDestroy()
        {
            Logs.LogInfo("remove");
            //移除模块按钮监听事件
            EventManager.RemoveEventListener("ModuleButton", OnClick);
            Input.multiTouchEnabled = true;
            Time.timeScale = 1f;
        }

        /// <summary>
        /// 菜单界面模拟考场按钮点击事件
        /// </summary>
        public void OnStartBtnClick()
        {
            // In subject two the check is Exam only if the last click chose the combined area
            // (模拟考场); any other area gives Free. The mode is always Exam here.
            bool isSubject2 = GlobalStore.SceneName.Equals("Subject2Menu");
            if (isSubject2)
            {
                ExamStore.check = CheckMode.Free;
                if (ExamStore.area == ExamArea.ZongHeTeach)
                {
                    ExamStore.check = CheckMode.Exam;
                }

                ExamStore.mode = Mode.Exam;
                SceneManager.LoadScene("Subject2");
            }
            else
            {
                ExamStore.check = CheckMode.Free;
                // Returning here skips OnDestroy, so the listener stays registered and the menu
                // keeps working until a project is chosen.
                if (Subject3Store.exam3 == Exam3Project.未定义) return;
                // Only the mock exam switches to Exam; other projects keep the Free mode that
                // OnClick left.
                if (Subject3Store.exam3 == Exam3Project.模拟考场)
                    Subject3Store.mode = Mode.Exam;

                SceneManager.LoadScene("Subject3");
            }

            OnDestroy();
        }

        /// <summary>
        /// 菜单界面教学模式按钮事件
        /// </summary>
        public void OnTeachingBtnClick()
        {
            // With CheckVersion false, Subject2 is loaded even from the subject three menu. With
            // it true, subject three goes to the separate Subject3Teach scene.
            if (HotFixUtils.CheckVersion())
            {
                bool isSubject2 = GlobalStore.SceneName.Equals("Subject2Menu");
                ExamStore.check = CheckMode.Teach;
                if (isSubject2)
                {
                    ExamStore.mode = Mode.Exam;
                    SceneManager.LoadScene("Subject2");
                    Logs.LogInfo("点击教学模式,加载科目二");
                }
                else
                {
                    SceneManager.LoadScene("Subject3Teach");
                }
            }
            else
            {
                ExamStore.check = CheckMode.Teach;
                ExamStore.mode = Mode.Exam;
                SceneManager.LoadScene("Subject2");
                Logs.LogInfo("点击教学模式,加载科目二");
            }

            OnDestroy();
        }

        /// <summary>
        /// 菜单界面考场练习按钮点击事件
        /// </summary>
        public void OnStartExamBtnClick()
        {
            // Mirrors OnStartBtnClick but in Teach mode. For subject three it also forces the
            // combined area for every project, and only the mock exam is switched to Exam.
            bool isSubject2 = GlobalStore.SceneName.Equals("Subject2Menu");
            if (isSubject2)
            {
                ExamStore.check = CheckMode.Free;
                if (ExamStore.area == ExamArea.ZongHeTeach)
                {
                    ExamStore.check = CheckMode.Exam;
                }

                ExamStore.mode = Mode.Teach;
                SceneManager.LoadScene("Subject2");
            }
            else
            {
                ExamStore.check = CheckMode.Free;
                if (Subject3Store.exam3 == Exam3Project.未定义) return;
                Subject3Store.mode = Mode.Teach;
                ExamStore.area = ExamArea.ZongHeTeach;
                if (Subject3Store.exam3 == Exam3Project.模拟考场)
                    Subject3Store.mode = Mode.Exam;
                SceneManager.LoadScene("Subject3");
            }

            OnDestroy();
        }

        /// <summary>
        /// Starts subject three teaching directly, without reading any selection made in OnClick.
        /// </summary>
        public void StartSubject3Teach()
        {
            ExamStore.check = CheckMode.Teach;
            SceneManager.LoadScene("Subject3Teach");
            OnDestroy();
        }

        /// <summary>
        /// Starts the subject three mock exam directly, overwriting any project chosen earlier.
        /// </summary>
        public void StartSubject3Exam()
        {
            ExamStore.check = CheckMode.Exam;
            Subject3Store.exam3 = Exam3Project.模拟考场;
            Subject3Store.mode = Mode.Exam;
            ExamStore.area = ExamArea.ZongHeTeach;
            SceneManager.LoadScene("Subject3");
            OnDestroy();
        }
    }
}
