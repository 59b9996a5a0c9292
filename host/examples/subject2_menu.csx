// 科目二 menu: choose 倒车入库, press start, then drive into the exercise that the choice set up.
GlobalStore.SceneName = "Subject2Menu";
foreach (var name in new[] { "SwitchPage", "ExamAreaChange", "ShowMessage" })
{
    EventManager.RegisterEventListener(name, e => Console.WriteLine($"事件 {name}: {e.data}"));
}

var menu = Create("HotFix_Project.Controller.ModuleBtnClick");
Call(menu, "Init");
EventManager.FireEvent("ModuleButton", new EventButtonData { Str = "倒车入库" });
Console.WriteLine($"area={ExamStore.area} project={Playback_Settings.Instance.projectName} video={GlobalStore.VideoName}");
Call(menu, "OnStartBtnClick");
Console.WriteLine($"check={ExamStore.check} mode={ExamStore.mode} scene={SceneManager.LastLoadedScene}");

// The Subject2 scene: start points, the reversing bay's area trigger, and the car.
var points = new GameObject("Points") { tag = "Points" };
foreach (var (pointName, z) in new[] { ("Reversing", 20f), ("SideParking", 80f) })
{
    var point = new GameObject(pointName);
    point.transform.SetParent(points.transform);
    point.transform.position = new Vector3(0, 0, z);
}
var bay = new GameObject("倒车入库");
var trigger = new GameObject("trigger") { tag = "Area" };
trigger.transform.SetParent(bay.transform);
var area = trigger.AddComponent<AreaChange>();
area.examArea = ExamArea.Reversing;
trigger.AddComponent<ReversingData>();

var car = new GameObject("car").AddComponent<RCC_CarControllerV3>();
foreach (var wheelName in new[] { "FL", "FR", "RL", "RR" })
{
    var wheel = new GameObject(wheelName).transform;
    wheel.SetParent(car.transform);
    wheel.localPosition = new Vector3(wheelName[1] == 'L' ? -0.8f : 0.8f, 0, wheelName[0] == 'F' ? 1.3f : -1.3f);
}
car.FrontLeftWheelTransform = car.transform.Find("FL");
car.FrontRightWheelTransform = car.transform.Find("FR");
car.RearLeftWheelTransform = car.transform.Find("RL");
car.RearRightWheelTransform = car.transform.Find("RR");
car.topCamera = new GameObject("topCamera").AddComponent<Camera>();

// The scene's main-program parts start before the car is ready; the hot-fix managers are created and started by name.
_ = ExamBase.Instance;
var score = Create("HotFix_Project.Subject2.Manager.ScoreManager");
Call(score, "Init");
var areas = Create("HotFix_Project.Subject2.Game.Area.AreaManager");
Call(areas, "Init");
EventManager.FireEvent("ReadyToStart", new EventData { data = car });
Console.WriteLine($"车辆位置 {car.transform.position}");

// The car drives out of the trigger: the exercise check starts.
area.OnTriggerExit(trigger, area);
Frames(10);
var check = areas.GetType().GetProperty("Subject2Base").GetValue(areas);
Console.WriteLine($"当前项目 {areas.GetType().GetProperty("ExamArea").GetValue(areas)} 检测 {check?.GetType().Name}");
