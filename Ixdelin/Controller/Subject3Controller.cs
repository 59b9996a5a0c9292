/*
 * The scene-side half of subject three. It owns scene references, configuration and gear speed
 * ranges. Its state properties hold no data of their own: every read and write passes through
 * Subject3ControllerBridge to the hot-update controller or to Subject3Store. Start therefore
 * depends on the bridge's hotfix object and its GetGearRegion slot already being set.
 */
using System.Collections.Generic;
using Ixdelin.ExamManager;
using Ixdelin.HotFix;
using UnityEngine;

namespace Ixdelin.Controller
{
    /// <summary>
    /// 科目三场景控制器（主工程）：持有场景对象与配置。考试状态由热更 Subject3Controller 持有，
    /// 这里的状态属性都经 Subject3ControllerBridge 读写同一份状态。创建时成为 instance；
    /// 场景开始（Start）时把配置和档位车速区间交给热更控制器，并注册它的主工程事件。
    /// </summary>
    public class Subject3Controller : MonoBehaviour
    {
        public static Subject3Controller instance;

        public GameObject Car;
        /// <summary>
        /// 直线行驶时跟随车辆、用来量横向偏移的参考点
        /// </summary>
        public Transform normalizationCar;
        /// <summary>
        /// 靠边停车的目标位置
        /// </summary>
        public Transform stopTraget;
        public RCC_Camera rccCamera;
        public Dictionary<CarComponentType, ComponentLocation> componentLocationDic = new Dictionary<CarComponentType, ComponentLocation>();
        public Subject3Config config = new Subject3Config();
        /// <summary>
        /// 评判项 -> 是否完成
        /// </summary>
        public Dictionary<string, bool> stepStateDic = new Dictionary<string, bool>();
        public TopTipBox topTipBox = new TopTipBox();
        /// <summary>
        /// 手动挡各档位（0-4）的车速区间
        /// </summary>
        public Dictionary<int, GearRegion> gearRegion = new Dictionary<int, GearRegion>();

        public Subject3Controller()
        {
            // Assigned in the constructor, so the most recently constructed instance overwrites
            // any earlier one.
            instance = this;
        }

        private void Start()
        {
            // All three steps reach into the hot-update layer; if the bridge's hotfix object or
            // GetGearRegion slot is still unset, Start throws here.
            config.globalConfig.Init();
            foreach (KeyValuePair<int, GearRegion> region in gearRegion)
            {
                // Entries are written into the dictionary the hot-update side returns, overwriting
                // matching gears and leaving the others. For example, gearRegion with keys 1 and 2
                // updates only those two.
                Subject3ControllerBridge.GetGearRegion()[region.Key] = region.Value;
            }
            Subject3ControllerBridge.Instance.CallHotfix("RegisterEventListenerToMain");
        }

        public Exam3Project currentProject
        {
            // Read from Subject3Store, not from the hot-update layer.
            get { return Subject3Store.exam3; }
        }

        public bool IsEnd
        {
            get { return Subject3ControllerBridge.Instance.IsEnd; }
        }

        public bool IsInitState
        {
            get { return Subject3ControllerBridge.Instance.IsInitState; }
            set { Subject3ControllerBridge.Instance.IsInitState = value; }
        }

        public bool Crossing
        {
            get { return Subject3ControllerBridge.Instance.Crossing; }
            set { Subject3ControllerBridge.Instance.Crossing = value; }
        }

        public bool IsCrimpingLock
        {
            // Write-only, because the bridge exposes no getter for the crimping lock.
            set { Subject3ControllerBridge.Instance.IsCrimpingLock = value; }
        }

        public RoadLine CurrentCarLine
        {
            get { return Subject3ControllerBridge.Instance.CurrentCarLine; }
        }

        public int CurrentGear
        {
            // Invokes the bridge delegate on every read and throws if the hot-update side has not
            // set it.
            get { return Subject3ControllerBridge.GetCurrentGearFunc(); }
        }

        public float CurrentSpeed
        {
            // Queried fresh on each access through the bridge slot, never cached.
            get { return Subject3ControllerBridge.GetCurrentSpeedFunc(); }
        }

        public CarTurnLight TurnLight
        {
            get { return Subject3ControllerBridge.Instance.CurrentTurnLight; }
        }
    }
}
