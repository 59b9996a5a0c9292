/*
 * Drives the hot-fix controllers inside the stub engine world. Each test sets static store fields,
 * creates a controller from its type-name string, calls Init or a handler by name, fires events
 * and advances frames or seconds. It then checks stores, recorded events, log text and bridge
 * fields. The stores are static and are read when Init or a handler runs, so every setting must
 * come before the Create and Call that depend on it. Loader, Menu, Chair, Dash and ReplayList
 * bundle that setup for one controller each, while Fired, Names and Events read back the events
 * that Listen asked to record.
 */
using System.IO;
using System.Linq;
using Ixdelin.Bridge;
using Ixdelin.Controller;
using Ixdelin.Entity;
using Ixdelin.Event;
using Ixdelin.ExamManager;
using Ixdelin.Manager.Controller;
using Ixdelin.Playback;
using Ixdelin.UI;
using Ixdelin.Util;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace HotFix_Project.Tests
{
    public class ControllerTests : WorldTest
    {
        /// <summary>
        /// Controller type names are built from this prefix as strings, so a renamed namespace or
        /// class fails only when the tests run, not at compile time.
        /// </summary>
        private const string C = "HotFix_Project.Controller.";

        private static AddressInitController Panel => AddressInitController.Instance;

        /// <summary>
        /// Each call makes a fresh folder with a GUID name, so tests that write recordings or
        /// replay files never see each other's files.
        /// </summary>
        private static string Temp()
        {
            var dir = Path.Combine(Path.GetTempPath(), "t1_" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Sets the subject, check mode and scene that the loader reads before Init, and listens to
        /// its three outward events so Names shows their order. Returns the controller for later
        /// calls such as OnDestroy.
        /// </summary>
        private object Loader(string subject, CheckMode check, string scene)
        {
            Playback_Settings.Instance.subjectName = subject;
            ExamStore.check = check;
            GlobalStore.SceneName = scene;
            Listen("OnInitFinish", "OnReplayReady", "StartEngine");
            var c = Create(C + "AddressableInitController");
            Call(c, "Init");
            return c;
        }

        /// <summary>
        /// Event names in the order they were recorded, used by the order checks in the loader
        /// tests.
        /// </summary>
        private string[] Names => Fired.Select(f => f.name).ToArray();

        [Fact]
        public void NewVersion_LoadsQueue_ThenOnInitFinish_ThenStartEngine()
        {
            // A DashBoard-tagged object with an inactive child face: the test expects the loader
            // to switch that child on once loading ends.
            var dash = new GameObject("dash") { tag = "DashBoard" };
            var face = Subject2Scene.Child(dash.transform, "face", Vector3.zero).gameObject;
            face.SetActive(false);
            Loader("subject2", CheckMode.Free, "Subject2Menu");
            Assert.Contains("新版本加载", Logged);
            Assert.Contains("count 2", Logged);
            // Multi-touch is off while the panel loads and comes back on only with StartEngine.
            Assert.False(Input.multiTouchEnabled);
            Assert.True(GlobalStore.IsBackMenu);
            // The assets load in a few frames; then the bar runs ten times faster (≈67 frames, not ≈667).
            Frames(80);
            Assert.True(Logged.IndexOf("加载完subject2") < Logged.IndexOf("加载完car"));
            Assert.Equal(new[] { "OnInitFinish" }, Names);
            Assert.Equal(1f, Panel.SliderValue);
            Assert.True(face.activeSelf);
            Assert.True(Panel.PanelActive);
            // StartEngine follows OnInitFinish only after about one more second, and the panel
            // closes with it.
            Seconds(1.05f);
            Assert.Equal(new[] { "OnInitFinish", "StartEngine" }, Names);
            Assert.False(Panel.PanelActive);
            Assert.True(Input.multiTouchEnabled);
        }

        [Fact]
        public void ExamTeach_LoadsRecordingFromContentFolder_ThenReplayReady()
        {
            ContentFolder = Temp();
            File.WriteAllText(Path.Combine(ContentFolder, "临沂罗庄线自动挡.json"), "{\"frames\":[{\"t\":0,\"position\":[1,2,3],\"rotation\":[0,0,0]}]}");
            Subject3Store.ExamRoom = "临沂罗庄线";
            Global_Setting.Instance.userGearAutoType = true;
            // Cleared so the later check proves the recording was read from ContentFolder:
            // position [1,2,3] gives 1 at index 0.
            FSPManager.instance.fspStatus = null;
            Loader("subject3", CheckMode.ExamTeach, "Subject3Menu");
            Frames(80);
            Assert.Equal(1, FSPManager.instance.fspStatus.frames[0].position[0]);
            Assert.Contains("加载完TeachCar", Logged);
            Assert.Equal(new[] { "OnInitFinish", "OnReplayReady" }, Names);
            Seconds(1.05f);
            Assert.Equal(new[] { "OnInitFinish", "OnReplayReady", "StartEngine" }, Names);
        }

        [Fact]
        public void ExamTeach_WithoutRecording_NeverStartsEngine()
        {
            ContentFolder = Temp();
            Subject3Store.ExamRoom = "无录像线";
            Global_Setting.Instance.userGearAutoType = false;
            FSPManager.instance.fspStatus = null;
            Loader("subject3", CheckMode.ExamTeach, "Subject3Menu");
            Frames(80);
            Seconds(2);
            // Splitting on the message yields occurrences + 1 pieces, so 2 means the missing
            // recording was reported twice. Without a recording, neither OnReplayReady nor
            // StartEngine fires, even two seconds later.
            Assert.Equal(2, Logged.Split("[错误] 未找到的录像文件").Length - 1);
            Assert.Equal(new[] { "OnInitFinish" }, Names);
        }

        [Fact]
        public void EmptyQueue_ClosesPanelWithoutStartEngine()
        {
            // subject1 yields no package name, so the queue is empty. The error is logged at once,
            // and after about 680 frames plus two seconds the panel is closed and no listened
            // event has fired.
            Loader("subject1", CheckMode.Free, "Subject2Menu");
            Assert.Contains("[错误] 缺少需要加载的包名", Logged);
            Frames(680);
            Seconds(2);
            Assert.Contains("关闭1111", Logged);
            Assert.False(Panel.PanelActive);
            Assert.True(Input.multiTouchEnabled);
            Assert.Empty(Fired);
        }

        [Fact]
        public void OldVersion_HandsQueueToBridge_OnDestroyDoesNotThrow()
        {
            GlobalStore.Version = "1.5.4.9";
            // Nulled first so the next asserts prove Loader installed the delegate. The queue it
            // returns is computed on each call, as the switch to a Subject 2 replay shows.
            AddressInitBridge.GetInitQueue = null;
            Subject3Store.ExamRoom = "临沂郯城线";
            var c = Loader("subject3", CheckMode.ExamTeach, "Subject3Menu");
            Assert.Contains("旧版本加载", Logged);
            Assert.Equal(new[] { "临沂郯城线", "科三汽车" }, AddressInitBridge.GetInitQueue());
            ReplayStore.IsReplay = true;
            ReplayStore.Subject = Subject.Subject2;
            Assert.Equal(new[] { "subject2", "car" }, AddressInitBridge.GetInitQueue());
            // Disable and destroy must not throw, and with the old version nothing fires
            // afterwards.
            Call(c, "OnDisable");
            Call(c, "OnDestroy");
            Frames(700);
            Assert.Empty(Fired);
        }

        private object Menu(string scene)
        {
            GlobalStore.SceneName = scene;
            Listen("SwitchPage", "BackToMenu", "SwitchExamPlace");
            var m = Create(C + "ModuleBtnClick");
            Call(m, "Init");
            return m;
        }

        private static void Click(string text)
        {
            EventManager.FireEvent("ModuleButton", new EventButtonData { Str = text });
        }

        /// <summary>
        /// An i of -1 means the latest SwitchPage event, otherwise the i-th one since Menu; the
        /// event data is the page name.
        /// </summary>
        private string Page(int i = -1)
        {
            var pages = Events("SwitchPage");
            return (string)pages[i < 0 ? pages.Count - 1 : i].data;
        }

        [Fact]
        public void Subject2_SideParkingClick_ThenStart()
        {
            var m = Menu("Subject2Menu");
            // A project click sets the area, project name and video name and opens the Video page.
            Click("侧方停车");
            Assert.Equal(ExamArea.SideParking, ExamStore.area);
            Assert.Equal("侧方停车", Playback_Settings.Instance.projectName);
            Assert.Equal("侧方位停车", GlobalStore.VideoName);
            Assert.Equal("Video", Page());
            // Zeroed so the check after OnStartBtnClick proves the start resets timeScale to 1
            // while entering free exam mode and loading Subject2.
            Time.timeScale = 0;
            Call(m, "OnStartBtnClick");
            Assert.Equal(CheckMode.Free, ExamStore.check);
            Assert.Equal(Mode.Exam, ExamStore.mode);
            Assert.Equal("Subject2", SceneManager.LastLoadedScene);
            Assert.True(Input.multiTouchEnabled);
            Assert.Equal(1, Time.timeScale);
            // A second project click after starting adds no further SwitchPage event.
            Click("倒车入库");
            Assert.Single(Events("SwitchPage"));
        }

        [Fact]
        public void Subject3_ProjectClick_ThenPractice()
        {
            var m = Menu("Subject3Menu");
            // Set to Exam first to show that a project click puts Subject 3 back into Free mode.
            Subject3Store.mode = Mode.Exam;
            Click("路口右转");
            Assert.Equal(Exam3Project.路口右转, Subject3Store.exam3);
            Assert.Equal(Mode.Free, Subject3Store.mode);
            Assert.Equal("通过路口", GlobalStore.VideoName);
            Click("加减档");
            Assert.Equal("加减档操作", GlobalStore.VideoName);
            // Start-exam on a Subject 3 project switches to Teach mode in the ZongHeTeach area.
            Call(m, "OnStartExamBtnClick");
            Assert.Equal(Mode.Teach, Subject3Store.mode);
            Assert.Equal(ExamArea.ZongHeTeach, ExamStore.area);
            Assert.Equal("Subject3", SceneManager.LastLoadedScene);
        }

        [Fact]
        public void MockExam_PerMenuAndVersion()
        {
            Menu("Subject3Menu");
            // With an empty VideoTeachName the mock exam opens the Exam page; with a name set it
            // opens VideoTeach.
            GlobalStore.VideoTeachName = "";
            Click("模拟考场");
            GlobalStore.VideoTeachName = "临沂罗庄线";
            Click("模拟考场");
            Assert.Equal("Exam", Page(0));
            Assert.Equal("VideoTeach", Page(1));
            GlobalStore.Version = "1.0.0.0";
            Click("模拟考场");
            Assert.Equal((Exam3Project.模拟考场, Mode.Exam, ExamArea.ZongHeTeach), (Subject3Store.exam3, Subject3Store.mode, ExamStore.area));
            Assert.Equal("Subject3", SceneManager.LastLoadedScene);
            Click("起步");
            Assert.Equal(2, Events("SwitchPage").Count);
            // From Subject2Menu the mock exam loads Subject2 in exam check with teach mode.
            Menu("Subject2Menu");
            Click("模拟考场");
            Assert.Equal((ExamArea.ZongHeTeach, CheckMode.Exam, Mode.Teach), (ExamStore.area, ExamStore.check, ExamStore.mode));
            Assert.Equal("Subject2", SceneManager.LastLoadedScene);
        }

        [Fact]
        public void RoutesAndPlaces()
        {
            Menu("Subject3Menu");
            Click("临沂郯城线");
            Assert.Equal(("临沂郯城线", "临沂郯城线", "Exam"), (Subject3Store.ExamRoom, GlobalStore.VideoTeachName, Page()));
            Click("蒙阴二号线");
            Assert.Equal(("临沂蒙阴二号线", "蒙阴二号线", "VideoTeach"), (Subject3Store.ExamRoom, GlobalStore.VideoTeachName, Page()));
            Assert.Equal(2, Events("BackToMenu").Count);
            GlobalStore.Version = "1.0.0.0";
            Click("临沂莒南线");
            Assert.Equal(3, Events("BackToMenu").Count);
            Assert.Equal(2, Events("SwitchPage").Count);
            // The all-routes button fires only SwitchExamPlace.
            Click("所有考场");
            Assert.Single(Events("SwitchExamPlace"));
        }

        [Fact]
        public void EmptyAndUnknownNames()
        {
            var m = Menu("Subject3Menu");
            Playback_Settings.Instance.projectName = "x";
            Subject3Store.mode = Mode.Exam;
            // An empty name still sets Free mode, but it leaves projectName unchanged and fires
            // nothing.
            Click("");
            Assert.Equal(Mode.Free, Subject3Store.mode);
            Assert.Equal("x", Playback_Settings.Instance.projectName);
            Assert.Empty(Fired);
            GlobalStore.VideoName = "v";
            // An unknown name logs an error, sets exam3 to its fallback value, clears VideoName
            // and still shows the Video page.
            Click("abc");
            Assert.Equal(Exam3Project.未定义, Subject3Store.exam3);
            Assert.Contains("[错误] 未定义的类型abc", Logged);
            Assert.Equal(("", "Video"), (GlobalStore.VideoName, Page()));
            // The scene is loaded first so LastLoadedScene has a known value; neither start button
            // changes it for the unknown project.
            SceneManager.LoadScene("Subject3Menu");
            Call(m, "OnStartBtnClick");
            Call(m, "OnStartExamBtnClick");
            Assert.Equal("Subject3Menu", SceneManager.LastLoadedScene);
            Click("起步");
            Assert.Equal(2, Events("SwitchPage").Count);
        }

        [Fact]
        public void StartButtons()
        {
            // Created without Init, because the start handlers work from the stores alone.
            var m = Create(C + "ModuleBtnClick");
            GlobalStore.SceneName = "Subject2Menu";
            ExamStore.area = ExamArea.ZongHeTeach;
            Call(m, "OnStartExamBtnClick");
            Assert.Equal((CheckMode.Exam, Mode.Teach, "Subject2"), (ExamStore.check, ExamStore.mode, SceneManager.LastLoadedScene));
            Call(m, "OnTeachingBtnClick");
            Assert.Equal((CheckMode.Teach, Mode.Exam, "Subject2"), (ExamStore.check, ExamStore.mode, SceneManager.LastLoadedScene));
            GlobalStore.SceneName = "Subject3Menu";
            Call(m, "OnTeachingBtnClick");
            Assert.Equal("Subject3Teach", SceneManager.LastLoadedScene);
            // A mock exam left in Free mode becomes Exam mode when started.
            Subject3Store.exam3 = Exam3Project.模拟考场;
            Subject3Store.mode = Mode.Free;
            Call(m, "OnStartBtnClick");
            Assert.Equal((CheckMode.Free, Mode.Exam, "Subject3"), (ExamStore.check, Subject3Store.mode, SceneManager.LastLoadedScene));
            GlobalStore.Version = "1.0.0.0";
            Call(m, "OnTeachingBtnClick");
            Assert.Equal("Subject2", SceneManager.LastLoadedScene);
            Call(m, "StartSubject3Teach");
            Assert.Equal((CheckMode.Teach, "Subject3Teach"), (ExamStore.check, SceneManager.LastLoadedScene));
            // These settings are there to be overridden: StartSubject3Exam forces the mock exam,
            // Exam mode and the ZongHeTeach area.
            Subject3Store.exam3 = Exam3Project.起步;
            ExamStore.area = ExamArea.Reversing;
            Call(m, "StartSubject3Exam");
            Assert.Equal((CheckMode.Exam, Exam3Project.模拟考场, Mode.Exam, ExamArea.ZongHeTeach, "Subject3"),
                (ExamStore.check, Subject3Store.exam3, Subject3Store.mode, ExamStore.area, SceneManager.LastLoadedScene));
        }

        [Fact]
        public void ChangeCamera_TogglesFpsAndTps()
        {
            GlobalStore.SceneName = "Subject3Menu";
            var fps = new GameObject("fps").AddComponent<RCC_Camera>();
            var tps = new GameObject("tps");
            tps.AddComponent<TPSCameraController>();
            tps.SetActive(false);
            var s3 = new GameObject("s3").AddComponent<Subject3Controller>();
            s3.rccCamera = new GameObject("rcc3").AddComponent<RCC_Camera>();
            var c = Create(C + "CameraChangeController");
            Call(c, "Init");
            // ReadyToStart comes first, before any switch. Each ChangeCamera then flips the first-
            // and third-person cameras, with the Subject 3 RCC camera following first-person. It
            // logs Tps or Fps on a line of its own, which the multiline anchors check.
            Fire("ReadyToStart");
            Fire("ChangeCamera");
            Assert.Matches("(?m)^Tps$", Logged);
            Assert.Equal((false, true, false), (fps.gameObject.activeSelf, tps.activeSelf, s3.rccCamera.gameObject.activeSelf));
            Fire("ChangeCamera");
            Assert.Matches("(?m)^Fps$", Logged);
            Assert.Equal((true, false, true), (fps.gameObject.activeSelf, tps.activeSelf, s3.rccCamera.gameObject.activeSelf));
        }

        [Fact]
        public void NoTpsCamera_ThrowsClearMessage()
        {
            new GameObject("fps").AddComponent<RCC_Camera>();
            Call(Create(C + "CameraChangeController"), "Init");
            // Without a TPSCameraController the exception comes out of the Fire call itself,
            // carrying this message.
            Assert.Equal("未知的TPSCamera", Assert.Throws<System.Exception>(() => Fire("ReadyToStart")).Message);
        }

        private Transform Chair()
        {
            ChairBridge.target = new GameObject("seat").transform;
            Call(Create(C + "ChairController"), "Init");
            // One frame runs after Init before the seat is adjusted.
            Frames(1);
            return ChairBridge.target;
        }

        private static void Adjust(ChairAction a, int times = 1)
        {
            for (int i = 0; i < times; i++)
            {
                Fire("AdjustChair", a);
            }
        }

        [Fact]
        public void Chair_StepsAndLimits()
        {
            // Each action moves 0.2/60 ≈ 0.00333. Eleven Ups would reach 0.0367, but y clamps at
            // 0.03. Thirty Downs would reach -0.07 but clamp at -0.05. Seventy Forwards clamp z at
            // 0.2, and 140 Backs clamp it at -0.2.
            var seat = Chair();
            Adjust(ChairAction.Up);
            Assert.Equal(0.2f / 60, seat.localPosition.y, 5);
            Adjust(ChairAction.Up, 10);
            Assert.Equal(0.03f, seat.localPosition.y, 5);
            Adjust(ChairAction.Down, 30);
            Adjust(ChairAction.Forward, 70);
            Assert.Equal(new Vector3(0, -0.05f, 0.2f), seat.localPosition);
            Adjust(ChairAction.Back, 140);
            Assert.Equal(-0.2f, seat.localPosition.z, 5);
            Adjust(ChairAction.ChairReset);
            Assert.Equal(Vector3.zero, seat.localPosition);
        }

        [Fact]
        public void Chair_UnknownActionLogsAndStays()
        {
            var seat = Chair();
            Adjust(ChairAction.Up);
            var before = seat.localPosition;
            // 99 is outside the enum: it is logged by its number and the seat does not move.
            Adjust((ChairAction)99);
            Assert.Contains("[错误] 未处理的字段99", Logged);
            Assert.Equal(before, seat.localPosition);
        }

        private (Transform, Transform) Dash()
        {
            DashBoardBridge.speed = new GameObject("speed").transform;
            DashBoardBridge.rpm = new GameObject("rpm").transform;
            // The text is preset to a dash so Dashboard_NoCar can tell that no update ran.
            DashBoardBridge.SetSpeedText("-");
            // Each gauge gets a needle child named n, whose angle the tests read.
            var needles = (Subject2Scene.Child(DashBoardBridge.speed, "n", Vector3.zero), Subject2Scene.Child(DashBoardBridge.rpm, "n", Vector3.zero));
            Call(Create(C + "DashBoardController"), "Init");
            return needles;
        }

        [Fact]
        public void Dashboard_NeedlesAndText_StopOnBack()
        {
            var (speed, rpm) = Dash();
            var car = new GameObject("car").AddComponent<RCC_CarControllerV3>();
            car.speed = 50.4f;
            car.EngineRpm = 3000.7f;
            // With the car passed in ReadyToStart, 15 frames of updates show speed 50.4 as 50.
            // They also put the speed needle at z 305 (-55°) and the rpm needle at z 264 (-96°)
            // for 3000.7 rpm.
            Fire("ReadyToStart", car);
            Frames(15);
            Assert.Equal("50", DashBoardBridge.speedText);
            Assert.Equal(360 - 55f, speed.localEulerAngles.z, 3);
            Assert.Equal(360 - 96f, rpm.localEulerAngles.z, 3);
            // After BackToPreviousScene, new car values no longer reach the text or the needles.
            Fire("BackToPreviousScene");
            car.speed = 80;
            car.EngineRpm = 1000;
            Frames(30);
            Assert.Equal("50", DashBoardBridge.speedText);
            Assert.Equal(360 - 96f, rpm.localEulerAngles.z, 3);
        }

        [Fact]
        public void Dashboard_NoCar_SkipsUpdates()
        {
            var (speed, rpm) = Dash();
            Frames(30);
            Assert.Equal("-", DashBoardBridge.speedText);
            // Summing both angles checks both needles at once, since any leftover rotation would
            // show in the sum.
            Assert.Equal(Vector3.zero, speed.localEulerAngles + rpm.localEulerAngles);
            Assert.DoesNotContain("[错误]", Logged);
        }

        /// <summary>
        /// Rounds to four places so float error does not break the exact tuple comparison.
        /// </summary>
        private static double R(float f) => System.Math.Round(f, 4);

        [Fact]
        public void Minimap_SetsUpOnReplayReady_RotatingOneRoom()
        {
            var hide = new GameObject("hide") { tag = "HideOnTeach" };
            var car = new GameObject("car") { tag = "Player" };
            new GameObject("zero") { tag = "ZeroPoint" };
            // With the zero point at the origin, the relative point at (100,0,100) and the car at
            // (20,0,30), the unrotated fractions are u = 20/100 = 0.2 and v = 30/100 = 0.3. With
            // left90 they become u = 1 - 0.3 = 0.7 and v = 0.2.
            new GameObject("rel") { tag = "RelativePoint" }.transform.position = new Vector3(100, 0, 100);
            car.transform.position = new Vector3(20, 0, 30);
            var uv = new GameObject("map").AddComponent<MinimapUVCal>();
            Call(Create(C + "MinimapController"), "Init", uv);
            Subject3Store.ExamRoom = "临沂长城一号线";
            Playback_Settings.Instance.subjectName = "subject2";
            Fire("OnReplayReady");
            // The HideOnTeach object is destroyed, so its implicit bool is false, and subjectName
            // is forced to subject3 whatever it was before.
            Assert.False(hide);
            Assert.Equal("subject3", Playback_Settings.Instance.subjectName);
            Assert.Same(car.transform, uv.car);
            Assert.Equal((Rotate.left90, 0.7, 0.2), (uv.rotate, R(uv.u), R(uv.v)));
            Subject3Store.ExamRoom = "临沂罗庄线";
            // Each OnReplayReady recomputes the rotation, u and v from the current ExamRoom.
            Fire("OnReplayReady");
            Assert.Equal((Rotate.none, 0.2, 0.3), (uv.rotate, R(uv.u), R(uv.v)));
        }

        [Fact]
        public void Replay_ReadyToStart_ThenPlayback_ThenBackMenu()
        {
            var car = new GameObject("car").AddComponent<RCC_CarControllerV3>();
            car.autoGear = CurrentGears.R;
            ReplayStore.IsReplay = true;
            // Two frames: z goes from 0 at t 0 to 10 at t 2.
            ReplayStore.ReplayContent = "{\"frames\":[{\"t\":0,\"position\":[0,0,0],\"rotation\":[0,0,0]},{\"t\":2,\"position\":[0,0,10],\"rotation\":[0,0,0]}]}";
            Listen("ReadyToStart", "PlayBackVideoState");
            var r = Create(C + "ReplayController");
            Call(r, "Init");
            Fire("OnInitFinish");
            // OnInitFinish shifts the car from R to neutral and fires ReadyToStart with that car.
            Assert.Equal(CurrentGears.N, car.autoGear);
            Assert.Same(car, Events("ReadyToStart").Single().data);
            // Playback must begin between 0.9 and 1.1 seconds after OnInitFinish. One second later
            // the car is expected near the halfway z of 5.
            Seconds(0.9f);
            Assert.Empty(Events("PlayBackVideoState"));
            Seconds(0.2f);
            Assert.Equal(true, Events("PlayBackVideoState").Single().data);
            Assert.True(PlaybackManager.instance.isPlaybackState);
            Seconds(1);
            Assert.InRange(car.transform.position.z, 4, 6);
            // BackMenu loads MainMenu and clears the replay flag.
            Call(r, "BackMenu");
            Assert.Equal("MainMenu", SceneManager.LastLoadedScene);
            Assert.False(ReplayStore.IsReplay);
        }

        private Transform ReplayList(string root)
        {
            FileUtil.FilePath = root;
            Playback_Settings.Instance.subjectName = "subject2";
            ReplayListBridge.contentBox = new GameObject("box");
            ReplayListBridge.contentBox.SetActive(false);
            ReplayListBridge.itemParent = new GameObject("list").transform;
            // keep stands for a fixed child of the list: Init must leave it at index 0 and add one
            // item per file after it.
            Subject2Scene.Child(ReplayListBridge.itemParent, "keep", Vector3.zero);
            ReplayListBridge.replayItem = new GameObject("item");
            ReplayListBridge.replayItem.AddComponent<ReplayItemController>();
            return ReplayListBridge.itemParent;
        }

        [Fact]
        public void ReplayList_OneItemPerFile()
        {
            var root = Temp();
            var file = Path.Combine(root, "subject2", "张三&倒车入库&90.json");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "{}");
            var list = ReplayList(root);
            Call(Create(C + "ReplayListController"), "Init");
            Assert.True(ReplayListBridge.contentBox.activeSelf);
            Assert.Equal(2, list.childCount);
            var item = list.GetChild(1).GetComponent<ReplayItemController>();
            // The file name splits on & into user, project and score, with .json dropped; time is
            // the file's creation time in this format.
            Assert.Equal(("张三&倒车入库&90.json", "张三", "倒车入库", "90"), (item.fileName, item.userName, item.projectName, item.score));
            Assert.Equal(File.GetCreationTime(file).ToString("yyyy-MM-dd HH:mm:ss"), item.time);
        }

        [Fact]
        public void ReplayList_CreatesMissingFolder_AndClearsOldItems()
        {
            var root = Temp();
            var list = ReplayList(root);
            Call(Create(C + "ReplayListController"), "Init");
            // A missing subject folder is created and logged, and only keep remains in the list.
            Assert.Contains("文件夹不存在,创建新文件夹" + Path.Combine(root, "subject2"), Logged);
            Assert.Equal(1, list.childCount);
            File.WriteAllText(Path.Combine(root, "subject2", "a&b&1.json"), "");
            File.WriteAllText(Path.Combine(root, "subject2", "c&d&2.json"), "");
            Call(Create(C + "ReplayListController"), "Init");
            Assert.Equal(3, list.childCount);
            File.Delete(Path.Combine(root, "subject2", "a&b&1.json"));
            // Each Init rebuilds the items, so a deleted file loses its item while keep stays
            // first.
            Call(Create(C + "ReplayListController"), "Init");
            Assert.Equal(2, list.childCount);
            Assert.Equal("c", list.GetChild(1).GetComponent<ReplayItemController>().userName);
            Assert.Equal("keep", list.GetChild(0).name);
        }

        /// <summary>
        /// One module per subject: subject2 has two requirement lines and one judgment line, and
        /// subject3 has one requirement line and an empty judgment list.
        /// </summary>
        private const string Requires = "{\"subject2\":[{\"moduleName\":\"倒车入库\",\"requireMsg\":[\"a\",\"b\"],\"judgmentMsg\":[\"j\"]}]," +
                                        "\"subject3\":[{\"moduleName\":\"起步\",\"requireMsg\":[\"c\"],\"judgmentMsg\":[]}]}";

        private void Details(string scene, string key)
        {
            // The scene picks which subject's list is searched, and the text is set before the
            // key.
            GlobalStore.SceneName = scene;
            var d = Create(C + "RequireDetailsController");
            Call(d, "SetText", Requires);
            Call(d, "SetKey", key);
        }

        [Fact]
        public void RequireDetails_NumberedTexts()
        {
            Details("Subject2Menu", "倒车入库");
            // Each line is numbered from 1 with 、 and ends in a newline.
            Assert.Equal("1、a\n2、b\n", RequireDetailsBridge.GetRequireBody());
            Assert.Equal("1、j\n", RequireDetailsBridge.GetJudgeBody());
            Details("Subject3Menu", "起步");
            Assert.Equal("1、c\n", RequireDetailsBridge.GetRequireBody());
        }

        [Fact]
        public void RequireDetails_UnknownOrNullKey_Empty()
        {
            // A key from the other subject, or a null key, gives empty text.
            Details("Subject3Menu", "倒车入库");
            Assert.Equal("", RequireDetailsBridge.GetRequireBody());
            Details("Subject2Menu", null);
            Assert.Equal("", RequireDetailsBridge.GetJudgeBody());
        }
    }
}
